using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DaldeZo.Tests
{
    /// <summary>
    /// The real Startup on a TestServer, with the settings of src/appsettings.json (the real databases).
    /// </summary>
    public class Aplikacja : IDisposable
    {
        public static readonly string KatalogSrc = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src"));
        public TestServer Serwer { get; }
        public string PolaczenieFB { get; }
        public string PolaczenieFB_STIR { get; }

        public Aplikacja()
        {
            Directory.SetCurrentDirectory(KatalogSrc); // as the README starts it, from src/: the day's log goes to src/Logs
            Serwer = new TestServer(WebHost.CreateDefaultBuilder().UseContentRoot(KatalogSrc).UseStartup<Startup>());
            var ustawienia = JObject.Parse(File.ReadAllText(Path.Combine(KatalogSrc, "appsettings.json")));
            PolaczenieFB = (string)ustawienia["PolaczenieFB"];
            PolaczenieFB_STIR = (string)ustawienia["PolaczenieFB_STIR"];
        }

        /// <summary>A client signed in through POST /Account/Login; its cookie goes with every request.</summary>
        public HttpClient Zaloguj(string login = "ADMIN", string haslo = "Admin1")
        {
            var klient = Serwer.CreateClient();
            var odpowiedz = klient.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
                { ["Login"] = login, ["Haslo"] = haslo, ["RequestPath"] = "/" })).Result;
            Assert.Equal(HttpStatusCode.Redirect, odpowiedz.StatusCode);
            klient.DefaultRequestHeaders.Add("Cookie", odpowiedz.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]));
            return klient;
        }

        /// <summary>Runs one statement on the main (or STIR) database; answers the first column of the first row.</summary>
        public object Sql(string sql, params object[] wartosci) => Sql(PolaczenieFB, sql, wartosci);
        public object SqlSTIR(string sql, params object[] wartosci) => Sql(PolaczenieFB_STIR, sql, wartosci);

        private static object Sql(string polaczenie, string sql, object[] wartosci)
        {
            using (var con = new FbConnection(polaczenie))
            {
                con.Open();
                var cmd = new FbCommand(sql, con);
                for (int i = 0; i < wartosci.Length; i++) cmd.Parameters.AddWithValue("@p" + i, wartosci[i]);
                var wynik = cmd.ExecuteScalar();
                return wynik is DBNull ? null : wynik;
            }
        }

        /// <summary>One column of a WYCIAGI_ZADANIA row, as text.</summary>
        public string Pole(object id, string kolumna) => Sql($"select {kolumna} from wyciagi_zadania where id=@p0", id)?.ToString();

        /// <summary>The number a query answers, e.g. a count(*).</summary>
        public int Ile(string sql, params object[] wartosci) => Convert.ToInt32(Sql(sql, wartosci));

        private static long _id = DateTime.Now.Ticks % 800000000 + 1200000000;
        /// <summary>A fresh id for rows the tests insert themselves into tables without a generator.</summary>
        public static long NoweId() => System.Threading.Interlocked.Increment(ref _id);

        /// <summary>A value unique to this run, for logins, names and numbers that must not collide.</summary>
        public static string Unikalny(string przedrostek = "T") => przedrostek + DateTime.Now.Ticks % 10000000000;

        public void Dispose() => Serwer.Dispose();
    }

    [CollectionDefinition("Aplikacja")]
    public class KolekcjaAplikacji : ICollectionFixture<Aplikacja> { }

    public static class KlientJson
    {
        public static JToken Pobierz(this HttpClient klient, string url)
        {
            var odpowiedz = klient.GetAsync(url).Result;
            Assert.Equal(HttpStatusCode.OK, odpowiedz.StatusCode);
            return JToken.Parse(Tresc(odpowiedz));
        }

        public static JToken Wyslij(this HttpClient klient, string url, object dane)
        {
            var odpowiedz = klient.PostAsync(url, new StringContent(JsonConvert.SerializeObject(dane), Encoding.UTF8, "application/json")).Result;
            Assert.Equal(HttpStatusCode.OK, odpowiedz.StatusCode);
            return JToken.Parse(Tresc(odpowiedz));
        }

        private static string Tresc(HttpResponseMessage odpowiedz)
        {
            string tresc = odpowiedz.Content.ReadAsStringAsync().Result;
            return tresc.Length == 0 ? "null" : tresc;
        }
    }
}
