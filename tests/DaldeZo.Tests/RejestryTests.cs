/*
 * Covers the register endpoints: bank units, register workers with a role and units, statuses, and
 * application types. Each type has its own database generator, and applications take their number
 * from it. Helpers build the request bodies; wynik1 returns ids, wynik2 the assigned number, and
 * refusals put "!" in odpowiedz. Tests work through an administrator client and, for role checks,
 * through the directory account whose SID is SidJK, then confirm state with direct SQL. Every row
 * carries a unique name, code or id, and each test removes what it created, mostly through the
 * delete endpoints.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DaldeZo.Tests
{
    [Collection("Aplikacja")]
    public class RejestryTests
    {
        /// <summary>
        /// Used as the register SID of the directory account logged in as JKOWALSKI: once that SID
        /// is saved as a worker, that client sees it as itself.
        /// </summary>
        private const string SidJK = "S-1-5-21-1004336348-1177238915-682003330-1101";
        private readonly Aplikacja _app;
        public RejestryTests(Aplikacja app) { _app = app; }


        /// <summary>
        /// Builds a product code from the prefix and at most the last eight characters of a unique
        /// string. The code becomes part of the generator name GEN_REJ_&lt;code&gt;, so it must be
        /// usable there.
        /// </summary>
        private static string Kod(string przedrostek)
        {
            string u = Aplikacja.Unikalny("");
            return przedrostek + u.Substring(Math.Max(0, u.Length - 8));
        }

        /// <summary>
        /// Status id taken from the clock: ticks modulo 10^11, so always below 100000000000; one
        /// test also uses the next value, s+1.
        /// </summary>
        private static long Status() => DateTime.Now.Ticks % 100000000000;

        /// <summary>
        /// Statuses are inserted straight into the table, named "Status &lt;id&gt;", which is the
        /// text the API lists; the id is returned as a string for request bodies.
        /// </summary>
        private string DodajStatus(long id)
        {
            _app.Sql("insert into REJESTRY_STATUSY_ZAWARCIA (ID, NAZWA) values (@p0, @p1)", id, "Status " + id);
            return id.ToString();
        }

        /// <summary>
        /// Id "-1" adds a unit, and an existing id updates its name and code. The code also appears
        /// upper-cased in application numbers, so the default ab1 shows as AB1.
        /// </summary>
        private static string DodajJednostke(HttpClient k, string nazwa, string id = "-1", string kod = "ab1") =>
            (string)k.Wyslij("api/Api/Rejestry_DodajJednostkeBanku", new { Id = id, Text = nazwa, Kod = kod })["wynik1"];

        /// <summary>
        /// OstatniID is the generator's starting value: with 41, the first application of the type
        /// is numbered 42.
        /// </summary>
        private static JToken DodajTyp(HttpClient k, string kod, long ostatni, string id = "-1") =>
            k.Wyslij("api/Api/Rejestry_DodajTypWniosku", new { Id = id, Text = "Typ " + kod, KodProduktu = kod, OstatniID = ostatni });

        /// <summary>
        /// The worker is keyed by SID, sent as Id; units are sent as a list of objects holding only
        /// Id.
        /// </summary>
        private static JToken ZapiszPracownika(HttpClient k, string sid, string rola, params string[] jednostki) =>
            k.Wyslij("api/Api/Rejestry_ZapiszPracownika", new { Id = sid, Text = "Prac " + sid, Id_Rola = rola, JednostkiPracownika = jednostki.Select(j => new { Id = j }) });

        /// <summary>
        /// The date defaults to today in dd.MM.yyyy form. Type, unit, worker and status are each
        /// sent as a one-element array, and the type carries its product code.
        /// </summary>
        private static JToken ZapiszWniosek(HttpClient k, long id, string typ, string kod, string jedn, string sid, string status, string klient, double kwota, string data = null) =>
            k.Wyslij("api/Api/Rejestry_ZapiszWniosek", new
            {
                Id = id, DataZalozeniaS = data ?? DateTime.Today.ToString("dd.MM.yyyy"), DataUmowyS = "", Modulo = "", Klient = klient, KwotaKredytu = kwota,
                Uwagi = "uwagi", Archiwizacja = true, TypKredytu = new[] { new { Id = typ, KodProduktu = kod } }, JednostkaZespol = new[] { new { Id = jedn, Kod = "ab1" } },
                Pracownik = new[] { new { Id = sid, Text = "Prac " + sid } }, StatusWniosku = new[] { new { Id = status } }
            });

        /// <summary>
        /// Keeps only the values of pole that belong to this test, sorted, so rows from other data
        /// do not change the result.
        /// </summary>
        private static string[] Moje(JToken lista, string pole, params string[] moje) =>
            lista.Select(x => (string)x[pole]).Where(moje.Contains).OrderBy(x => x).ToArray();

        /// <summary>
        /// Besides requiring OK, fails when wynik1 contains "Exception" and shows wynik1 as the
        /// failure message.
        /// </summary>
        private static void Ok(JToken wynik)
        {
            Assert.Equal("OK", (string)wynik["odpowiedz"]);
            Assert.True(string.IsNullOrEmpty((string)wynik["wynik1"]) || !((string)wynik["wynik1"]).Contains("Exception"), (string)wynik["wynik1"]);
        }

        [Fact]
        public void JednostkiRejestruDodajPoprawWypiszUsun()
        {
            var k = _app.Zaloguj();
            string nazwa = Aplikacja.Unikalny("Jednostka "), sid = Aplikacja.Unikalny("S-T-");
            string id = DodajJednostke(k, nazwa);
            // A new unit gets the default code ab1 and the given name.
            Assert.Equal("ab1", _app.Sql("select kod from REJESTRY_JEDNOSTKA_ZESPOL where id=@p0 and nazwa=@p1", long.Parse(id), nazwa));
            // ta sama nazwa (inna wielkość liter) daje istniejącą jednostkę, bez drugiego wiersza
            Assert.Equal(id, DodajJednostke(k, nazwa.ToLower()));
            // The case-insensitive count confirms there is still a single row.
            Assert.Equal(1, _app.Ile("select count(*) from REJESTRY_JEDNOSTKA_ZESPOL where upper(nazwa)=@p0", nazwa.ToUpper()));

            // Passing the id updates name and code in place and returns the same id.
            Assert.Equal(id, DodajJednostke(k, nazwa + "b", id, "XY"));
            var j = k.Pobierz("api/Api/Rejestry_DajListeJednostek/1").Single(x => (string)x["id"] == id);
            Assert.Equal(nazwa + "b", (string)j["text"]);
            Assert.Equal("XY", (string)j["kod"]);

            // A direct user link to the unit; deleting the unit must remove it as well.
            _app.Sql("insert into REJESTRY_UZYT_JEDNOSTKI (SID, ID_JEDNOSTKI) values (@p0, @p1)", sid, long.Parse(id));
            Ok(k.Pobierz($"api/Api/Rejestry_UsunJednostkeBanku/{id}/1"));
            Assert.Equal(0, _app.Ile("select count(*) from REJESTRY_JEDNOSTKA_ZESPOL where id=@p0", long.Parse(id)));
            Assert.Equal(0, _app.Ile("select count(*) from REJESTRY_UZYT_JEDNOSTKI where sid=@p0", sid));
        }

        [Fact]
        public void PracownicyRejestruZapiszWypiszUsun()
        {
            var k = _app.Zaloguj();
            string jedn = DodajJednostke(k, Aplikacja.Unikalny("Jednostka ")), sid = Aplikacja.Unikalny("S-T-");
            var w = ZapiszPracownika(k, sid, "1");
            Ok(w);
            string id = (string)w["wynik1"];
            // ponowny zapis tego samego SID poprawia wiersz, nie dodaje drugiego
            Assert.Equal(id, (string)ZapiszPracownika(k, sid, "2", jedn)["wynik1"]);
            Assert.Equal(1, _app.Ile("select count(*) from REJESTRY_UZYTKOWNICY where sid=@p0", sid));
            // Ile here reads the role id, not a count.
            Assert.Equal(2, _app.Ile("select id_rola from REJESTRY_UZYTKOWNICY where id=@p0", long.Parse(id)));
            Assert.Equal(1, _app.Ile("select count(*) from REJESTRY_UZYT_JEDNOSTKI where sid=@p0 and id_jednostki=@p1", sid, long.Parse(jedn)));

            var p = k.Pobierz("api/Api/Rejestry_Pracownicy/1").Single(x => (string)x["id"] == sid);
            Assert.Equal("Prac " + sid, (string)p["text"]);
            // Role 2 is named Kierownik, matching the role list below.
            Assert.Equal("Kierownik", (string)p["nazwa_Rola"]);
            Assert.Equal(jedn, (string)p["jednostkiPracownika"].Single()["id"]);
            Assert.Equal(new[] { "1 Pracownik", "2 Kierownik", "3 Administrator rejestrów" },
                k.Pobierz("api/Api/Rejestry_PobierzRole/1").Select(r => r["id"] + " " + r["text"]));

            // The manager link is inserted directly, then removed through the API by SID and unit
            // id.
            _app.Sql("insert into REJESTRY_KIEROWNICY (ID_PRACOWNIKA, ID_JEDNOSTKIZESPOLU) values (@p0, @p1)", long.Parse(id), long.Parse(jedn));
            Ok(k.Pobierz($"api/Api/Rejestry_UsunKierownikaZJednostki/{sid}/{jedn}/1"));
            Assert.Equal(0, _app.Ile("select count(*) from REJESTRY_KIEROWNICY where ID_PRACOWNIKA=@p0", long.Parse(id)));
            Ok(k.Pobierz($"api/Api/Rejestry_UsunPracownika/{sid}/1"));
            Assert.Equal(0, _app.Ile("select count(*) from REJESTRY_UZYTKOWNICY where sid=@p0", sid));
            // Cleanup only; its reply is not checked.
            k.Pobierz($"api/Api/Rejestry_UsunJednostkeBanku/{jedn}/1");
        }

        [Fact]
        public void TypyWnioskowIStatusyDodajWypiszUsun()
        {
            var k = _app.Zaloguj();
            long s = Status();
            DodajStatus(s); DodajStatus(s + 1);
            string kod = Kod("KT");
            var w = DodajTyp(k, kod, 5);
            Ok(w);
            string id = (string)w["wynik1"];
            Assert.Equal(kod, _app.Sql("select kod_produktu from REJESTRY_TYPYKREDYTOW where id=@p0", long.Parse(id)));
            // gen_id with step 0 reads the generator without moving it, so 5 is the value set from
            // OstatniID.
            Assert.Equal(5, _app.Ile($"select gen_id(GEN_REJ_{kod}, 0) from rdb$database"));
            var t = k.Pobierz("api/Api/Rejestry_TypyKredytow/1").Single(x => (string)x["id"] == id);
            Assert.Equal("Typ " + kod, (string)t["text"]);
            Assert.Equal(kod, (string)t["kodProduktu"]);
            Assert.Equal(5, (long)t["ostatniID"]);
            Assert.Equal(new[] { "Status " + s, "Status " + (s + 1) }, k.Pobierz("api/Api/Rejestry_DajStatusyWnioskow/1")
                .Where(x => (long)x["id"] == s || (long)x["id"] == s + 1).Select(x => (string)x["text"]));

            // kod, który nie może być nazwą generatora, jest odrzucany i nic nie zostaje
            string zly = "K-" + kod.Substring(2);
            Assert.Equal("!", (string)DodajTyp(k, zly, 0)["odpowiedz"]);
            Assert.Equal(0, _app.Ile("select count(*) from REJESTRY_TYPYKREDYTOW where kod_produktu=@p0", zly));

            Ok(k.Pobierz($"api/Api/Rejestry_UsunTypWniosku/{id}/1"));
            Assert.Equal(0, _app.Ile("select count(*) from REJESTRY_TYPYKREDYTOW where id=@p0", long.Parse(id)));
            // Deleting the type drops its generator as well.
            Assert.Equal(0, _app.Ile("select count(*) from rdb$generators where rdb$generator_name=@p0", "GEN_REJ_" + kod));
            _app.Sql("delete from REJESTRY_STATUSY_ZAWARCIA where id in (@p0, @p1)", s, s + 1);
        }

        [Fact]
        public void WnioskiZapiszPobierzUsun()
        {
            var k = _app.Zaloguj();
            string kod = Kod("KW"), typ = (string)DodajTyp(k, kod, 0)["wynik1"];
            string nazwaJedn = Aplikacja.Unikalny("Jednostka "), jedn = DodajJednostke(k, nazwaJedn);
            string status = DodajStatus(Status()), sid = Aplikacja.Unikalny("S-T-"), klient = Aplikacja.Unikalny("Klient ");
            // Expected first number of a type started at 0: sequence 1, product code, the unit
            // code ab1 upper-cased, and the current year.
            string dzis = DateTime.Today.ToString("dd.MM.yyyy"), numer = $"1/{kod}/AB1/{DateTime.Now.Year}";

            var w = ZapiszWniosek(k, -1, typ, kod, jedn, sid, status, klient, 1234.5);
            Ok(w);
            // wynik1 holds the new id and wynik2 the assigned number.
            long id = long.Parse((string)w["wynik1"]);
            Assert.Equal(numer, (string)w["wynik2"]);
            Assert.Equal(numer, _app.Sql("select nadany_numer from REJESTRY_KREDYTY where id=@p0 and klient=@p1", id, klient));
            // Saving an application with an unknown SID creates the worker row.
            Assert.Equal(1, _app.Ile("select count(*) from REJESTRY_UZYTKOWNICY where sid=@p0", sid));

            // Saving with the existing id updates the row; the amount reads back as decimal 99.5.
            Ok(ZapiszWniosek(k, id, typ, kod, jedn, sid, status, klient, 99.5));
            Assert.Equal(99.5m, _app.Sql("select kwota from REJESTRY_KREDYTY where id=@p0", id));
            // data, której nie ma w kalendarzu, jest odrzucana
            Assert.Equal("!", (string)ZapiszWniosek(k, -1, typ, kod, jedn, sid, status, klient, 1, "31.02.2024")["odpowiedz"]);
            // The rejected save left no second row for this client.
            Assert.Equal(1, _app.Ile("select count(*) from REJESTRY_KREDYTY where klient=@p0", klient));

            var lista = k.Wyslij("api/Api/Rejestry_PobierzWnioski", new { DataZalozeniaOdS = dzis, DataZalozeniaDoS = dzis, DataUmowyOdS = "", DataUmowyDoS = "" });
            // The reply describes the applied filter in words; the empty contract dates are left
            // out of it.
            Assert.Equal($"Data założenia >= {dzis} i Data założenia <= {dzis}", (string)lista["opisFiltru"]);
            var x = lista["wnioski"].Single(n => (string)n["klient"] == klient);
            Assert.Equal(id, (long)x["id"]);
            Assert.Equal(numer, (string)x["nadanyNumer"]);
            Assert.Equal(99.5, (double)x["kwotaKredytu"]);
            Assert.Equal(dzis, (string)x["dataZalozeniaS"]);
            Assert.Equal("Typ " + kod, (string)x["typKredytu"][0]["text"]);
            Assert.Equal(nazwaJedn, (string)x["jednostkaZespol"][0]["text"]);
            Assert.Equal("Prac " + sid, (string)x["pracownik"][0]["text"]);
            Assert.Equal("Status " + status, (string)x["statusWniosku"][0]["text"]);
            Assert.True((bool)x["archiwizacja"]);

            Ok(k.Pobierz($"api/Api/Rejestry_UsunWniosek/{id}/1"));
            Assert.Equal(0, _app.Ile("select count(*) from REJESTRY_KREDYTY where id=@p0", id));
            k.Pobierz($"api/Api/Rejestry_UsunTypWniosku/{typ}/1");
            k.Pobierz($"api/Api/Rejestry_UsunJednostkeBanku/{jedn}/1");
            k.Pobierz($"api/Api/Rejestry_UsunPracownika/{sid}/1");
            _app.Sql("delete from REJESTRY_STATUSY_ZAWARCIA where id=@p0", long.Parse(status));
        }

        [Fact]
        public void ZakresRejestruZalezyOdRoli()
        {
            var admin = _app.Zaloguj();
            string a = DodajJednostke(admin, Aplikacja.Unikalny("Jednostka A ")), b = DodajJednostke(admin, Aplikacja.Unikalny("Jednostka B "));
            string sidA = Aplikacja.Unikalny("S-T-A"), sidB = Aplikacja.Unikalny("S-T-B");
            // Worker A belongs only to unit a, and worker B only to unit b.
            ZapiszPracownika(admin, sidA, "1", a);
            ZapiszPracownika(admin, sidB, "1", b);
            var jk = _app.Zaloguj("JKOWALSKI", "Katalog1");
            Func<HttpClient, string[]> jednostki = kl => Moje(kl.Pobierz("api/Api/Rejestry_DajListeJednostek/1"), "id", a, b);
            Func<HttpClient, string[]> pracownicy = kl => Moje(kl.Pobierz("api/Api/Rejestry_Pracownicy/1"), "id", sidA, sidB, SidJK);
            try
            {
                // Role 1: the account sees only its own unit and only itself.
                Ok(ZapiszPracownika(admin, SidJK, "1", a));
                Assert.Equal(new[] { a }, jednostki(jk));
                Assert.Equal(new[] { SidJK }, pracownicy(jk));

                // Role 2 adds the other workers of its unit, here sidA, but nothing from unit b.
                Ok(ZapiszPracownika(admin, SidJK, "2", a));
                Assert.Equal(new[] { a }, jednostki(jk));
                Assert.Equal(new[] { SidJK, sidA }.OrderBy(x => x), pracownicy(jk));

                // Role 3 sees every unit and worker, as the application administrator does without
                // any register role.
                Ok(ZapiszPracownika(admin, SidJK, "3", a));
                Assert.Equal(new[] { a, b }.OrderBy(x => x), jednostki(jk));
                Assert.Equal(new[] { SidJK, sidA, sidB }.OrderBy(x => x), pracownicy(jk));

                Assert.Equal(new[] { a, b }.OrderBy(x => x), jednostki(admin));
                Assert.Equal(new[] { SidJK, sidA, sidB }.OrderBy(x => x), pracownicy(admin));
            }
            finally
            {
                // Runs even when an assertion fails, so the directory account is not left with a
                // register role.
                foreach (var sid in new[] { SidJK, sidA, sidB }) admin.Pobierz($"api/Api/Rejestry_UsunPracownika/{sid}/1");
                foreach (var j in new[] { a, b }) admin.Pobierz($"api/Api/Rejestry_UsunJednostkeBanku/{j}/1");
            }
        }

        [Fact]
        public void UsuwanieWRejestrzeTylkoZUprawnieniami()
        {
            var admin = _app.Zaloguj();
            var jk = _app.Zaloguj("JKOWALSKI", "Katalog1");
            string kod = Kod("KU"), typ = (string)DodajTyp(admin, kod, 0)["wynik1"];
            string a = DodajJednostke(admin, Aplikacja.Unikalny("Jednostka A ")), b = DodajJednostke(admin, Aplikacja.Unikalny("Jednostka B "));
            string status = DodajStatus(Status()), sid = Aplikacja.Unikalny("S-T-"), klient = Aplikacja.Unikalny("Klient ");
            string wa = (string)ZapiszWniosek(admin, -1, typ, kod, a, sid, status, klient, 1)["wynik1"];
            string wb = (string)ZapiszWniosek(admin, -1, typ, kod, b, sid, status, klient, 1)["wynik1"];
            try
            {
                // a worker deletes neither workers nor units, and applications only of his own units
                Ok(ZapiszPracownika(admin, SidJK, "1", a));
                // With role 1 in unit a, deleting a worker, unit b or unit b's application is
                // refused, while unit a's application is deleted.
                Assert.Equal("!", (string)jk.Pobierz($"api/Api/Rejestry_UsunPracownika/{sid}/1")["odpowiedz"]);
                Assert.Equal("!", (string)jk.Pobierz($"api/Api/Rejestry_UsunJednostkeBanku/{b}/1")["odpowiedz"]);
                Assert.Equal("!", (string)jk.Pobierz($"api/Api/Rejestry_UsunWniosek/{wb}/1")["odpowiedz"]);
                Ok(jk.Pobierz($"api/Api/Rejestry_UsunWniosek/{wa}/1"));
                Assert.Equal(1, _app.Ile("select count(*) from REJESTRY_UZYTKOWNICY where sid=@p0", sid));
                Assert.Equal(1, _app.Ile("select count(*) from REJESTRY_JEDNOSTKA_ZESPOL where id=@p0", long.Parse(b)));
                // list(id) over the client's applications yields a single id, that of wb.
                Assert.Equal(long.Parse(wb), Convert.ToInt64(_app.Sql("select list(id) from REJESTRY_KREDYTY where klient=@p0", klient)));
                // a deletion that fails says so
                Assert.Equal("!", (string)admin.Pobierz("api/Api/Rejestry_UsunWniosek/abc/1")["odpowiedz"]);
                Assert.Equal("!", (string)admin.Pobierz($"api/Api/Rejestry_UsunKierownikaZJednostki/{sid}/abc/1")["odpowiedz"]);
            }
            finally
            {
                admin.Pobierz($"api/Api/Rejestry_UsunTypWniosku/{typ}/1");
                foreach (var s in new[] { SidJK, sid }) admin.Pobierz($"api/Api/Rejestry_UsunPracownika/{s}/1");
                foreach (var j in new[] { a, b }) admin.Pobierz($"api/Api/Rejestry_UsunJednostkeBanku/{j}/1");
                _app.Sql("delete from REJESTRY_STATUSY_ZAWARCIA where id=@p0", long.Parse(status));
            }
        }

        [Fact]
        public void NumerWnioskuIdzieGeneratoremSwojegoTypu()
        {
            var k = _app.Zaloguj();
            string kodA = Kod("KA"), kodB = Kod("KB"), rok = "/AB1/" + DateTime.Now.Year;
            string typA = (string)DodajTyp(k, kodA, 41)["wynik1"], typB = (string)DodajTyp(k, kodB, 0)["wynik1"];
            string jedn = DodajJednostke(k, Aplikacja.Unikalny("Jednostka ")), status = DodajStatus(Status());
            string sid = Aplikacja.Unikalny("S-T-"), klient = Aplikacja.Unikalny("Klient ");
            Func<string, string, string> numer = (typ, kod) => (string)ZapiszWniosek(k, -1, typ, kod, jedn, sid, status, klient, 10)["wynik2"];

            // Type A started at 41, so its numbers are 42 and 43, while type B's own generator
            // starts at 1.
            Assert.Equal("42/" + kodA + rok, numer(typA, kodA));
            Assert.Equal("43/" + kodA + rok, numer(typA, kodA));
            Assert.Equal("1/" + kodB + rok, numer(typB, kodB));
            // poprawiony typ z nowym ostatnim numerem przestawia istniejący generator
            Ok(DodajTyp(k, kodA, 100, typA));
            // Resaving type A with OstatniID 100 resets its generator, so the next number is 101.
            Assert.Equal("101/" + kodA + rok, numer(typA, kodA));
            var typy = k.Pobierz("api/Api/Rejestry_TypyKredytow/1");
            Assert.Equal(101, (long)typy.Single(t => (string)t["id"] == typA)["ostatniID"]);
            // ostatniID reports the generator's current value: 1 after one application of type B.
            Assert.Equal(1, (long)typy.Single(t => (string)t["id"] == typB)["ostatniID"]);
            Assert.Equal(4, _app.Ile("select count(*) from REJESTRY_KREDYTY where klient=@p0", klient));

            // usunięcie typu usuwa też jego wnioski
            foreach (var typ in new[] { typA, typB }) Ok(k.Pobierz($"api/Api/Rejestry_UsunTypWniosku/{typ}/1"));
            // All four applications of the two types are gone with them.
            Assert.Equal(0, _app.Ile("select count(*) from REJESTRY_KREDYTY where klient=@p0", klient));
            k.Pobierz($"api/Api/Rejestry_UsunJednostkeBanku/{jedn}/1");
            k.Pobierz($"api/Api/Rejestry_UsunPracownika/{sid}/1");
            _app.Sql("delete from REJESTRY_STATUSY_ZAWARCIA where id=@p0", long.Parse(status));
        }

        [Fact]
        public void BledneWnioskiITypyNieZostawiajaSladu()
        {
            var k = _app.Zaloguj();
            string sid = Aplikacja.Unikalny("S-T-"), klient = Aplikacja.Unikalny("Klient ");
            // A null body is refused.
            Assert.Equal("!", (string)k.Wyslij("api/Api/Rejestry_ZapiszWniosek", null)["odpowiedz"]);
            // typ bez generatora i kod, który nie jest nazwą generatora
            foreach (var kod in new[] { Kod("KN"), "K-1" })
                Assert.Equal("!", (string)ZapiszWniosek(k, -1, "1", kod, "1", sid, "1", klient, 1)["odpowiedz"]);
            Assert.Equal(0, _app.Ile("select count(*) from REJESTRY_KREDYTY where klient=@p0", klient));
            // A refused save leaves no worker row either, although a successful one creates it.
            Assert.Equal(0, _app.Ile("select count(*) from REJESTRY_UZYTKOWNICY where sid=@p0", sid));

            // nieznany typ usuwa się bez błędu; typ z kodem spoza nazw generatorów zostaje w całości
            Ok(k.Pobierz("api/Api/Rejestry_UsunTypWniosku/-7/1"));
            // Inserted with SQL, bypassing the API's check on the code; returning id gives the new
            // key.
            long id = Convert.ToInt64(_app.Sql("insert into REJESTRY_TYPYKREDYTOW (NAZWA, KOD_PRODUKTU) values (@p0, 'K-1') returning id", klient));
            _app.Sql("insert into REJESTRY_KREDYTY (ID_TYPYKREDYTOW, DATAZALOZENIA, KLIENT, MODULO, KWOTA, ARCHIWIZACJA) values (@p0, current_date, @p1, -1, 1, '0')", id, klient);
            // Its deletion is refused and its application survives, unlike the cascade seen for
            // valid types.
            Assert.Equal("!", (string)k.Pobierz($"api/Api/Rejestry_UsunTypWniosku/{id}/1")["odpowiedz"]);
            Assert.Equal(1, _app.Ile("select count(*) from REJESTRY_KREDYTY where klient=@p0", klient));
            // Manual cleanup: the application first, then the type.
            _app.Sql("delete from REJESTRY_KREDYTY where klient=@p0", klient);
            _app.Sql("delete from REJESTRY_TYPYKREDYTOW where id=@p0", id);
        }
    }
}
