/*
 * Exercises the user-account endpoints end to end against the shared Aplikacja fixture. An
 * administrator client from _app.Zaloguj() saves, lists and deletes users over the API, while
 * direct SQL through the fixture checks what reached the uzytkownicy table. Helpers build the
 * request body, insert a bank unit to attach users to, and post the login form to read back only
 * its status code. Each test makes unique logins and removes its own rows at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DaldeZo.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, and every class in "Aplikacja"
    /// shares one fixture and so one database.
    /// </summary>
    [Collection("Aplikacja")]
    public class UzytkownicyTests
    {
        private readonly Aplikacja _app;
        public UzytkownicyTests(Aplikacja app) { _app = app; }

        /// <summary>
        /// A fresh client is created for every call, so no cookie from an earlier login is carried
        /// over. Blocking on Result returns only the status: the tests read Redirect as an accepted
        /// password and Unauthorized as a refused one.
        /// </summary>
        private HttpStatusCode Logowanie(string login, string haslo) =>
            _app.Serwer.CreateClient().PostAsync("/Account/Login", new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string>
                { ["Login"] = login, ["Haslo"] = haslo, ["RequestPath"] = "/" })).Result.StatusCode;

        /// <summary>
        /// The unit number is 1000 plus the tick count divided by 10, modulo 30000, so it always
        /// lies in 1000..30999. For example, ticks ending in 1234560 give 123456 % 30000 = 3456 and
        /// the number 4456. The modulo runs before the cast, so the cast cannot overflow.
        /// </summary>
        private int Jednostka(string nazwa) =>
            Convert.ToInt32(_app.Sql("insert into JednostkiBanku (nazwa, numerJednostki) values (@p0, @p1) returning numerJednostki",
                nazwa, 1000 + (int)(DateTime.Now.Ticks / 10 % 30000)));

        /// <summary>
        /// Id "0" asks ZapiszUzytkownikaSystemu to create a user, and any other id edits that user,
        /// as the second test shows. Units are sent as strings of their numbers, and with none
        /// given the list is sent empty.
        /// </summary>
        private object Uzytkownik(string id, string login, string haslo, string nazwisko, params int[] jednostki) => new
        {
            Id = id, Login = login, Haslo = haslo, Imie = "Ewa", Nazwisko = nazwisko, Stanowisko = "Kasjer", Ks = true, Crm_2 = true,
            JednostkiBanku = jednostki.Select(j => new { Nr_jednostki = j.ToString() })
        };

        [Fact]
        public void UzytkownikDodanyLogujeSieSwoimHaslemIZostajeUsuniety()
        {
            var admin = _app.Zaloguj();
            string login = Aplikacja.Unikalny("u").ToLower(), nazwa = Aplikacja.Unikalny("Oddział Łąka ");
            int nr = Jednostka(nazwa);

            // The password holds a non-ASCII letter, so storage and login must keep it intact.
            var wynik = admin.Wyslij("api/Api/ZapiszUzytkownikaSystemu", Uzytkownik("0", login, "Tajne1ż", "Żak", nr));
            Assert.Equal("OK", (string)wynik["odpowiedz"]);
            string id = (string)wynik["wynik1"];
            // The login was generated in lower case, so this shows the server stores it
            // upper-cased.
            Assert.Equal(login.ToUpperInvariant(), _app.Sql("select login from uzytkownicy where id=@p0", id));
            string zapisane = (string)_app.Sql("select haslo from uzytkownicy where id=@p0", id);
            // The stored value must not contain the plain password, yet the admin listing below
            // returns it whole.
            Assert.DoesNotContain("Tajne1", zapisane);
            Assert.Equal(nr.ToString(), _app.Sql("select jednostkiBanku from uzytkownicy where id=@p0", id));
            // Flags sent as true are stored as 1, and the flags the body leaves out are stored as
            // 0.
            Assert.Equal(1, Convert.ToInt32(_app.Sql("select count(*) from uzytkownicy where id=@p0 and ks=1 and crm_2=1 and administrator=0 and crm_1=0", id)));

            // The listing returns every user, so the test picks its own row by id.
            var u = admin.Pobierz("api/Api/DajUzytkownikowSystemu/1").Single(x => (string)x["id"] == id);
            Assert.Equal("Ewa Żak", (string)u["imieInazwisko"]);
            Assert.Equal("Tajne1ż", (string)u["haslo"]);
            Assert.True((bool)u["ks"] && (bool)u["crm_2"] && !(bool)u["administrator"] && !(bool)u["crm_1"]);
            Assert.Equal(nazwa, (string)u["jednostkiBanku"].Single()["nazwa_jednostki"]);
            // only an administrator sees the passwords
            Assert.Equal("", (string)_app.Zaloguj("JKOWALSKI", "Katalog1").Pobierz("api/Api/DajUzytkownikowSystemu/1").Single(x => (string)x["id"] == id)["haslo"]);

            var dane = _app.Zaloguj(login, "Tajne1ż").Pobierz("api/Api/DajDaneZalogowanegoUzytkownika/1");
            Assert.Equal(login.ToUpperInvariant(), (string)dane["login"]);
            Assert.False((bool)dane["administrator"]);
            // A prefix without the last letter is refused, which proves the non-ASCII letter takes
            // part in the check.
            Assert.Equal(HttpStatusCode.Unauthorized, Logowanie(login, "Tajne1"));

            // The login differs only in case, so it counts as a duplicate and the save answers
            // "!".
            wynik = admin.Wyslij("api/Api/ZapiszUzytkownikaSystemu", Uzytkownik("0", login.ToUpper(), "Inne1", "Drugi"));
            Assert.Equal("!", (string)wynik["odpowiedz"]);
            // a database error (a login too long) answers its message, without the stack trace
            wynik = admin.Wyslij("api/Api/ZapiszUzytkownikaSystemu", Uzytkownik("0", login + new string('x', 60), "Inne1", "Drugi"));
            Assert.Equal("!", (string)wynik["odpowiedz"]);
            Assert.DoesNotContain(" at ", (string)wynik["wynik1"]);
            // Neither failing save added a row, so the login still occurs exactly once.
            Assert.Equal(1, Convert.ToInt32(_app.Sql("select count(*) from uzytkownicy where login=@p0", login.ToUpperInvariant())));

            Assert.Equal("OK", (string)admin.Wyslij("api/Api/UsunUzytkownikaSystemu", new { Id = id })["odpowiedz"]);
            Assert.Null(_app.Sql("select id from uzytkownicy where id=@p0", id));
            // After deletion the old password no longer logs in. The unit is deleted by both
            // number and name, so a row from another test with the same number is kept.
            Assert.Equal(HttpStatusCode.Unauthorized, Logowanie(login, "Tajne1ż"));
            _app.Sql("delete from JednostkiBanku where numerJednostki=@p0 and nazwa=@p1", nr, nazwa);
        }

        [Fact]
        public void ZapisUzytkownikaZIdInnymNizZeroPoprawiaTegoUzytkownikaIStrzezeLoginu()
        {
            var admin = _app.Zaloguj();
            string login = Aplikacja.Unikalny("p"), drugi = Aplikacja.Unikalny("q");
            string id = (string)admin.Wyslij("api/Api/ZapiszUzytkownikaSystemu", Uzytkownik("0", login, "Stare1", "Nowak"))["wynik1"];
            string id2 = (string)admin.Wyslij("api/Api/ZapiszUzytkownikaSystemu", Uzytkownik("0", drugi, "Drugie1", "Inny"))["wynik1"];

            var wynik = admin.Wyslij("api/Api/ZapiszUzytkownikaSystemu", Uzytkownik(id, login, "Nowe2", "Kowal"));
            Assert.Equal("OK", (string)wynik["odpowiedz"]);
            Assert.Equal("Kowal", _app.Sql("select nazwisko from uzytkownicy where id=@p0", id));
            Assert.Equal("Inny", _app.Sql("select nazwisko from uzytkownicy where id=@p0", id2));
            Assert.Equal(1, Convert.ToInt32(_app.Sql("select count(*) from uzytkownicy where login=@p0", login.ToUpperInvariant())));
            Assert.Equal(HttpStatusCode.Redirect, Logowanie(login, "Nowe2"));
            Assert.Equal(HttpStatusCode.Unauthorized, Logowanie(login, "Stare1"));

            wynik = admin.Wyslij("api/Api/ZapiszUzytkownikaSystemu", Uzytkownik(id, drugi, "Nowe2", "Kowal"));
            Assert.Equal("!", (string)wynik["odpowiedz"]);
            Assert.Equal(login.ToUpperInvariant(), _app.Sql("select login from uzytkownicy where id=@p0", id));

            foreach (var i in new[] { id, id2 }) admin.Wyslij("api/Api/UsunUzytkownikaSystemu", new { Id = i });
        }
    }
}
