/*
 * Checks the parameter endpoints against the tables they write to. These are the e-mail settings
 * in parametry, the dictionary lists, and the account groups in konta_grupyn with their templates
 * in konta_grupyd. Each test calls the API through a client logged in by the shared Aplikacja
 * instance, then reads the tables directly with Sql or Ile. Test rows carry a unique string so
 * they can be told apart from existing data and cleaned up.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DaldeZo.Tests
{
    [Collection("Aplikacja")]
    public class ParametryTests
    {
        private readonly Aplikacja _app;
        public ParametryTests(Aplikacja app) { _app = app; }

        /// <summary>
        /// Reads one parameter's stored text; the restore loop treats a null result as a row that
        /// did not exist.
        /// </summary>
        private object Parametr(string nazwa) => _app.Sql("select wartosc from parametry where nazwa=@p0", nazwa);

        [Fact]
        public void ParametryEmailaKSZapisIOdczyt()
        {
            var klient = _app.Zaloguj();
            var nazwy = new[] { "EmailKSTytul", "EmailKSTresc", "EmailKSPodpisujCert" };
            // Snapshot of the three values before the test overwrites them, used by the finally
            // block to put them back.
            var dawne = nazwy.Select(Parametr).ToArray();
            try
            {
                string tytul = Aplikacja.Unikalny("Wyciąg ");
                var odp = klient.Wyslij("api/Api/ZapiszParametryEmailKS", new { Tytul = tytul, Tresc = "Dzień dobry,\nw załączeniu wyciąg.", PodpisujCertyfikatem = true });
                Assert.Equal("OK", (string)odp["odpowiedz"]);
                // The flag is stored as text: true becomes "1", and false becomes "0", as the
                // second save shows.
                Assert.Equal(new object[] { tytul, "Dzień dobry,\nw załączeniu wyciąg.", "1" }, nazwy.Select(Parametr));
                var dane = klient.Pobierz("api/Api/DajParametryEmailKS/1");
                Assert.Equal(tytul, (string)dane["tytul"]);
                Assert.Equal("Dzień dobry,\nw załączeniu wyciąg.", (string)dane["tresc"]);
                Assert.True((bool)dane["podpisujCertyfikatem"]);

                klient.Wyslij("api/Api/ZapiszParametryEmailKS", new { Tytul = tytul, Tresc = "", PodpisujCertyfikatem = false });
                Assert.Equal("0", Parametr("EmailKSPodpisujCert"));
                Assert.False((bool)klient.Pobierz("api/Api/DajParametryEmailKS/1")["podpisujCertyfikatem"]);

                // A body that is a JSON string rather than an object is answered with "!" instead
                // of "OK".
                Assert.Equal("!", (string)klient.Wyslij("api/Api/ZapiszParametryEmailKS", "nie obiekt")["odpowiedz"]);
            }
            finally
            {
                // Parameters that had no row are deleted again, and the others get their old value
                // back; the delete statement ignores the second argument.
                for (int i = 0; i < nazwy.Length; i++)
                    _app.Sql(dawne[i] == null ? "delete from parametry where nazwa=@p0" : "update parametry set wartosc=@p1 where nazwa=@p0", nazwy[i], dawne[i] ?? "");
            }
        }

        [Fact]
        public void SlownikiZwracajaWstawioneWiersze()
        {
            var klient = _app.Zaloguj();
            // Every inserted text ends with this suffix, so the lists can be filtered down to this
            // run's rows.
            string u = Aplikacja.Unikalny("");
            long w1 = Aplikacja.NoweId(), w2 = Aplikacja.NoweId(), w3 = Aplikacja.NoweId(), s1 = Aplikacja.NoweId(), s2 = Aplikacja.NoweId(), o1 = Aplikacja.NoweId(), o2 = Aplikacja.NoweId();
            // Example: an id whose remainder by 10000 is 4567 gives nr 24567, form numbers 24567
            // and 24568, and consent codes Z24567 and Y24567.
            int nr = 20000 + (int)(Aplikacja.NoweId() % 10000);
            string kod1 = "Z" + nr, kod2 = "Y" + nr;
            // Templates: two accepted of type 0, one of type 2 that the list leaves out.
            foreach (var (id, wzor, typ) in new[] { (w1, "Wzór B ", 0), (w2, "Wzór A ", 0), (w3, "Umowa ", 2) })
                _app.Sql("insert into wyciagi_wzornikin (id, nazwawzornika, typ, zaakceptowany) values (@p0, @p1, @p2, 1)", id, wzor + u, typ);
            _app.Sql("insert into crm_szablonykont (id, szablonkonta) values (@p0, @p1)", s1, "SZ1" + u);
            _app.Sql("insert into crm_szablonykont (id, szablonkonta) values (@p0, @p1)", s2, "SZ2" + u);
            _app.Sql("insert into typformatki (nr, opis) values (@p0, @p1)", nr, "Formatka " + u);
            _app.Sql("insert into typformatki (nr, opis) values (@p0, @p1)", nr + 1, "Spółka " + u);
            // Two clients share the same town, so the town list is expected to show it only once.
            foreach (var (id, miasto) in new[] { (o1, "Łódź " + u), (o2, "Kraków " + u), (Aplikacja.NoweId(), "Łódź " + u) })
                _app.Sql("insert into crm_klienci (id, idklientawdefbank, modulo, adk_miejscowosc) values (@p0, @p0, @p0, @p1)", id, miasto);
            _app.Sql("insert into crm_osobyprowadzace (idklientawdefbank, pelnanazwa) values (@p0, @p1)", o1, "Nowak Anna " + u);
            _app.Sql("insert into crm_osobyprowadzace (idklientawdefbank, pelnanazwa) values (@p0, @p1)", o2, "Kowal Jan " + u);
            _app.Sql("insert into crm_slownikzgod (kod_zgody, opis_zgody) values (@p0, @p1)", kod1, "Zgoda marketingowa " + u);
            _app.Sql("insert into crm_slownikzgod (kod_zgody, opis_zgody) values (@p0, @p1)", kod2, "Zgoda na e-mail " + u);
            try
            {
                // Turns each returned item into "id=text", keeping only items whose text ends with
                // the run suffix.
                Func<string, string[]> lista = nazwa => klient.Pobierz("api/Api/" + nazwa + "/1")
                    .Where(p => ((string)p["text"]).EndsWith(u)).Select(p => p["id"] + "=" + p["text"]).ToArray();
                // Templates come sorted by name, A before B, although they were inserted the other
                // way round, and the type 2 template is absent.
                Assert.Equal(new[] { $"{w2}=Wzór A {u}", $"{w1}=Wzór B {u}" }, lista("PobierzWzornikiWydruku"));
                Assert.Equal(new[] { $"{s1}=SZ1{u}", $"{s2}=SZ2{u}" }, lista("PobierzSzablonyKont"));
                // The order of form types is not part of the contract, hence the sort on the test
                // side.
                Assert.Equal(new[] { $"{nr}=Formatka {u}", $"{nr + 1}=Spółka {u}" }, lista("PobierzFormatkiKlienta").OrderBy(p => p));
                // Town ids are dropped; only the names are compared, one per town.
                Assert.Equal(new[] { "Kraków " + u, "Łódź " + u }, lista("PobierzMiejscowosciCRM").Select(p => p.Split('=')[1]).OrderBy(p => p));
                // Persons come sorted by full name, which puts o2 first.
                Assert.Equal(new[] { $"{o2}=Kowal Jan {u}", $"{o1}=Nowak Anna {u}" }, lista("PobierzOsobyProwadzace"));
                // A consent's text is its code, a dash and its description.
                Assert.Equal(new[] { $"{kod2}={kod2} - Zgoda na e-mail {u}", $"{kod1}={kod1} - Zgoda marketingowa {u}" }, lista("PobierzZgody").OrderBy(p => p));
            }
            finally
            {
                _app.Sql("delete from typformatki where opis like '%' || @p0", u);
                _app.Sql("delete from crm_slownikzgod where opis_zgody like '%' || @p0", u);
            }
        }

        private JToken Zapisz(HttpClient klient, string akcja, object dane) => klient.Wyslij("api/Api/" + akcja, dane);
        /// <summary>
        /// Returns the templates of one group as a sorted comma list, e.g. "A-1,C-1".
        /// </summary>
        private string Szablony(object idN) => (string)_app.Sql("select list(szablon_konta, ',') from (select szablon_konta from konta_grupyd where idn=@p0 order by szablon_konta)", idN);

        [Fact]
        public void GrupyKontZapisKopiowanieIUsuwanie()
        {
            var klient = _app.Zaloguj();
            string nazwa = Aplikacja.Unikalny("Grupa ");
            // Id "-1" adds a new group, and wynik1 carries its new id; an existing id renames the
            // group.
            string n = (string)Zapisz(klient, "ZapiszZmianeN", new { Id = "-1", Text = nazwa })["wynik1"];
            Assert.Equal(nazwa, _app.Sql("select nazwa from konta_grupyn where id=@p0", n));
            Assert.Equal("OK", (string)Zapisz(klient, "ZapiszZmianeN", new { Id = n, Text = nazwa + " zmieniona" })["odpowiedz"]);
            Assert.Equal(nazwa + " zmieniona", _app.Sql("select nazwa from konta_grupyn where id=@p0", n));

            string d1 = (string)Zapisz(klient, "ZapiszZmianeD", new { Id = "-1", IdN = n, SzablonKonta = "A-1" })["wynik1"];
            string d2 = (string)Zapisz(klient, "ZapiszZmianeD", new { Id = "-1", IdN = n, SzablonKonta = "B-1" })["wynik1"];
            // Editing d2 from B-1 to C-1 changes that row in place, so the group holds A-1 and
            // C-1.
            Zapisz(klient, "ZapiszZmianeD", new { Id = d2, IdN = n, SzablonKonta = "C-1" });
            Assert.Equal("A-1,C-1", Szablony(n));

            // Typ "1" copies the group's templates into a new group named NazwaNowejGrupy and
            // returns its id in wynik1.
            var kopia = Zapisz(klient, "KopiujGrupeKont", new { Typ = "1", IdGrupyKtoraKopiujemy = n, NazwaNowejGrupy = nazwa + " kopia" });
            string k = (string)kopia["wynik1"];
            Assert.Equal(nazwa + " kopia", _app.Sql("select nazwa from konta_grupyn where id=@p0", k));
            Assert.Equal("A-1,C-1", Szablony(k));
            string istniejaca = (string)Zapisz(klient, "ZapiszZmianeN", new { Id = "-1", Text = nazwa + " inna" })["wynik1"];
            Zapisz(klient, "ZapiszZmianeD", new { Id = "-1", IdN = istniejaca, SzablonKonta = "A-1" });
            // Typ "2" copies into an existing group: it already has A-1 and ends up with A-1,C-1,
            // so the shared template is not doubled.
            Assert.Equal(istniejaca, (string)Zapisz(klient, "KopiujGrupeKont", new { Typ = "2", IdGrupyKtoraKopiujemy = n, IdIstniejacego = istniejaca })["wynik1"]);
            Assert.Equal("A-1,C-1", Szablony(istniejaca));

            Assert.Equal("OK", (string)Zapisz(klient, "UsunD", new { Id = d1 })["odpowiedz"]);
            Assert.Equal("C-1", Szablony(n));
            // Deleting a group also deletes its templates, which is checked per group id below.
            foreach (string g in new[] { n, k, istniejaca })
                Assert.Equal("OK", (string)Zapisz(klient, "UsunN", new { Id = g })["odpowiedz"]);
            // starting with covers the renamed group, its copy and the other group, since all
            // their names begin with nazwa.
            Assert.Equal(0, _app.Ile("select count(*) from konta_grupyn where nazwa starting with @p0", nazwa));
            Assert.Equal(0, _app.Ile("select count(*) from konta_grupyd where idn=@p0", n) + _app.Ile("select count(*) from konta_grupyd where idn=@p0", k) + _app.Ile("select count(*) from konta_grupyd where idn=@p0", istniejaca));
            Assert.Equal("!", (string)Zapisz(klient, "UsunD", new { Id = "zle" })["odpowiedz"]);
        }

        [Fact]
        public void GrupyKontDodajeTylkoIdMinusJeden()
        {
            var klient = _app.Zaloguj();
            string nazwa = Aplikacja.Unikalny("Grupa ");
            // Id "0" is neither an insert nor an error: the reply is OK with no id, and no row is
            // written.
            var zero = Zapisz(klient, "ZapiszZmianeN", new { Id = "0", Text = nazwa });
            Assert.Equal("OK|", zero["odpowiedz"] + "|" + zero["wynik1"]);
            Assert.Equal(0, _app.Ile("select count(*) from konta_grupyn where nazwa=@p0", nazwa));
            string n = (string)Zapisz(klient, "ZapiszZmianeN", new { Id = "-1", Text = nazwa })["wynik1"];
            // The same holds for templates: Id "0" stores nothing.
            Zapisz(klient, "ZapiszZmianeD", new { Id = "0", IdN = n, SzablonKonta = "Z-0" });
            Assert.Equal(0, _app.Ile("select count(*) from konta_grupyd where idn=@p0", n));
            Assert.Equal("!", (string)Zapisz(klient, "ZapiszZmianeN", new { Id = "zle", Text = nazwa })["odpowiedz"]);
            Zapisz(klient, "UsunN", new { Id = n });
        }
    }
}
