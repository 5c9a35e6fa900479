/*
 * Smoke tests that drive the hosted server through an in-memory client taken from the shared
 * fixture. A path without an extension returns the index page, while a missing script gives 404.
 * An API call made without a login cookie is redirected to the login page, with the requested path
 * encoded in the query. The error page answers 200, and a rejected save writes its exception into
 * the day's log file under the source directory.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DaldeZo.Tests
{
    /// <summary>
    /// The collection attribute makes every class in the "Aplikacja" collection share one fixture
    /// instance and run one after another rather than in parallel.
    /// </summary>
    [Collection("Aplikacja")]
    public class StartTests
    {
        private readonly Aplikacja _app;
        public StartTests(Aplikacja app) { _app = app; }

        [Fact]
        public void StronaGlownaIDowolnaSciezkaBezRozszerzeniaDajaIndex()
        {
            var klient = _app.Serwer.CreateClient();
            foreach (var sciezka in new[] { "/", "/klienci/lista" })
            {
                var odpowiedz = klient.GetAsync(sciezka).Result;
                Assert.Equal(HttpStatusCode.OK, odpowiedz.StatusCode);
                Assert.Contains("<title>DaldeZo</title>", odpowiedz.Content.ReadAsStringAsync().Result);
            }
            // A path with an extension does not fall back to the index page, so an unknown script
            // gives 404.
            Assert.Equal(HttpStatusCode.NotFound, klient.GetAsync("/brak.js").Result.StatusCode);
        }

        [Fact]
        public void WywolanieApiBezCiasteczkaIdzieDoLogowania()
        {
            var odpowiedz = _app.Serwer.CreateClient().GetAsync("/api/Api/Hello/1").Result;
            Assert.Equal(HttpStatusCode.Redirect, odpowiedz.StatusCode);
            // The redirect carries the requested path URL-encoded in RequestPath, so each slash
            // becomes %2F.
            Assert.Equal("/Account/Login?RequestPath=%2Fapi%2FApi%2FHello%2F1", odpowiedz.Headers.Location.PathAndQuery);
        }

        [Fact]
        public void StronaBleduOdpowiada()
        {
            var odpowiedz = _app.Serwer.CreateClient().GetAsync("/Home/Error").Result;
            Assert.Equal(HttpStatusCode.OK, odpowiedz.StatusCode);
        }

        [Fact]
        public void BladZlapanyPrzyZapisieTrafiaDoDziennegoLogu()
        {
            // 31 February is never a valid date. The year depends on the clock ticks, from 2000 to
            // 9999, so the expected log line is unique to this run: ticks with a remainder of 123
            // give the year 2123.
            string data = "31.02." + (2000 + DateTime.Now.Ticks % 8000);
            var w = _app.Zaloguj().Wyslij("api/Api/ZapiszBlokadeKlienta", JObject.FromObject(new { Id = "-1", Data_rej = data }));
            // The save answers "!" instead of failing the request, so the exception can only be
            // seen in the log.
            Assert.Equal("!", (string)w["odpowiedz"]);
            string plik = Path.Combine(Aplikacja.KatalogSrc, "Logs", $"DaldeZo-{DateTime.Now:yyyyMMdd}.txt");
            string szukany = $"[INF] System.FormatException: The DateTime represented by the string '{data}'";
            // The entry may appear after the response, so the file is polled up to 50 times at 200
            // ms, about 10 seconds, before the final assertion.
            for (int i = 0; i < 50 && !Czytaj(plik).Contains(szukany); i++) System.Threading.Thread.Sleep(200);
            Assert.Contains(szukany, Czytaj(plik));
        }

        // the log stays open for writing while the program runs
        private static string Czytaj(string plik)
        {
            // Before the first entry of the day the file may not exist, and the empty text keeps
            // the polling loop going.
            if (!File.Exists(plik)) return "";
            using (var s = new FileStream(plik, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(s).ReadToEnd();
        }
    }
}
