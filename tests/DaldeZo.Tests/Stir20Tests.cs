/*
 * Exercises the blockade API against the shared database. A header row is inserted directly, then
 * blockades with their account lists are saved, read back, edited and deleted through the HTTP
 * client, and the stored columns are checked with direct SQL. Amounts and dates are sent in comma
 * and dd.MM.yyyy form and checked both in the database and in the formatted API output. Invalid
 * input must answer "!" without writing any row. Calls that queue work are checked through the
 * task's type and description, and the settings test restores the parameter rows it found in a
 * finally block so later tests see the same state.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DaldeZo.Tests
{
    [Collection("Aplikacja")]
    public class Stir20Tests
    {
        private readonly Aplikacja _app;
        public Stir20Tests(Aplikacja app) { _app = app; }

        private const string Api = "api/Api/";

        private long Naglowek()
        {
            // Unikalny("") must yield only digits here, since its result is parsed as long; the
            // same value is used as the header id.
            long id = long.Parse(Aplikacja.Unikalny(""));
            // @p0 appears twice, so modulo equals id, and the name carries the id so that list
            // lookups can match this header.
            _app.Sql("insert into stir20_naglowki (id, modulo, id_ref, nazwa, nip) values (@p0, @p0, 7, @p1, '5260250274')", id, "Firma Żółw " + id);
            return id;
        }

        /// <summary>
        /// Builds a save request for the given header and blockade id. Empty dates stand for unset
        /// ones, and each account passed in gets the same Id_konta_defbank.
        /// </summary>
        private static JObject Blokada(string id, long naglowek, params string[] konta) => JObject.FromObject(new
        {
            Id = id, Id_naglowka = naglowek.ToString(), Rodzaj = "E", Kwota = "12,50", Waluta = "PLN",
            Data_rej = "05.03.2024", Data_obow = "", Data_zamk = "", Organ = "Szef KAS", Data_ost_zmiany = "",
            Sygnatura_post = "SP/1/24", Organ_egzekucyjny = "Naczelnik US Gdańsk", Kwota_stala = "12.50",
            Kwota_podlegajaca_nalicz_ods = "100", Dotychczasowe_odsetki = "0", Procent_lub_kwota = "1",
            Wartosc_procent_lub_kwota = "0", Zabezpieczenie = "N", CzyUS = true, CzyNowa = true,
            ListaKont = konta.Select(k => new { Konto = k, Id_konta_defbank = "77" })
        });

        /// <summary>
        /// Reads one column of a stored blockade straight from the database. The column name is
        /// spliced into the SQL text, while the id goes in as a parameter.
        /// </summary>
        private object Blok(string kolumna, string id) => _app.Sql($"select {kolumna} from stir20_blokady where id=@p0", long.Parse(id));

        [Fact]
        public void BlokadaKlientaZOrganemEgzekucyjnymZapisOdczytIUsuwanie()
        {
            var k = _app.Zaloguj();
            long nag = Naglowek();
            // Id "-1" asks for a new blockade, and the new id comes back in wynik1.
            var w = k.Wyslij(Api + "ZapiszBlokadeKlienta", Blokada("-1", nag, "61109010140000071219812874", "61109010140000071219812875"));
            Assert.Equal("OK", (string)w["odpowiedz"]);
            string id = (string)w["wynik1"];
            Assert.Equal("Naczelnik US Gdańsk", Blok("organ_egzekucyjny", id));
            // The author column is filled from the logged-in user, here the default login.
            Assert.Equal("ADMIN", Blok("ktowpisal", id));

            var naglowek = k.Pobierz($"{Api}DajListeBlokad/{nag}/1").Single();
            Assert.Equal("Firma Żółw " + nag, (string)naglowek["nazwa"]);
            Assert.True((bool)naglowek["aktywna"]); // a header with an active blockade
            var bl = naglowek["listaBlokad"].Single();
            Assert.Equal(id, (string)bl["id"]);
            Assert.Equal("Naczelnik US Gdańsk", (string)bl["organ_egzekucyjny"]);
            // Accounts are stored as 26 plain digits but returned grouped: 2 digits, then blocks
            // of 4.
            Assert.Equal("61 1090 1014 0000 0712 1981 2874", (string)bl["listaKont"][0]["konto"]);
            bl = k.Pobierz($"{Api}DajListeBlokadKlienta/{nag}/1").Single();
            Assert.Equal("Naczelnik US Gdańsk", (string)bl["organ_egzekucyjny"]);
            Assert.Equal(2, bl["listaKont"].Count());
            // -2 and -1 act as filters over all headers: the new blockade appears under -2 and not
            // under -1.
            Assert.Single(k.Pobierz(Api + "DajListeBlokad/-2/1").Single(x => (long)x["id"] == nag)["listaBlokad"]);
            Assert.Empty(k.Pobierz(Api + "DajListeBlokad/-1/1").Single(x => (long)x["id"] == nag)["listaBlokad"]);

            // For account calls, Id_naglowka holds the blockade id, not the header id, and the
            // spaced number is stored without spaces.
            w = k.Wyslij(Api + "ZapiszKontoBlokady", new { Id = "-1", Id_naglowka = id, Konto = "61 1090 1014 0000 0712 1981 2876" });
            string idKonta = (string)w["wynik1"];
            Assert.Equal("61109010140000071219812876", _app.Sql("select konto from stir20_konta where id=@p0", long.Parse(idKonta)));
            var konta = k.Pobierz($"{Api}DajListeKontBlokady/{id}/1");
            Assert.Equal(3, konta.Count());
            // An account added this way has no Id_konta_defbank, which comes back as an empty
            // string.
            Assert.Contains(konta, x => (string)x["konto"] == "61 1090 1014 0000 0712 1981 2876" && (string)x["id_konta_defbank"] == "");
            Assert.Equal("OK", (string)k.Wyslij(Api + "UsunKontoBlokady", idKonta)["odpowiedz"]);
            Assert.Equal(2, k.Pobierz($"{Api}DajListeKontBlokady/{id}/1").Count());

            Assert.Equal("OK", (string)k.Wyslij(Api + "UsunBlokade", id)["odpowiedz"]);
            Assert.Equal(0, _app.Ile("select count(*) from stir20_blokady where id=@p0", long.Parse(id)));
            // Deleting a blockade also removes its accounts, which are linked through id_naglowka
            // equal to the blockade id.
            Assert.Equal(0, _app.Ile("select count(*) from stir20_konta where id_naglowka=@p0", long.Parse(id)));

            string id2 = (string)k.Wyslij(Api + "ZapiszBlokadeKlienta", Blokada("-1", nag, "61109010140000071219812874"))["wynik1"];
            // Deleting the header by its number also removes its blockades' accounts, so the list
            // for that header becomes empty.
            Assert.Equal("OK", (string)k.Wyslij(Api + "UsunKlientaBlokady", nag.ToString())["odpowiedz"]);
            Assert.Equal(0, _app.Ile("select count(*) from stir20_naglowki where id=@p0", nag));
            Assert.Equal(0, _app.Ile("select count(*) from stir20_konta where id_naglowka=@p0", long.Parse(id2)));
            Assert.Empty(k.Pobierz($"{Api}DajListeBlokad/{nag}/1"));

            w = k.Wyslij(Api + "ImportujKlientaBlokady", "123456");
            // The task reads as type|itmp1|stmp1|description: the import puts the number text in
            // stmp1 and 0 in itmp1.
            Assert.Equal("371|0|123456|Pobierz Klienta Blokad o modulo: 123456", Zadanie(w));
            w = k.Wyslij(Api + "GenerujSTIR20", 1L);
            // GenerujSTIR20 passes 1 for the initial file and 0 for the daily one, which shows in
            // itmp1 and in the description.
            Assert.Equal("372|1||Wygeneruj inicjalny plik blokad STIR", Zadanie(w));
            Assert.Equal("372|0||Wygeneruj dzienny plik blokad STIR", Zadanie(k.Wyslij(Api + "GenerujSTIR20", 0L)));
        }

        /// <summary>
        /// Checks that the call queued a task, then reads its fields as one string; coalesce turns
        /// a null itmp1 or stmp1 into empty text, so the separators stay in place.
        /// </summary>
        private string Zadanie(JToken w)
        {
            Assert.Equal("OK", (string)w["odpowiedz"]);
            return _app.Pole(long.Parse((string)w["wynik1"]), "typzadania||'|'||coalesce(itmp1||'','')||'|'||coalesce(stmp1,'')||'|'||opiszadania");
        }

        [Fact]
        public void KwotyIDatyBlokadyPodPlPLIAktualizacja()
        {
            var k = _app.Zaloguj();
            long nag = Naglowek();
            var b = Blokada("-1", nag);
            // A dot amount is accepted as well as the comma form used by the default request.
            b["Kwota"] = "1234.5";
            b["Data_zamk"] = "31.12.2024";
            string id = (string)k.Wyslij(Api + "ZapiszBlokadeKlienta", b)["wynik1"];
            Assert.Equal(1234.50m, Blok("kwota", id));
            Assert.Equal(12.50m, Blok("kwota_stala", id));
            Assert.Equal(new DateTime(2024, 3, 5), Blok("data_rej", id));
            // An empty date is stored as 1 January 1900, and the API later returns it as
            // 01.01.1900.
            Assert.Equal(new DateTime(1900, 1, 1), Blok("data_obow", id));
            var bl = k.Pobierz($"{Api}DajListeBlokadKlienta/{nag}/1").Single();
            // Decimals come back with a comma and two places, so "100" becomes "100,00".
            Assert.Equal(("1234,50", "12,50", "100,00"), ((string)bl["kwota"], (string)bl["kwota_stala"], (string)bl["kwota_podlegajaca_nalicz_ods"]));
            Assert.Equal(("05.03.2024", "01.01.1900", "31.12.2024", "01.01.1900"), ((string)bl["data_rej"], (string)bl["data_obow"], (string)bl["data_zamk"], (string)bl["data_ost_zmiany"]));
            Assert.True((bool)bl["czyUS"]);

            // an update keeps the author and the accounts, and takes the amounts given with a comma
            b["Id"] = id;
            b["Kwota"] = "99,99";
            b["Data_rej"] = "";
            b["ListaKont"] = JArray.FromObject(new[] { new { Konto = "61109010140000071219812874" } });
            // Saved by another user with Id set to the existing blockade, the save returns the
            // same id, and ktowpisal keeps the first author.
            var w = _app.Zaloguj("JKOWALSKI", "Katalog1").Wyslij(Api + "ZapiszBlokadeKlienta", b);
            Assert.Equal(("OK", id), ((string)w["odpowiedz"], (string)w["wynik1"]));
            Assert.Equal(99.99m, Blok("kwota", id));
            Assert.Equal(new DateTime(1900, 1, 1), Blok("data_rej", id));
            Assert.Equal("ADMIN", Blok("ktowpisal", id));
            // The blockade was created without accounts, and the account sent with the update is
            // not added, so the count stays 0.
            Assert.Equal(0, _app.Ile("select count(*) from stir20_konta where id_naglowka=@p0", long.Parse(id)));

            // a fractional Procent_lub_kwota and a too long account both refuse the whole blockade
            b["Id"] = "-1";
            b["Procent_lub_kwota"] = "1.5";
            Assert.Equal("!", (string)k.Wyslij(Api + "ZapiszBlokadeKlienta", b)["odpowiedz"]);
            b = Blokada("-1", nag, new string('1', 60));
            Assert.Equal("!", (string)k.Wyslij(Api + "ZapiszBlokadeKlienta", b)["odpowiedz"]);
            // Only the blockade saved at the start of this test remains for the header, so neither
            // refused save wrote a row.
            Assert.Equal(1, _app.Ile("select count(*) from stir20_blokady where id_naglowka=@p0", nag));
        }

        [Fact]
        public void ParametryPlikuBlokadZHaslamiZakodowanymiILogiGeneracji()
        {
            var k = _app.Zaloguj();
            // Remembers which ParBlokSTIR20_ parameters existed before the test. list() joins
            // their names with commas, and null, when there are none, becomes empty text.
            string bylo = (string)_app.Sql("select list(nazwa) from parametry where nazwa starting 'ParBlokSTIR20_'") ?? "";
            // The current settings are kept so they can be written back in finally.
            var stare = (JObject)k.Pobierz(Api + "PobierzParametryBlokadSTIR/1");
            try
            {
                var dane = JObject.FromObject(new
                {
                    AutomatycznaGeneracjaPliku = true, GodzinaGeneracji = "06:30", WylijDoAsseco = true, AdresIPAsseco = "10.0.0.5",
                    UzytkownikAsseco = "sftp", HasloAsseco = "Tajne1ż", CertyfikatAsseco = "-----CERT-----", HasloDoCertyfikatu = "Cert2",
                    WyslijDoDefbank = false, AdresIPDefbank = "10.0.0.6", UzytkownikDefbank = "defb", HasloDefbank = "Def3",
                    KatalogDefbank = "/we", Stir30 = true, TypPrzyZapisie = 1
                });
                var w = k.Wyslij(Api + "ZapiszParametryGeneracjiBlokadStir", dane);
                // Saving the settings queues a connection-check task of type 373, whose
                // description names the chosen server.
                Assert.Equal("373|Sprawdź połączenie z serwerem SFTP Asseco", _app.Sql("select typzadania||'|'||opiszadania from wyciagi_zadania where id=@p0", long.Parse((string)w["wynik1"])));
                // Passwords are stored as Base64 of their UTF-8 bytes, which keeps the non-ASCII ż
                // intact, and the read call returns them decoded.
                Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("Tajne1ż")), _app.Sql("select wartosc from parametry where nazwa='ParBlokSTIR20_HasloAsseco'"));
                Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("Def3")), _app.Sql("select wartosc from parametry where nazwa='ParBlokSTIR20_HasloDefbank'"));
                var p = k.Pobierz(Api + "PobierzParametryBlokadSTIR/1");
                Assert.Equal("Tajne1ż|Cert2|Def3|-----CERT-----|06:30|sftp|/we", string.Join("|", new[] { "hasloAsseco", "hasloDoCertyfikatu", "hasloDefbank", "certyfikatAsseco", "godzinaGeneracji", "uzytkownikAsseco", "katalogDefbank" }.Select(n => (string)p[n])));
                Assert.True((bool)p["automatycznaGeneracjaPliku"] && (bool)p["wylijDoAsseco"] && (bool)p["stir30"] && !(bool)p["wyslijDoDefbank"]);
                // a user who is no administrator gets the settings without the passwords
                var pj = _app.Zaloguj("JKOWALSKI", "Katalog1").Pobierz(Api + "PobierzParametryBlokadSTIR/1");
                // Only the three password fields are blanked, and other fields such as the user
                // name still come back.
                Assert.Equal("|||sftp", string.Join("|", new[] { "hasloAsseco", "hasloDoCertyfikatu", "hasloDefbank", "uzytkownikAsseco" }.Select(n => (string)pj[n])));
                // with neither server chosen the check task is still queued
                dane["WylijDoAsseco"] = false;
                // With no server chosen the description is empty, which gives "373|".
                Assert.Equal("373|", _app.Sql("select typzadania||'|'||opiszadania from wyciagi_zadania where id=@p0", long.Parse((string)k.Wyslij(Api + "ZapiszParametryGeneracjiBlokadStir", dane)["wynik1"])));
            }
            finally
            {
                // The earlier values are written back only when such parameters existed before the
                // test.
                if (bylo != "") k.Wyslij(Api + "ZapiszParametryGeneracjiBlokadStir", stare);
                // Deletes each ParBlokSTIR20_ row whose name plus a comma is not found in the
                // earlier list plus a comma, so rows created by the test go and earlier ones stay.
                // The comma keeps a short name such as ..._Haslo from matching inside
                // ..._HasloAsseco.
                _app.Sql("delete from parametry where nazwa starting 'ParBlokSTIR20_' and position(nazwa||',' in cast(@p0 as varchar(8191)))=0", bylo + ",");
            }

            long id = long.Parse(Aplikacja.Unikalny(""));
            _app.Sql("insert into stir20_logi (id, data, opis, nazwapliku) values (@p0, '2003-04-05 23:59:00', 'Wygenerowano ż', @p1)", id, "B" + id);
            _app.Sql("insert into stir20_logi (id, data, opis, nazwapliku) values (@p0, '2003-04-06 00:00:00', 'Następny', 'X')", id + 1);
            // From and to are the same day: the 23:59 row falls inside it and the next-midnight
            // row does not, so exactly one of the two rows is returned.
            var logi = k.Pobierz(Api + "PobierzLogiGeneracjiPlikuBlokad/1/2003-04-05/2003-04-05").Where(l => (long)l["id"] - id is 0 or 1).Single();
            Assert.Equal(("Wygenerowano ż", "B" + id), ((string)logi["opis"], (string)logi["nazwaPliku"]));
        }
    }
}
