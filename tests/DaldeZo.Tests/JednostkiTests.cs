/*
 * Tests for the bank unit endpoints. A unit is saved with id 0 to create it, read back through SQL
 * and through the two list endpoints, changed by saving again with its id, and then removed. Unit
 * numbers come from the clock. The tests also show that number 40000 is refused and that a unit
 * numbered 0 is kept out of both lists.
 */
using System;
using System.Linq;
using Xunit;

namespace DaldeZo.Tests
{
    [Collection("Aplikacja")]
    public class JednostkiTests
    {
        private readonly Aplikacja _app;
        public JednostkiTests(Aplikacja app) { _app = app; }

        /// <summary>
        /// Only id, name and number vary; the other fields are fixed, so the list asserts can
        /// compare them.
        /// </summary>
        private static object Jednostka(string id, string nazwa, string nr) => new
        {
            Id = id, Nazwa = nazwa, NumerJednostki = nr, Email = "oddzial@bank.pl", Siec = "10.1.2.0",
            Adres = "ul. Źródlana 5", Miejscowosc = "Łódź", W_miejscowosci = "w Łodzi"
        };

        /// <summary>
        /// Ticks/10 % 30000 is at most 29999, so numbers fall between 1000 and 30999.
        /// </summary>
        private static string Numer() => (1000 + DateTime.Now.Ticks / 10 % 30000).ToString();

        [Fact]
        public void JednostkaDodanaJestWListachIUsunietaAImportIdzieDoKolejki()
        {
            var admin = _app.Zaloguj();
            string nazwa = Aplikacja.Unikalny("Oddział Żory "), nr = Numer();
            // Id "0" creates a new row, and wynik1 returns the new id as text.
            var wynik = admin.Wyslij("api/Api/ZapiszPelnaJednostkeBanku", Jednostka("0", nazwa, nr));
            Assert.Equal("OK", (string)wynik["odpowiedz"]);
            string id = (string)wynik["wynik1"];
            Assert.Equal(nazwa, _app.Sql("select nazwa from JednostkiBanku where id=@p0", id));
            Assert.Equal("Łódź", _app.Sql("select miejscowosc from JednostkiBanku where id=@p0 and numerJednostki=@p1", id, nr));

            var j = admin.Pobierz("api/Api/DajJednostkiBanku/1").Single(x => (string)x["id"] == id);
            Assert.Equal(new[] { nazwa, nr, "oddzial@bank.pl", "10.1.2.0", "ul. Źródlana 5", "Łódź", "w Łodzi" },
                new[] { "nazwa", "numerJednostki", "email", "siec", "adres", "miejscowosc", "w_miejscowosci" }.Select(p => (string)j[p]));
            // In this list id holds the unit number, not the row id, and text holds the name.
            Assert.Contains(admin.Pobierz("api/Api/PobierzJednostkiBanku/1"), x => (string)x["id"] == nr && (string)x["text"] == nazwa);

            // Number 40000, above anything Numer() makes, is refused with "!".
            wynik = admin.Wyslij("api/Api/ZapiszPelnaJednostkeBanku", Jednostka("0", Aplikacja.Unikalny("Zły "), "40000"));
            Assert.Equal("!", (string)wynik["odpowiedz"]);

            Assert.Equal("OK", (string)admin.Wyslij("api/Api/UsunPelnaJednostkeBanku", new { Id = id })["odpowiedz"]);
            Assert.Null(_app.Sql("select id from JednostkiBanku where id=@p0", id));
            Assert.DoesNotContain(admin.Pobierz("api/Api/DajJednostkiBanku/1"), x => (string)x["id"] == id);

            // Import queues a Wyciagi_Zadania row of type 99 with status 0 under ADMIN, and
            // returns its id in wynik1.
            wynik = admin.Wyslij("api/Api/ImportujJednostkiBanku", new { });
            Assert.Equal("OK", (string)wynik["odpowiedz"]);
            string zadanie = (string)wynik["wynik1"];
            Assert.Equal("99|0|Czekam na uruchomienie|Pobierz Jednostki Banku|ADMIN", _app.Sql(
                "select typZadania || '|' || status || '|' || opis || '|' || opisZadania || '|' || ktoWpisal from Wyciagi_Zadania where id=@p0", zadanie));
        }

        [Fact]
        public void ZapisJednostkiZIdInnymNizZeroPoprawiaTenWierszAJednostkaZeroJestPominieta()
        {
            var admin = _app.Zaloguj();
            string nazwa = Aplikacja.Unikalny("Filia "), nr = Numer();
            string id = (string)admin.Wyslij("api/Api/ZapiszPelnaJednostkeBanku", Jednostka("0", nazwa, nr))["wynik1"];
            // A unit numbered 0 is saved here. The lists below leave it out, though the row
            // exists.
            string zero = (string)admin.Wyslij("api/Api/ZapiszPelnaJednostkeBanku", Jednostka("0", nazwa + " centrala", "0"))["wynik1"];

            // A non-zero id updates that row and returns an empty wynik1, because no new id is
            // made.
            var wynik = admin.Wyslij("api/Api/ZapiszPelnaJednostkeBanku", Jednostka(id, nazwa + " nowa", nr));
            Assert.Equal("OK", (string)wynik["odpowiedz"]);
            Assert.Equal("", (string)wynik["wynik1"]);
            Assert.Equal(nazwa + " nowa", _app.Sql("select nazwa from JednostkiBanku where id=@p0", id));
            Assert.Equal(nazwa + " centrala", _app.Sql("select nazwa from JednostkiBanku where id=@p0", zero));
            // Exactly two rows start with nazwa, so the update changed the row in place rather
            // than adding one.
            Assert.Equal(2, Convert.ToInt32(_app.Sql("select count(*) from JednostkiBanku where nazwa starting with @p0", nazwa)));

            var lista = admin.Pobierz("api/Api/DajJednostkiBanku/1");
            Assert.Equal(nazwa + " nowa", (string)lista.Single(x => (string)x["id"] == id)["nazwa"]);
            Assert.DoesNotContain(lista, x => (string)x["id"] == zero);
            Assert.DoesNotContain(admin.Pobierz("api/Api/PobierzJednostkiBanku/1"), x => ((string)x["text"]).StartsWith(nazwa + " c"));

            // Both rows made here are removed at the end.
            foreach (var i in new[] { id, zero }) admin.Wyslij("api/Api/UsunPelnaJednostkeBanku", new { Id = i });
        }
    }
}
