/*
 * Drives the login and logout pages and the user-data endpoints through HTTP clients on the shared
 * test server. Both the built-in administrator and a directory account sign in. Bad credentials
 * get 401, and a return path on another host is replaced by the site root. After logout, the
 * cookie it leaves no longer opens the API.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace DaldeZo.Tests
{
    /// <summary>
    /// xUnit passes every class in the "Aplikacja" collection the same Aplikacja instance through
    /// the constructor and does not run those classes in parallel.
    /// </summary>
    [Collection("Aplikacja")]
    public class LogowanieTests
    {
        private readonly Aplikacja _app;
        public LogowanieTests(Aplikacja app) { _app = app; }

        /// <summary>
        /// Posts the login form synchronously and returns the raw response, so callers can read the
        /// status and the Location header of the redirect.
        /// </summary>
        private HttpResponseMessage Zaloguj(HttpClient klient, string login, string haslo, string sciezka) =>
            klient.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
                { ["Login"] = login, ["Haslo"] = haslo, ["RequestPath"] = sciezka })).Result;

        [Fact]
        public void AdministratorLogujeSieIWidziSwojeDane()
        {
            var klient = _app.Serwer.CreateClient();
            Assert.Equal(HttpStatusCode.OK, klient.GetAsync("/Account/Login").Result.StatusCode);
            // Valid credentials are answered with a redirect whose Location is exactly the
            // RequestPath sent in the form.
            var odpowiedz = Zaloguj(klient, "admin", "Admin1", "/api/Api/Hello/1");
            Assert.Equal(HttpStatusCode.Redirect, odpowiedz.StatusCode);
            Assert.Equal("/api/Api/Hello/1", odpowiedz.Headers.Location.OriginalString);

            klient = _app.Zaloguj();
            Assert.Equal("OK", (string)klient.Pobierz("api/Api/Hello/1")["odpowiedz"]);
            var dane = klient.Pobierz("api/Api/DajDaneZalogowanegoUzytkownika/1");
            Assert.Equal("ADMIN", (string)dane["login"]);
            Assert.True((bool)dane["administrator"]);
            Assert.True((bool)dane["crm_5"]);
            Assert.Equal("", (string)dane["sid"]);
        }

        [Fact]
        public void ZleHasloIObcyAdresPowrotu()
        {
            var klient = _app.Serwer.CreateClient();
            // A wrong password, an unknown login and a directory account with the wrong password
            // all get 401 rather than a redirect.
            Assert.Equal(HttpStatusCode.Unauthorized, Zaloguj(klient, "ADMIN", "zle", "/").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Zaloguj(klient, "NIKT", "Admin1", "/").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Zaloguj(klient, "JKOWALSKI", "Katalog2", "/").StatusCode);
            // An absolute address on another host as the return path still logs in, but the
            // redirect goes to the site root instead.
            Assert.Equal("/", Zaloguj(klient, "ADMIN", "Admin1", "http://example.com/").Headers.Location.OriginalString);
        }

        [Fact]
        public void KontoKataloguLogujeSieHaslemKataloguIMaSwojeUprawnienia()
        {
            // The directory account logs in with a lowercase login and gets only its own rights,
            // not administrator ones.
            var klient = _app.Zaloguj("jkowalski", "Katalog1");
            var dane = klient.Pobierz("api/Api/DajDaneZalogowanegoUzytkownika/1");
            Assert.Equal("Jan", (string)dane["imie"]);
            Assert.False((bool)dane["administrator"]);
            Assert.True((bool)dane["ks"]);
            Assert.False((bool)dane["ks_1"]);
            Assert.StartsWith("S-1-5-21-", (string)dane["sid"]);
        }

        [Fact]
        public void WylogowanieKonczyCiasteczko()
        {
            var klient = _app.Zaloguj();
            var odpowiedz = klient.GetAsync("/Account/Logout").Result;
            Assert.Equal(HttpStatusCode.Redirect, odpowiedz.StatusCode);
            var bez = _app.Serwer.CreateClient();
            // Only the name=value part of each Set-Cookie from the logout reply is copied to a
            // fresh client, so its requests carry exactly what logout left behind.
            bez.DefaultRequestHeaders.Add("Cookie", odpowiedz.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]));
            Assert.Equal(HttpStatusCode.Redirect, bez.GetAsync("/api/Api/Hello/1").Result.StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, bez.GetAsync("/Account/Forbidden").Result.StatusCode);
        }

        [Fact]
        public void UzytkownicyKataloguToOsobyZKatalogu()
        {
            var lista = _app.Zaloguj().Pobierz("api/Api/DajUzytkownikowAD/1");
            Assert.Equal(new[] { "JKOWALSKI", "ANOWAK" }, lista.Select(u => (string)u["login"]));
            Assert.Equal("Nowak", (string)lista[1]["nazwisko"]);
            Assert.Equal("CN=Anna Nowak,OU=Pracownicy,DC=bank,DC=local", (string)lista[1]["dn"]);
        }
    }
}
