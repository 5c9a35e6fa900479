/*
 * Follows one contract from its template to closing. Template and question rows are inserted
 * directly, the API lists the template with its parsed answer choices, a generate request queues a
 * task and stores the answers, and the stored form is read back. Client, account and sub-task rows
 * are then attached to that task, a representative is confirmed, and closing the contract closes
 * the task together with its sub-task. Clock ticks serve as ids, so each run writes its own rows.
 */
using System;
using System.Linq;
using Xunit;

namespace DaldeZo.Tests
{
    [Collection("Aplikacja")]
    public class UmowyTests
    {
        private readonly Aplikacja _app;
        public UmowyTests(Aplikacja app) { _app = app; }

        /// <summary>The 40 answer slots of a contract form; unused slots have IdPozycji "-1".</summary>
        private static object[] Odpowiedzi(params (string id, string s, bool b)[] dane) =>
            Enumerable.Range(0, 40).Select(i => i < dane.Length
                ? new { IdPozycji = dane[i].id, WartoscS = dane[i].s, WartoscB = dane[i].b }
                : new { IdPozycji = "-1", WartoscS = "", WartoscB = false }).ToArray();

        [Fact]
        public void UmowaOdWzornikaPrzezReprezentantowDoZamkniecia()
        {
            var klient = _app.Zaloguj();
            long n = DateTime.Now.Ticks;
            var nazwa = Aplikacja.Unikalny("Umowa");
            // Both templates use document group 4, the same 4 passed to PobierzUmowy.
            const string wzornik = "insert into wyciagi_wzornikin (id,nazwawzornika,grupadokumentu,typ,zaakceptowany) values (@p0,@p1,4,2,1)";
            const string pytanie = "insert into wyciagi_umowy_pytania (id,idwzornika,idpozycji,idwyswietlania,typpytania,pytanietaknie_tresc,domyslna_odpowiedz_tresc) values (@p0,@p1,@p2,@p3,@p4,@p5,@p6)";
            _app.Sql(wzornik, n, nazwa);
            _app.Sql(wzornik, n + 1, nazwa + "B");
            // The default answer holds choices separated by CRLF. Within a choice, text before |
            // is shown and text after it goes into the contract, and a choice without | uses the
            // same text for both.
            _app.Sql(pytanie, n, n, 2, 1, 1, "Okres?", "12 m-cy|dwanaście miesięcy\r\n24 m-ce");
            _app.Sql(pytanie, n + 1, n, 1, 2, 4, "Zgoda?", "");
            _app.Sql(pytanie, n + 2, n + 1, 1, 1, 2, "Inne?", "x");

            var umowa = klient.Pobierz("api/Api/PobierzUmowy/4/1").Single(u => (string)u["id"] == n.ToString());
            Assert.Equal(nazwa, (string)umowa["nazwa"]);
            Assert.Equal(4, (int)umowa["typUmowy"]);
            Assert.Equal(new[] { "2", "1" }, umowa["listaPytan"].Select(p => (string)p["idPozycji"]));
            var wybory = umowa["listaPytan"][0]["wyboryOdpowiedzi"];
            Assert.Equal(new[] { "12 m-cy", "24 m-ce" }, wybory.Select(w => (string)w["text"]));
            Assert.Equal(new[] { "dwanaście miesięcy", "24 m-ce" }, wybory.Select(w => (string)w["trescDoUmowy"]));

            var mnk = Aplikacja.Unikalny("M");
            // The main template and one extra template each carry a full 40-slot answer list.
            var wynik = klient.Wyslij("api/Api/WygenerujUmowe", new
            {
                Mnk = mnk, IdWzornika = n.ToString(), Nazwa = nazwa,
                ListaOdpowiedzi = Odpowiedzi(("2", "dwanaście miesięcy", false), ("1", "", true)),
                DodatkoweWzorniki = new[] { new { IdWzornika = (n + 1).ToString(), ListaOdpowiedzi = Odpowiedzi(("1", "x", true)) } }
            });
            Assert.Equal("OK", (string)wynik["odpowiedz"]);
            var id = (string)wynik["wynik1"];
            // The generate call queues a task of type 351 that holds the template id in itmp1 and
            // the Mnk value in stmp.
            Assert.Equal("351", _app.Pole(id, "typzadania"));
            Assert.Equal(n.ToString(), _app.Pole(id, "itmp1"));
            Assert.Equal(mnk, _app.Pole(id, "stmp"));
            Assert.Equal($"Wygeneruj Umowę: {nazwa} dla MNR: {mnk}", _app.Pole(id, "opiszadania"));
            // The chosen answer is stored against both the task and the template.
            Assert.Equal("dwanaście miesięcy", _app.Sql("select odpowiedz2_tresc from wyciagi_umowy_odpowiedzi where idzadania=@p0 and idwzornika=@p1", id, n));

            var zapis = klient.Pobierz($"api/Api/PobierzWygenerowanaUmowe/{id}/1");
            Assert.Equal(mnk, (string)zapis["mnk"]);
            Assert.Equal(n.ToString(), (string)zapis["idWzornika"]);
            var odp = zapis["listaOdpowiedzi"];
            // The read-back form keeps the slot order, with unused slots still marked -1.
            Assert.Equal(new[] { "2", "1", "-1" }, odp.Take(3).Select(o => (string)o["idPozycji"]));
            Assert.Equal("dwanaście miesięcy", (string)odp[0]["wartoscS"]);
            Assert.True((bool)odp[1]["wartoscB"]);
            var dodatkowy = zapis["dodatkoweWzorniki"].Single();
            Assert.Equal((n + 1).ToString(), (string)dodatkowy["idWzornika"]);
            Assert.Equal("x", (string)dodatkowy["listaOdpowiedzi"][0]["wartoscS"]);

            // The task service lists the contract's clients and accounts and a sub-task waiting for the choice.
            short typ = (short)(n % 30000 + 1000);
            _app.Sql("insert into typformatki (nr,opis) values (@p0,@p1)", typ, "Osoba " + typ);
            const string osoba = "insert into klienci_inni (id,pelnanazwa,typformatki,idzadanianadrzednego,poreczyciel) values (@p0,@p1,@p2,@p3,@p4)";
            _app.Sql(osoba, n, "Jan Kowalski", typ, id, 0);
            _app.Sql(osoba, n + 1, "Anna Nowak", typ, id, 0);
            _app.Sql(osoba, n + 2, "Poręczyciel", typ, id, 1);
            const string konto = "insert into konta_inni (id,nrb,opiskonta,idzadanianadrzednego) values (@p0,@p1,@p2,@p3)";
            _app.Sql(konto, n, "12102030405060708090001111", "ROR", id);
            _app.Sql(konto, n + 1, "12-1020", "Lokata", id);
            // A sub-task is registered against the contract task id, and confirming the
            // representative later finishes it.
            var podzadanie = _app.Zadanie(0, "Wybierz reprezentanta", 0, id);

            var osoby = klient.Pobierz($"api/Api/DajKlientowUmowy/{id}/1").OrderBy(k => (string)k["id"]).ToList();
            // The guarantor row, with poreczyciel 1, is not listed among the clients.
            Assert.Equal(new[] { "Jan Kowalski", "Anna Nowak" }, osoby.Select(k => (string)k["pelnaNazwa"]));
            Assert.Equal("Osoba " + typ, (string)osoby[0]["typKlienta"]);
            var konta = klient.Pobierz($"api/Api/DajKontaUmowy/{id}/1").OrderBy(k => (string)k["id"]).ToList();
            // The 26-digit number comes back grouped in blocks, while the shorter one is returned
            // as stored.
            Assert.Equal(new[] { "12 1020 3040 5060 7080 9000 1111", "12-1020" }, konta.Select(k => (string)k["nrb"]));
            Assert.Equal("ROR", (string)konta[0]["opisKonta"]);

            var zatwierdz = klient.Wyslij("api/Api/ZatwierdzReprezentantaUmowy", new { IdZadania = id, IdKlienta = n.ToString(), IdKonta = (n + 1).ToString() });
            Assert.Equal("OK", (string)zatwierdz["odpowiedz"]);
            Assert.Equal(1, Convert.ToInt32(_app.Sql("select reprezentant_umowy from klienci_inni where id=@p0", n)));
            // Only the chosen client and account are marked, and the other client keeps null.
            Assert.Null(_app.Sql("select reprezentant_umowy from klienci_inni where id=@p0", n + 1));
            Assert.Equal(1, Convert.ToInt32(_app.Sql("select reprezentant_umowy from konta_inni where id=@p0", n + 1)));
            // Confirming sets the contract task to status 10 and finishes the sub-task with status
            // 100 and a message.
            Assert.Equal("10", _app.Pole(id, "status"));
            Assert.Equal("100", _app.Pole(podzadanie, "status"));
            Assert.Equal("Reprezentant Umowy został wybrany", _app.Pole(podzadanie, "opis"));

            Assert.Equal("OK", (string)klient.Wyslij("api/Api/ZamknijZadaniaUmowy", id)["odpowiedz"]);
            foreach (var z in new object[] { id, podzadanie })
            {
                // Closing gives both the task and its sub-task status 150 with the same message.
                Assert.Equal("150", _app.Pole(z, "status"));
                Assert.Equal("Nastąpiło zamknięcie zadania przez Pracownika", _app.Pole(z, "opis"));
            }
            // A non-numeric task id is refused with "!".
            Assert.Equal("!", (string)klient.Wyslij("api/Api/ZamknijZadaniaUmowy", "abc")["odpowiedz"]);
        }
    }
}
