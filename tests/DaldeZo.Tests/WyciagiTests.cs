/*
 * Covers account statements, from the request through to the generated files. WygenerujWyciag
 * writes two rows to wyciagi_zadania: a parent fetch task, found through the account description
 * stored in its stmp3, and a statement task that names the parent in sprawdzidzadanianadrzednego.
 * DajGeneracjeWyciagu then reports progress from the statement task's status and from files linked
 * through wyciagi_wyciagi and wyciagi_wygenerowane. The tests act as the task service by writing
 * those rows with SQL, then read the answers. Further tests cover lists by read state, marking as
 * read, visibility per user and bank unit, and resending e-mails.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DaldeZo.Tests
{
    [Collection("Aplikacja")]
    public class WyciagiTests
    {
        private readonly Aplikacja _app;
        public WyciagiTests(Aplikacja app) { _app = app; }

        /// <summary>
        /// The spaced form is sent as is, and the task descriptions repeat it with its spaces.
        /// </summary>
        private const string Nrb = "12 1020 3040 5060 7080 9000 1234";

        /// <summary>
        /// All values go as strings. typ picks the period: the asserts show "1" for a day, "2" for
        /// a month, "3" for a year and "4" for the given range. idKonta must be numeric, since the
        /// value "konto" is refused.
        /// </summary>
        private JToken Wygeneruj(HttpClient klient, string typ, string opis, string idKonta = "123456") =>
            klient.Wyslij("api/Api/WygenerujWyciag", new
            {
                RokOd = "2018", MiesiacOd = "3", DzienOd = "15", RokDo = "2018", MiesiacDo = "5", DzienDo = "20",
                TypWydruku = typ, FormaWysylki = "2", Nrb, IdKonta = idKonta, IdKlienta = "77", IdKontaWDefbank = "555",
                IdWzornika = "9", DaneMinimalne = "M", InneIDKontaWdefbank = "I", Waluta = "PLN", OpisKonta = opis, WyslijEmail = "1"
            });

        // Parent (fetch) task of the statement task written for the account description opis.
        private long Nadrzedne(string opis) => Convert.ToInt64(_app.Sql("select id from wyciagi_zadania where stmp3=@p0", opis));

        /// <summary>
        /// The row is given a status and status text as the task service would leave it. A null
        /// parent is bound as DBNull, so the column is stored as SQL NULL.
        /// </summary>
        private long NoweZadanie(int status, string opis, object nadrzedne) => Convert.ToInt64(_app.Sql(
            "insert into wyciagi_zadania (typzadania, status, opis, sprawdzidzadanianadrzednego, ktowpisal) values (17, @p0, @p1, @p2, 'ADMIN') returning id",
            status, opis, nadrzedne ?? DBNull.Value));

        /// <summary>
        /// Answers seen: "Czekaj" while pending or unknown, "!" with a reason in wynik1, and "OK"
        /// with the file name in wynik1 and the file id in wynik2.
        /// </summary>
        private JToken Generacja(HttpClient klient, long id) => klient.Pobierz("api/Api/DajGeneracjeWyciagu/" + id + "/1");

        [Fact]
        public void GeneracjaWyciaguKolejkujeZadaniaIPodajePlik()
        {
            var klient = _app.Zaloguj();
            string opis = Aplikacja.Unikalny("W");
            var odp = Wygeneruj(klient, "2", opis);
            Assert.Equal("OK", (string)odp["odpowiedz"]);
            long id = long.Parse((string)odp["wynik1"]), nadrz = Nadrzedne(opis);
            // Checks the parent row's '|'-joined columns. It has type 2 and names itself as its
            // own parent. For a monthly request its end date is one month after the start, minus a
            // day, so start day 15 ends on day 14 of the next month.
            Assert.Equal($"2|{nadrz}|123456|2018-03-15|2018-04-14|M|I|1|555|77|2|PLN|ADMIN|0",
                _app.Pole(nadrz, "typzadania||'|'||idzadanianadrzednego||'|'||itmp1||'|'||dtmp1||'|'||dtmp2||'|'||stmp||'|'||itmp2||'|'||stmp1||'|'||itmp3||'|'||itmp4||'|'||stmp2||'|'||ktowpisal||'|'||stmp5"));
            // The label names the start month, while the bracketed range shows the real one-month
            // span.
            Assert.Equal("Pobierz operacje za miesiąc 3.2018 (15.03.2018-14.04.2018)", _app.Pole(nadrz, "opis"));
            Assert.Equal("Dla konta " + Nrb + " pobierz operacje za miesiąc 3.2018", _app.Pole(nadrz, "opiszadania"));
            // The statement task has type 17 and status 0, with the parent id in
            // sprawdzidzadanianadrzednego. Because it has not run yet, the first poll below
            // answers "Czekaj".
            Assert.Equal($"17|Czekam na uruchomienie zadania|ADMIN|{nadrz}|1|1|0|0",
                _app.Pole(id, "typzadania||'|'||opis||'|'||ktowpisal||'|'||sprawdzidzadanianadrzednego||'|'||itmp1||'|'||itmp2||'|'||itmp3||'|'||status"));
            Assert.Equal("Dla konta " + Nrb + " wygeneruj wyciąg za miesiąc 3.2018", _app.Pole(id, "opiszadania"));
            Assert.Equal("Czekaj", (string)Generacja(klient, id)["odpowiedz"]);

            // What the task service writes when the statement is ready.
            long wyciag = Aplikacja.NoweId(), plik = Aplikacja.NoweId();
            // Both id columns point to the parent task, and the file row hangs off this statement.
            // Only after status 100 is set on the statement task does the poll answer "OK".
            _app.Sql("insert into wyciagi_wyciagi (id, idzadania, idzadanianadrzednego) values (@p0, @p1, @p1)", wyciag, nadrz);
            _app.Sql("insert into wyciagi_wygenerowane (id, idzadaniawyciagow, nazwa, plik, datageneracji) values (@p0, @p1, 'Wyciąg', @p2, current_timestamp)", plik, wyciag, opis + ".pdf");
            _app.Sql("update wyciagi_zadania set status=100, opis='Zakończone' where id=@p0", id);
            var wynik = Generacja(klient, id);
            Assert.Equal(new[] { "OK", opis + ".pdf", plik.ToString() }, new[] { "odpowiedz", "wynik1", "wynik2" }.Select(p => (string)wynik[p]));

            string zly = Aplikacja.Unikalny("W");
            Assert.Equal("!", (string)Wygeneruj(klient, "2", zly, "konto")["odpowiedz"]);
            // Counting by stmp3 shows that the refused request queued no parent task at all.
            Assert.Equal(0, Convert.ToInt32(_app.Sql("select count(*) from wyciagi_zadania where stmp3=@p0", zly)));
        }

        [Fact]
        public void StatusZadaniaGeneracjiDecydujeOOdpowiedzi()
        {
            var klient = _app.Zaloguj();
            // Status 150 answers "!" with the task's own status text as the reason.
            var blad = Generacja(klient, NoweZadanie(150, "Brak operacji na koncie", null));
            Assert.Equal("!", (string)blad["odpowiedz"]);
            Assert.Equal("Brak operacji na koncie", (string)blad["wynik1"]);

            // Finished, but no file: the parent fetch task tells why.
            long nadrz = NoweZadanie(150, "Błąd pobrania operacji", null);
            // Status 100 with no file row falls back to the text of the parent named in
            // sprawdzidzadanianadrzednego.
            var bezPliku = Generacja(klient, NoweZadanie(100, "Zakończone", nadrz));
            Assert.Equal("!", (string)bezPliku["odpowiedz"]);
            Assert.Equal("Błąd pobrania operacji", (string)bezPliku["wynik1"]);

            // A running status and a negative id that matches no row both answer "Czekaj" with an
            // empty wynik1. So this endpoint does not report an unknown task as an error.
            foreach (long id in new[] { NoweZadanie(50, "W trakcie", nadrz), -Aplikacja.NoweId() })
            {
                var czekaj = Generacja(klient, id);
                Assert.Equal("Czekaj", (string)czekaj["odpowiedz"]);
                Assert.Equal("", (string)czekaj["wynik1"]);
            }
        }

        [Fact]
        public void OkresyWyciaguIDatyPoPolsku()
        {
            var klient = _app.Zaloguj();
            // Each tuple holds dtmp1|dtmp2|itmp2|stmp5 of the parent and the two expected
            // descriptions. A day uses the start date for both ends. A year ends a year after the
            // start, minus a day. Type "4" keeps the requested end date and writes the range with
            // " - " in the statement description but without spaces in the parent's.
            var oczekiwane = new[]
            {
                ("1", "2018-03-15|2018-03-15|0|0", "Pobierz operacje za dzień 15.03.2018", "wygeneruj wyciąg za dzień 15.03.2018"),
                ("3", "2018-03-15|2019-03-14|3|0", "Pobierz operacje za rok 2018 (15.03.2018-14.03.2019)", "wygeneruj wyciąg za rok 2018"),
                ("4", "2018-03-15|2018-05-20|11|9", "Pobierz operacje za okres 15.03.2018-20.05.2018", "wygeneruj wyciąg za okres 15.03.2018 - 20.05.2018"),
            };
            foreach (var (typ, daty, opisZadania, opisWyciagu) in oczekiwane)
            {
                string opis = Aplikacja.Unikalny("W");
                long id = long.Parse((string)Wygeneruj(klient, typ, opis)["wynik1"]), nadrz = Nadrzedne(opis);
                Assert.Equal(daty, _app.Pole(nadrz, "dtmp1||'|'||dtmp2||'|'||itmp2||'|'||stmp5"));
                Assert.Equal(opisZadania, _app.Pole(nadrz, "opis"));
                Assert.Equal("Dla konta " + Nrb + " " + opisWyciagu, _app.Pole(id, "opiszadania"));
                // The statement task copies the parent's stmp5 into its itmp3, as the monthly test
                // also shows with 0.
                Assert.Equal(daty.Split('|')[3], _app.Pole(id, "itmp3"));
            }
        }

        [Fact]
        public void WygenerowaneWyciagiListyIOdczytanie()
        {
            var klient = _app.Zaloguj();
            // The client, task, statement and e-mail rows let the list join in the client name and
            // the sending details.
            long idKlienta = Aplikacja.NoweId(), zadanie, wyciag = Aplikacja.NoweId(), email = Aplikacja.NoweId();
            string nazwa = Aplikacja.Unikalny("Klient ");
            _app.Sql("insert into wyciagi_klienci (id, modulo, pelnanazwa) values (@p0, @p1, @p2)", idKlienta, idKlienta.ToString(), nazwa);
            zadanie = Convert.ToInt64(_app.Sql("insert into wyciagi_zadania (typzadania, opis, ktowpisal) values (2, 'x', 'ADMIN') returning id"));
            _app.Sql("insert into wyciagi_wyciagi (id, idzadania, idzadanianadrzednego) values (@p0, @p1, @p1)", wyciag, zadanie);
            _app.Sql("insert into email (id, wyslany, datawyslania, adresodbiorcy, bladwysylki) values (@p0, 1, '2018-03-16 08:05:00', 'a@bank.pl', 0)", email);
            // A and B ordinary (B without account: a collective statement), C sent by e-mail, D empty.
            long[] id = { Aplikacja.NoweId(), Aplikacja.NoweId(), Aplikacja.NoweId(), Aplikacja.NoweId() };
            // All four files belong to one statement. Index 1 gets an empty NRB, index 2 the
            // e-mail flag, and index 3 the pusty flag.
            for (int i = 0; i < 4; i++)
                _app.Sql("insert into wyciagi_wygenerowane (id, idzadaniawyciagow, idklienta, nrb, nazwa, plik, datageneracji, email, idemail, pusty) " +
                    "values (@p0, @p1, @p2, @p3, 'Wyciąg', @p4, '2018-03-15 10:20:30', @p5, @p6, @p7)",
                    id[i], wyciag, idKlienta, i == 1 ? "" : "12102030405060708090001234", "w" + i + ".pdf", i == 2 ? 1 : 0, email, i == 3 ? 1 : 0);
            // Only this test's four ids are kept, since the database holds rows from other tests.
            // Sorting by file name gives a stable order. Per the asserts, action "0" lists unread
            // ordinary files, "1" read ones and "2" e-mailed ones; the empty file appears in none
            // of these.
            Func<string, JToken[]> lista = akcja => klient.Pobierz("api/Api/ListaWygenerowanychWyciagow/" + akcja + "/1")
                .Where(w => id.Contains(long.Parse((string)w["id"]))).OrderBy(w => (string)w["plik"]).ToArray();
            Func<string, string> pobierzTekst = url => klient.GetStringAsync(url).Result;

            var nieodczytane = lista("0");
            Assert.Equal(new[] { "w0.pdf", "w1.pdf" }, nieodczytane.Select(w => (string)w["plik"]));
            // An empty NRB is shown as "Wyciąg zbiorczy".
            Assert.Equal(new[] { "12102030405060708090001234", "Wyciąg zbiorczy" }, nieodczytane.Select(w => (string)w["nrb"]));
            Assert.Equal(nazwa, (string)nieodczytane[0]["nazwaKlienta"]);
            Assert.Equal("15.03.2018 10:20:30", (string)nieodczytane[0]["dataGeneracji"]);

            // Both endpoints set odczytane to 1 and answer the plain text "Ok".
            Assert.Equal("Ok", pobierzTekst("api/Api/UstawOdczytanyWyciag/" + id[0] + "/1"));
            Assert.Equal("Ok", pobierzTekst("api/Api/PotwierdzOdczytanieWyciagu/" + id[1] + "/1"));
            Assert.Equal(2, Convert.ToInt32(_app.Sql("select sum(odczytane) from wyciagi_wygenerowane where id in (@p0, @p1)", id[0], id[1])));
            Assert.Empty(lista("0"));
            Assert.Equal(new[] { "1", "1" }, lista("1").Select(w => (string)w["odczytane"]));

            var emailem = Assert.Single(lista("2"));
            // The e-mailed file carries the e-mail row's address, flags and send time. Its modulo
            // is the client's, which the test set to the client id.
            Assert.Equal("w2.pdf|a@bank.pl|1|0|16.03.2018 08:05:00|" + idKlienta, string.Join("|",
                new[] { "plik", "adresEmail", "wyslany", "bladWysylki", "dataWyslania", "modulo" }.Select(p => (string)emailem[p])));

            // A non-numeric id answers text starting with "Błąd" instead of an HTTP error status.
            Assert.StartsWith("Błąd", pobierzTekst("api/Api/UstawOdczytanyWyciag/zle/1"));
        }

        [Fact]
        public void PracownikWidziWyciagiSwoichJednostekISwoichZadan()
        {
            string login = Aplikacja.Unikalny("U");
            // The unit number is kept in 20000..29999 and differs per run because it comes from a
            // fresh id.
            int jedn = 20000 + (int)(Aplikacja.NoweId() % 10000);
            // This user has one bank unit and no administrator flag, so the list is filtered for
            // them.
            _app.Sql("insert into uzytkownicy (login, imie, nazwisko, haslo, jednostkibanku, ks) values (@p0, 'Ewa', 'Lis', 'SGFzbG8x', @p1, 1)", login, jedn.ToString());
            var klient = _app.Zaloguj(login, "Haslo1");
            long[] id = { Aplikacja.NoweId(), Aplikacja.NoweId(), Aplikacja.NoweId() };
            // File 0 is in the user's unit and was queued by ADMIN. File 1 is in another unit,
            // also by ADMIN. File 2 is in that other unit but queued by the user's own task.
            var (kto, jednostka) = (new[] { "ADMIN", "ADMIN", login }, new[] { jedn, jedn + 1, jedn + 1 });
            for (int i = 0; i < 3; i++)
            {
                long zadanie = Convert.ToInt64(_app.Sql("insert into wyciagi_zadania (typzadania, opis, ktowpisal) values (2, 'x', @p0) returning id", kto[i])), w = Aplikacja.NoweId();
                _app.Sql("insert into wyciagi_wyciagi (id, idzadania) values (@p0, @p1)", w, zadanie);
                _app.Sql("insert into wyciagi_wygenerowane (id, idzadaniawyciagow, jednostkabanku, nrb) values (@p0, @p1, @p2, '1')", id[i], w, jednostka[i]);
            }
            var widoczne = klient.Pobierz("api/Api/ListaWygenerowanychWyciagow/0/1").Select(w => long.Parse((string)w["id"])).Where(id.Contains);
            // The user sees the file from their unit and the one from their own task, but never
            // file 1. The order id[2] before id[0] is part of the check.
            Assert.Equal(new[] { id[2], id[0] }, widoczne);
            _app.Sql("delete from uzytkownicy where login=@p0", login);
        }

        [Fact]
        public void PonownaWysylkaEmailiWyciagow()
        {
            var klient = _app.Zaloguj();
            long[] email = { Aplikacja.NoweId(), Aplikacja.NoweId(), Aplikacja.NoweId(), Aplikacja.NoweId() };
            long w0 = Aplikacja.NoweId(), w1 = Aplikacja.NoweId();
            foreach (long e in email)
                _app.Sql("insert into email (id, wyslany, datawyslania, adresodbiorcy, opisbledu, bladwysylki) values (@p0, 1, current_timestamp, 'stary@bank.pl', 'Brak skrzynki', 1)", e);
            _app.Sql("insert into wyciagi_wygenerowane (id, idemail, email) values (@p0, @p1, 1)", w0, email[0]);
            _app.Sql("insert into wyciagi_wygenerowane (id, idemail, email) values (@p0, @p1, 1)", w1, email[1]);
            // The state is packed as sent flag, whether a send date exists, address, error text
            // and error flag.
            Func<long, string> stan = e => (string)_app.Sql("select wyslany||'|'||iif(datawyslania is null, '-', '+')||'|'||adresodbiorcy||'|'||opisbledu||'|'||bladwysylki from email where id=@p0", e);

            // The two plain actions take a generated file id (w0, w1), while the "WgKonta" ones
            // take the e-mail id itself. Only the "Zmien" actions send an address.
            foreach (var (akcja, idWyslane, adres) in new[] { ("WyslijPonownieEmail", w0, ""), ("WyslijPonownieEmailWgKonta", email[2], ""),
                ("ZmienEmailIWyslijPonownie", w1, "nowy1@bank.pl"), ("ZmienEmailIWyslijPonownieWgKonta", email[3], "nowy3@bank.pl") })
                Assert.Equal("OK", (string)klient.Wyslij("api/Api/" + akcja, new { Id = idWyslane.ToString(), AdresEmail = adres })["odpowiedz"]);

            // Every resend clears the sent flag and the date. The address changes only for the
            // "Zmien" actions. Only the per-account change clears the error text and flag; the
            // others keep them.
            Assert.Equal("0|-|stary@bank.pl|Brak skrzynki|1", stan(email[0]));
            Assert.Equal("0|-|nowy1@bank.pl|Brak skrzynki|1", stan(email[1]));
            Assert.Equal("0|-|stary@bank.pl|Brak skrzynki|1", stan(email[2]));
            Assert.Equal("0|-|nowy3@bank.pl||0", stan(email[3]));
            // A non-numeric id answers "!".
            Assert.Equal("!", (string)klient.Wyslij("api/Api/WyslijPonownieEmail", new { Id = "zle" })["odpowiedz"]);
        }
    }
}
