/*
 * Tests for statement clients, their accounts and their e-mail addresses. Rows are inserted with
 * random ids, searched, changed one group of fields at a time and read back through SQL. Each
 * change endpoint answers "OK", or "!" when a value is refused. The untouched second client or
 * account shows that only the target row changed.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

namespace DaldeZo.Tests
{
    [Collection("Aplikacja")]
    public class KlienciWyciagowTests
    {
        private readonly Aplikacja _app;
        private static readonly Random Los = new Random();
        public KlienciWyciagowTests(Aplikacja app) { _app = app; }

        /// <summary>
        /// Random is not thread-safe, so draws happen under a lock on the shared instance. Ids lie
        /// in 100000000..1999999999, within int.
        /// </summary>
        private static int Id() { lock (Los) return Los.Next(100000000, 2000000000); }

        private int Klient(string nazwa, int jednostka = 0)
        {
            int id = Id();
            // modulo equals id, pesel_regon is "P" plus id and nip is "N" plus id, so the searches
            // by type 2 and 3 find exactly one client each.
            _app.Sql("insert into Wyciagi_Klienci (id, modulo, pelnaNazwa, pesel_regon, nip, hasloPDF, nieWysylajEmail, recznieZmienionaNazwaKlienta, " +
                "adr_ulica, adr_kodPocztowy, adr_miejscowosc, adk_ulica, adk_kodPocztowy, adk_miejscowosc, jednostkaBanku) " +
                "values (@p0, @p0, @p1, 'P' || @p0, 'N' || @p0, 'stare', 0, 0, 'ul. Polna 1', '00-001', 'Łódź', 'skr. 7', '00-002', 'Kutno', @p2)", id, nazwa, jednostka);
            return id;
        }

        private int Konto(int klient, string nrb, object wzornik = null)
        {
            int id = Id();
            // idKontaWDefbank equals the account id. idWzornika stays null when no pattern is
            // given.
            _app.Sql("insert into Wyciagi_Konta (id, idKlienta, idKontaWDefbank, nrb, opisKonta, typWyciagu, dolaczMT940, dolaczElixir, idWzornika, formaWysylki, waluta, szablonKonta, uwaga) " +
                "values (@p0, @p1, @p0, @p2, 'Bieżące', 1, 0, 1, @p3, 1, 'PLN', 'ROR', 'VIP')", id, klient, nrb, wzornik);
            return id;
        }

        /// <summary>
        /// The column text goes into the SQL as written, so callers pass fixed expressions. A
        /// missing row gives null.
        /// </summary>
        private string Pole(string kolumna, int id) => _app.Sql($"select {kolumna} from Wyciagi_Klienci where id=@p0", id)?.ToString();

        [Fact]
        public void KlienciWyciagowSzukaniIZmienianiPojedynczo()
        {
            var admin = _app.Zaloguj();
            string jednostka = Aplikacja.Unikalny("Oddział Ełk ");
            // RETURNING gives back the random unit number, so the client can point at that unit.
            int nr = Convert.ToInt32(_app.Sql("insert into JednostkiBanku (nazwa, numerJednostki) values (@p0, @p1) returning numerJednostki", jednostka, 1000 + Id() % 30000));
            int k1 = Klient("Jan Żółć", nr), k2 = Klient("Anna Ćma");

            // Search type 1 is by id and returns the unit's name and number. jestRecznieZmieniany
            // is 0 for a new client.
            var k = admin.Pobierz($"api/Api/ListaKlientowWyciagow/1/{k1}/1").Single();
            Assert.Equal(new[] { k1.ToString(), "Jan Żółć", jednostka, nr.ToString(), "P" + k1, "stare", "0" },
                new[] { "id", "nazwa", "jednostkaBanku", "jednostkaBankuID", "pesel", "hasloPDF", "jestRecznieZmieniany" }.Select(p => (string)k[p]));
            Assert.Equal("ul. Polna 1" + Environment.NewLine + "00-001 Łódź", (string)k["adresZamieszkania"]);
            // Type 2 searches pesel and type 3 searches nip. Type 4 also matches the id. Type 0
            // with any text lists clients in id order.
            Assert.Equal(k2.ToString(), (string)admin.Pobierz($"api/Api/ListaKlientowWyciagow/2/P{k2}/1").Single()["id"]);
            Assert.Equal(k1.ToString(), (string)admin.Pobierz($"api/Api/ListaKlientowWyciagow/3/N{k1}/1").Single()["id"]);
            Assert.Equal("Anna Ćma", (string)admin.Pobierz($"api/Api/ListaKlientowWyciagow/4/{k2}/1").Single()["nazwa"]);
            Assert.Equal(new[] { k1, k2 }.OrderBy(i => i).Select(i => i.ToString()),
                admin.Pobierz("api/Api/ListaKlientowWyciagow/0/x/1").Select(x => (string)x["id"]).Where(i => i == k1.ToString() || i == k2.ToString()));
            // a database error (an id that is no number) answers null, as the other lists do
            Assert.Equal(System.Net.HttpStatusCode.NoContent, admin.GetAsync("api/Api/ListaKlientowWyciagow/4/abc/1").Result.StatusCode);

            // The street fields take the given text, while the town and the correspondence
            // postcode are cleared to empty strings, since a null would blank the whole
            // concatenation. JednostkaBankuID 0 stores 0, and the manual-change flag becomes 1.
            var wynik = admin.Wyslij("api/Api/ZapiszZmianeDanychSzczegolowych",
                new { ID = k1, Nazwa = "Jan Źdźbło", AdresZamieszkania = "ul. Leśna 2", AdresKorespondencja = "skr. 9", JednostkaBankuID = "0" });
            Assert.Equal("OK", (string)wynik["odpowiedz"]);
            Assert.Equal("Jan Źdźbło|ul. Leśna 2||skr. 9||0|1", Pole("pelnaNazwa || '|' || adr_ulica || '|' || adr_miejscowosc || '|' || adk_ulica || '|' || adk_kodPocztowy || '|' || jednostkaBanku || '|' || recznieZmienionaNazwaKlienta", k1));
            Assert.Equal("OK", (string)admin.Wyslij("api/Api/ZapiszHasloPDF", new { ID = k1, HasloPDF = "Tajne9" })["odpowiedz"]);
            Assert.Equal("Tajne9", Pole("hasloPDF", k1));
            // This call is posted as raw JSON with the id as a string. It answers the plain text
            // Ok, not the usual JSON object.
            var odp = admin.PostAsync("api/Api/WyczyscRecznaZmiane", new StringContent("{\"ID\":\"" + k1 + "\"}", Encoding.UTF8, "application/json")).Result;
            Assert.Equal("Ok", odp.Content.ReadAsStringAsync().Result);
            Assert.Equal("0", Pole("recznieZmienionaNazwaKlienta", k1));
            Assert.Equal("OK", (string)admin.Wyslij("api/Api/ZmienNieWysylajEmail", new { ID = k1, NieWysylajEmail = "1" })["odpowiedz"]);
            // The text "tak" is refused, and the stored 1 stays.
            Assert.Equal("!", (string)admin.Wyslij("api/Api/ZmienNieWysylajEmail", new { ID = k1, NieWysylajEmail = "tak" })["odpowiedz"]);
            Assert.Equal("1", Pole("nieWysylajEmail", k1));
            // Client k2 still has every seeded value.
            Assert.Equal("Anna Ćma|stare|0|0|ul. Polna 1", Pole("pelnaNazwa || '|' || hasloPDF || '|' || nieWysylajEmail || '|' || recznieZmienionaNazwaKlienta || '|' || adr_ulica", k2));
            _app.Sql("delete from JednostkiBanku where numerJednostki=@p0 and nazwa=@p1", nr, jednostka);
        }

        [Fact]
        public void KontaKlientaWyciagowIZmianaKonta()
        {
            var admin = _app.Zaloguj();
            int k = Klient("Firma Łan"), inny = Klient("Obcy"), wz = Id();
            _app.Sql("insert into Wyciagi_WzornikiN (id, nazwaWzornika, typ, zaakceptowany) values (@p0, @p1, 0, 1)", wz, "Wzór Ąę " + wz);
            // a1 has the pattern and an nrb ending in 0002; a2 has no pattern and an nrb ending in
            // 0001.
            int a1 = Konto(k, "12345678901234567890120002", wz), a2 = Konto(k, "12345678901234567890120001");
            Konto(inny, "99999999999999999999990000");

            var konta = admin.Pobierz($"api/Api/KontaKlienta/{k}/1");
            // a2 comes before a1 although the ids are random, which matches ordering by nrb. The
            // other client's account is left out.
            Assert.Equal(new[] { a2.ToString(), a1.ToString() }, konta.Select(x => (string)x["idKonta"]));
            // nrb is shown as 2 digits then groups of 4. mku joins szablonKonta and uwaga with a
            // space, and elix comes from dolaczElixir.
            Assert.Equal(new[] { "12 3456 7890 1234 5678 9012 0002", "ROR VIP", "Wzór Ąę " + wz, "Bieżące", k.ToString(), "1" },
                new[] { "nrb", "mku", "nazwawzornika", "opiskonta", "idKlienta", "elix" }.Select(p => (string)konta[1][p]));

            var wynik = admin.Wyslij("api/Api/ZapiszZmianeKonta", new
                { IdKonta = a1, Opiskonta = "Firmowe Źródło", TypWyciagu = "2", IdWzornika = "0", RodzajWysylki = "3", Mt940 = "1", Elix = "0" });
            Assert.Equal("OK", (string)wynik["odpowiedz"]);
            // The change sets zmianaDanychWStosunkuDoWzorca to 1. a2 keeps null there, which
            // coalesce reads as empty.
            Assert.Equal("Firmowe Źródło|2|0|3|1|0|1", _app.Sql("select opisKonta || '|' || typWyciagu || '|' || idWzornika || '|' || formaWysylki || '|' || dolaczMT940 || '|' || dolaczElixir || '|' || zmianaDanychWStosunkuDoWzorca from Wyciagi_Konta where id=@p0", a1));
            Assert.Equal("Bieżące|1|", _app.Sql("select opisKonta || '|' || typWyciagu || '|' || coalesce(zmianaDanychWStosunkuDoWzorca, '') from Wyciagi_Konta where id=@p0", a2));
            // A TypWyciagu that is not a number is refused, and the row keeps its old values.
            wynik = admin.Wyslij("api/Api/ZapiszZmianeKonta", new { IdKonta = a2, Opiskonta = "Zły", TypWyciagu = "roczny", IdWzornika = "0", RodzajWysylki = "1", Mt940 = "0", Elix = "0" });
            Assert.Equal("!", (string)wynik["odpowiedz"]);
            Assert.Equal("Bieżące", _app.Sql("select opisKonta from Wyciagi_Konta where id=@p0", a2));
        }

        [Fact]
        public void AdresyEmailKlientaDodawanePoprawianeIUsuwane()
        {
            var admin = _app.Zaloguj();
            int k = Klient("Jan Email");
            // Only nrb is the account's own number; inneNrb gets an address under the same account
            // id.
            string nrb = "11" + k + "00000000000000", inneNrb = "22" + k + "00000000000000";
            int a = Konto(k, nrb);
            // Returns wynik1, the new address id.
            Func<string, string, string> dodaj = (adres, konto) =>
                (string)admin.Wyslij("api/Api/ZapiszNowyEmail", new { IDKlienta = k, Adres = adres, IDKonta = a, NRB = konto })["wynik1"];
            string e1 = dodaj("jan@bank.pl", nrb), e2 = dodaj("jan.d@bank.pl", nrb);
            dodaj("inny@bank.pl", inneNrb);
            Assert.Equal("jan@bank.pl", _app.Sql("select adres_email from wyciagi_email where id=@p0 and idKlienta=@p1 and idKonta=@p2 and nrb=@p3", e1, k, a, nrb));

            // The list is filtered by nrb and client, so the address stored under inneNrb is
            // absent. It comes back as e1, then e2.
            var lista = admin.Pobierz($"api/Api/ListaEmailKlienta/{nrb}/{k}/1");
            Assert.Equal(new[] { "jan@bank.pl", "jan.d@bank.pl" }, lista.Select(x => (string)x["adres"]));
            Assert.Equal(new[] { e1, e2 }, lista.Select(x => (string)x["id"]));
            Assert.Equal(a, (int)lista[0]["idKonta"]);

            // An address of 258 characters (250 x plus "@bank.pl") is refused.
            var wynik = admin.Wyslij("api/Api/ZapiszNowyEmail", new { IDKlienta = k, Adres = new string('x', 250) + "@bank.pl", IDKonta = a, NRB = nrb });
            Assert.Equal("!", (string)wynik["odpowiedz"]);
            Assert.Equal("OK", (string)admin.Wyslij("api/Api/PoprawEmail", new { Id = e1, Adres = "jan.nowy@bank.pl" })["odpowiedz"]);
            Assert.Equal("jan.nowy@bank.pl", _app.Sql("select adres_email from wyciagi_email where id=@p0", e1));
            Assert.Equal("OK", (string)admin.Wyslij("api/Api/UsunEmail", new { Id = e2 })["odpowiedz"]);
            Assert.Null(_app.Sql("select id from wyciagi_email where id=@p0", e2));
            // After the change and the deletion, only the renamed address remains for this nrb.
            Assert.Equal(new[] { "jan.nowy@bank.pl" }, admin.Pobierz($"api/Api/ListaEmailKlienta/{nrb}/{k}/1").Select(x => (string)x["adres"]));
        }
    }
}
