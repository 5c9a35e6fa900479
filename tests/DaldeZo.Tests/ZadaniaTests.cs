/*
 * Tests the endpoints that queue work in wyciagi_zadania: client import, PAD file lists and
 * downloads, sending files on to SFTP, and letter generation. It also tests the endpoints that
 * report a task's state. Each request returns the new task id in wynik1, and the test reads that
 * row's columns through _app.Pole to check the type, the packed parameters and the description.
 * Rows made by the Zadanie extension stand where the task service would have written its result,
 * so the status mapping can be checked without that service running.
 */
using System;
using System.Linq;
using DaldeZo.Wspolne;
using System.Net;
using Xunit;

namespace DaldeZo.Tests
{
    /// <summary>
    /// Zadanie writes the result number into both itmp2 and itmp4 under type 1005, and a null
    /// parent becomes SQL NULL. It returns the new id, which tests put into endpoint URLs.
    /// </summary>
    static class Zadania
    {
        /// <summary>A task row as the task service leaves it.</summary>
        public static long Zadanie(this Aplikacja app, int status, string opis, long wynik, object nadrzedne = null) =>
            Convert.ToInt64(app.Sql("insert into wyciagi_zadania (typzadania,status,opis,itmp2,itmp4,idzadanianadrzednego) values (1005,@p0,@p1,@p2,@p2,@p3) returning id", status, opis, wynik, nadrzedne ?? DBNull.Value));
    }

    [Collection("Aplikacja")]
    public class ZadaniaTests
    {
        private readonly Aplikacja _app;
        public ZadaniaTests(Aplikacja app) { _app = app; }

        /// <summary>
        /// Every letter field is filled so each test can override only what it checks. The balance
        /// date (day 31, month 1) is stored in dtmp1, and month 2 with the same day is refused.
        /// </summary>
        private static GeneracjaPisma Pismo(string typ, string nazwa, string modulo) => new GeneracjaPisma
        {
            TypGeneracji = typ, ModuloLubIdGrupy = modulo, NazwaPisma = nazwa, NazwaGrupyKont = "Grupa A", IdGrupyKontDoPominiecia = "0",
            DlaKlientowEmailWyslij = "1", PominKlientowCUI = "0", UwzglednijWspolwlascicieli = "1", WydrukDwustronny = "1", IdWzornikaWydruku = "7",
            PominKlientaGrupowego = "0", GrupyKontDoPominieciaPobierzWspolwlascicieli = "0", WydrukWgKonta = "0", UwzgledniajZamkniete = "1",
            FormaWysylkiZdefbank = "2", ZaszyfrujHaslemJawnym = "0", WydrukPodzielNaJednostki = "0", TylkoWyslijEmail = "0", UsunDublowaneEmail = "1",
            WyciagiWysylac = "0", PadNaLokalnym = "0", PobierzHarmonogramKredytowy = "0", HarmonogramIle = "3", ZgodaMargetingowaNaSMS = "",
            SaldoNaKoniecDniaDzien = "31", SaldoNaKoniecDniaMiesiac = "1", SaldoNaKoniecDniaRok = "2024", DataPADDzien = "", HarmonogramDzien = "",
            TrescSMS = "SMS", EmailTytul = "Tytuł", EmailTresc = "Treść", NosnikTA = true, JednostkaBanku = "4", Pesel8 = true
        };

        [Fact]
        public void ImportKlientaKolejkujeZadanieIPokazujeJegoStan()
        {
            var klient = _app.Zaloguj();
            // The modulo is the tick count modulo 100000000, a digits-only string of at most eight
            // digits.
            var modulo = (DateTime.Now.Ticks % 100000000).ToString();
            var w = klient.Wyslij("api/Api/ImportujKlienta", new { Typ = "1", Opcja = modulo });
            Assert.Equal("OK", (string)w["odpowiedz"]);
            var id = (string)w["wynik1"];
            Assert.Equal("1", _app.Pole(id, "typzadania"));
            // Type "1" is stored as typzadania 1, with the modulo in itmp1.
            Assert.Equal(modulo, _app.Pole(id, "itmp1"));
            Assert.Equal("Pobierz konta Klienta o modulo: " + modulo, _app.Pole(id, "opiszadania"));
            var stan = klient.Pobierz($"api/Api/DajImportKlienta/{id}/1");
            Assert.Equal("Czekaj", (string)stan["odpowiedz"]);
            // A task that has not run answers "Czekaj", with its status text in wynik2.
            Assert.Equal("Wygenerowałem żądanie pobrania danych Klienta", (string)stan["wynik2"]);

            id = (string)klient.Wyslij("api/Api/ImportujKlienta", new { Typ = "11", Opcja = "12 1020 3040 5060 7080 9000 1111" })["wynik1"];
            Assert.Equal("11", _app.Pole(id, "typzadania"));
            // Type "11" takes an account number. The spaces are removed in stmp1 but kept in the
            // description.
            Assert.Equal("12102030405060708090001111", _app.Pole(id, "stmp1"));
            Assert.Equal("Pobierz konta Klienta: 12 1020 3040 5060 7080 9000 1111", _app.Pole(id, "opiszadania"));
        }

        [Fact]
        public void DajImportKlientaMapujeStatusZadania()
        {
            var klient = _app.Zaloguj();
            // Status 100 gives "OK" with the result number (7, from itmp2). Statuses 150 and 160
            // give "!" with the status text. Any other status gives "Czekaj" with an empty wynik1,
            // and wynik2 always holds the status text.
            foreach (var (status, odpowiedz, wynik1) in new[] { (100, "OK", "7"), (150, "!", "opis150"), (160, "!", "opis160"), (50, "Czekaj", "") })
            {
                var s = klient.Pobierz($"api/Api/DajImportKlienta/{_app.Zadanie(status, "opis" + status, 7)}/1");
                Assert.Equal(odpowiedz, (string)s["odpowiedz"]);
                Assert.Equal(wynik1, (string)s["wynik1"]);
                Assert.Equal("opis" + status, (string)s["wynik2"]);
            }
        }

        [Fact]
        public void PlikiPADZadaniaIWysylkaNaSFTP()
        {
            var klient = _app.Zaloguj();
            var konto = Aplikacja.Unikalny("PL");
            var w = klient.Wyslij("api/Api/ListaPADKonta", new PobierzPAD { Konto = konto, DzienOd = "1", MiesiacOd = "2", RokOd = "2024", DzienDo = "29", MiesiacDo = "2", RokDo = "2024" });
            Assert.Equal("OK", (string)w["odpowiedz"]);
            var id = (string)w["wynik1"];
            Assert.Equal("352", _app.Pole(id, "typzadania"));
            // The account and the unpadded day, month and year of both ends are joined with '|' in
            // stmp.
            Assert.Equal(konto + "|1|2|2024|29|2|2024", _app.Pole(id, "stmp"));
            Assert.Equal($"Pobierz listę PAD dla konta: {konto} od 1.2.2024 do 29.2.2024", _app.Pole(id, "opiszadania"));
            Assert.Equal("ADMIN", _app.Pole(id, "ktowpisal"));

            // Tick counts serve as file ids, and the second file uses the next number.
            long plik = DateTime.Now.Ticks;
            _app.Sql("insert into pad_pliki (id,idzadania,samanazwapliku,datageneracji) values (@p0,@p1,'a.pdf',@p2)", plik, id, new DateTime(2024, 2, 5, 10, 0, 0));
            _app.Sql("insert into pad_pliki (id,idzadania,samanazwapliku,datageneracji) values (@p0,@p1,'b.pdf',@p2)", plik + 1, id, new DateTime(2024, 2, 20, 9, 0, 0));
            var pliki = klient.Pobierz($"api/Api/PobierzPADDlaZadania/{id}/1");
            // Files come newest first by generation date, and the date is shown as day.month.year.
            Assert.Equal(new[] { "b.pdf", "a.pdf" }, pliki.Select(p => (string)p["nazwaPliku"]));
            Assert.Equal((plik + 1).ToString(), (string)pliki[0]["id"]);
            Assert.Equal("20.02.2024", (string)pliki[0]["dataGeneracji"]);

            // A file download only queues a type 353 task naming the file id; the content is not
            // returned here.
            var pobierz = (string)klient.Pobierz($"api/Api/PobierzPlikPAD/{plik + 1}/1")["wynik1"];
            Assert.Equal("353", _app.Pole(pobierz, "typzadania"));
            Assert.Equal((plik + 1).ToString(), _app.Pole(pobierz, "stmp"));
            Assert.Equal($"Pobierz plik PAD o ID {plik + 1}", _app.Pole(pobierz, "opiszadania"));

            // Sending to SFTP queues type 1012 with the PAD list task as its parent; the
            // description ends in a space.
            var sftp = (string)klient.Pobierz($"api/Api/WyslijAssecoNT/{id}/1")["wynik1"];
            Assert.Equal("1012", _app.Pole(sftp, "typzadania"));
            Assert.Equal(id, _app.Pole(sftp, "idzadanianadrzednego"));
            Assert.Equal("Wyślij plik na SFTP Asseco ", _app.Pole(sftp, "opiszadania"));
        }

        [Fact]
        public void StatusDowolnegoZadaniaIGeneracjiUmowy()
        {
            var klient = _app.Zaloguj();
            long gotowe = _app.Zadanie(100, "Gotowe", 5), trwa = _app.Zadanie(20, "W toku", 0);
            foreach (var url in new[] { "DajStatusDowolnegoZadania", "DajStatusGeneracjiUmowy" })
            {
                var s = klient.Pobierz($"api/Api/{url}/{gotowe}/1");
                // Both endpoints answer with the raw status number in odpowiedz, the status text
                // in wynik1 and itmp2 in wynik2, whatever the status. An id with no row gives
                // "Czekaj".
                Assert.Equal(new[] { "100", "Gotowe", "5" }, new[] { s["odpowiedz"], s["wynik1"], s["wynik2"] }.Select(x => (string)x));
                s = klient.Pobierz($"api/Api/{url}/{trwa}/1");
                Assert.Equal(new[] { "20", "W toku", "0" }, new[] { s["odpowiedz"], s["wynik1"], s["wynik2"] }.Select(x => (string)x));
                Assert.Equal("Czekaj", (string)klient.Pobierz($"api/Api/{url}/{long.MaxValue}/1")["odpowiedz"]);
            }
        }

        [Fact]
        public void PismoKolejkowaneIOdczytywanePoIdZadania()
        {
            var klient = _app.Zaloguj();
            var nazwa = Aplikacja.Unikalny("Pismo");
            var w = klient.Wyslij("api/Api/WygenerujPismo", Pismo("1", nazwa, "4711"));
            Assert.Equal("OK", (string)w["odpowiedz"]);
            var id = (string)w["wynik1"];
            // Generation type "1", by client, becomes task type 301 in modul 3, and the
            // description ends "(wg Klienta)".
            Assert.Equal("301", _app.Pole(id, "typzadania"));
            Assert.Equal("3", _app.Pole(id, "modul"));
            Assert.Equal($"Wygeneruj Pismo \"{nazwa}\" dla Klienta: 4711 (wg Klienta)", _app.Pole(id, "opiszadania"));
            // The balance date parts from the request are combined into one date in dtmp1.
            Assert.Equal(new DateTime(2024, 1, 31), _app.Sql("select dtmp1 from wyciagi_zadania where id=@p0", id));

            var stan = klient.Pobierz($"api/Api/DajStatusDowolnegoZadania/{id}/1");
            // Right after queuing, the task has status 0 and its waiting text.
            Assert.Equal("0", (string)stan["odpowiedz"]);
            Assert.Equal("Czekam na wykonanie", (string)stan["wynik1"]);

            // The letter is rebuilt from the task row: empty fields stay empty, and opisWysylkiNTA
            // holds the text for files not yet sent to SFTP.
            var p = klient.Pobierz($"api/Api/PobierzWygenerowanePismo/{id}/1");
            Assert.Equal("1", (string)p["typGeneracji"]);
            Assert.Equal(nazwa, (string)p["nazwaPisma"]);
            Assert.Equal("4711", (string)p["moduloLubIdGrupy"]);
            Assert.Equal("7", (string)p["idWzornikaWydruku"]);
            Assert.Equal("3", (string)p["harmonogramIle"]);
            // Day, month and year come back as separate fields, in the form they were sent.
            Assert.Equal("31.01.2024", $"{p["saldoNaKoniecDniaDzien"]}.{p["saldoNaKoniecDniaMiesiac"]}.{p["saldoNaKoniecDniaRok"]}");
            Assert.Equal("", (string)p["dataPADDzien"]);
            Assert.Equal("Treść", (string)p["emailTresc"]);
            Assert.Equal("Wygenerowane pliki jeszcze nie zostały wysłane na serwer SFTP Asseco", (string)p["opisWysylkiNTA"]);
            Assert.True((bool)p["nosnikTA"]);
            Assert.Equal("4", (string)p["jednostkaBanku"]);
            Assert.True((bool)p["pesel8"]);
        }

        [Fact]
        public void PismoDlaGrupyKontZPominieciemIWgRachunku()
        {
            var klient = _app.Zaloguj();
            // Type "2" letters a group of accounts, which becomes task type 302.
            var pismo = Pismo("2", "Aneks", "12");
            pismo.IdGrupyKontDoPominiecia = "13";
            pismo.NazwaGrupyKontDoPominiecia = "Grupa B";
            pismo.WydrukWgKonta = "1";
            var id = (string)klient.Wyslij("api/Api/WygenerujPismo", pismo)["wynik1"];
            Assert.Equal("302", _app.Pole(id, "typzadania"));
            // The skipped group goes on a second line after CRLF, and WydrukWgKonta "1" swaps the
            // ending to "(wg Rachunku)".
            Assert.Equal("Wygeneruj Pismo \"Aneks\" dla Grupy Kont \"Grupa A\"\r\nPomiń Klientów z Grupy kont \"Grupa B\" (wg Rachunku)", _app.Pole(id, "opiszadania"));
            var p = klient.Pobierz($"api/Api/PobierzWygenerowanePismo/{id}/1");
            Assert.Equal("2", (string)p["typGeneracji"]);
            Assert.Equal("13", (string)p["idGrupyKontDoPominiecia"]);
            Assert.Equal("1", (string)p["wydrukWgKonta"]);
        }

        [Fact]
        public void BledneDaneINieznaneZadania()
        {
            var klient = _app.Zaloguj();
            Assert.Equal("!", (string)klient.Wyslij("api/Api/ImportujKlienta", new { Typ = "1", Opcja = "abc" })["odpowiedz"]);
            // A non-numeric modulo and an account number that is too short are both refused with
            // "!".
            Assert.Equal("!", (string)klient.Wyslij("api/Api/ImportujKlienta", new { Typ = "11", Opcja = "12 1020" })["odpowiedz"]);
            // An unknown task answers "!" here, while DajGeneracjeWyciagu answers "Czekaj" for the
            // same case.
            Assert.Equal("!", (string)klient.Pobierz($"api/Api/DajImportKlienta/{long.MaxValue}/1")["odpowiedz"]);
            Assert.Equal("!", (string)klient.Pobierz("api/Api/WyslijAssecoNT/abc/1")["odpowiedz"]);
            // A non-numeric id on this list endpoint gives an empty 204 response, not an error
            // body.
            Assert.Equal(HttpStatusCode.NoContent, klient.GetAsync("api/Api/PobierzPADDlaZadania/abc/1").Result.StatusCode);
            // a letter task whose parameters cannot be read answers null, not a half-filled form
            var krotkie = _app.Sql("insert into wyciagi_zadania (typzadania, opis, opiszadania, stmp) values (301, 'x', 'x', '1|2') returning id");
            Assert.Equal(HttpStatusCode.NoContent, klient.GetAsync($"api/Api/PobierzWygenerowanePismo/{krotkie}/1").Result.StatusCode);
            Assert.Equal("!", (string)klient.Pobierz("api/Api/DajStatusDowolnegoZadania/abc/1")["odpowiedz"]);
            var pismo = Pismo("1", "Błędna data", "1");
            pismo.SaldoNaKoniecDniaMiesiac = "2";
            // Day 31 of month 2 is not a valid date, so the letter request is refused.
            Assert.Equal("!", (string)klient.Wyslij("api/Api/WygenerujPismo", pismo)["odpowiedz"]);
        }
    }
}
