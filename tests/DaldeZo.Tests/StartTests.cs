using System.Net;
using Xunit;

namespace DaldeZo.Tests
{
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
            Assert.Equal(HttpStatusCode.NotFound, klient.GetAsync("/brak.js").Result.StatusCode);
        }

        [Fact]
        public void WywolanieApiBezCiasteczkaIdzieDoLogowania()
        {
            var odpowiedz = _app.Serwer.CreateClient().GetAsync("/api/Api/Hello/1").Result;
            Assert.Equal(HttpStatusCode.Redirect, odpowiedz.StatusCode);
            Assert.Equal("/Account/Login?RequestPath=%2Fapi%2FApi%2FHello%2F1", odpowiedz.Headers.Location.PathAndQuery);
        }

        [Fact]
        public void StronaBleduOdpowiada()
        {
            var odpowiedz = _app.Serwer.CreateClient().GetAsync("/Home/Error").Result;
            Assert.Equal(HttpStatusCode.OK, odpowiedz.StatusCode);
        }
    }
}
