/*
 * Integration tests for the CRM endpoints, run against a shared Aplikacja fixture that gives raw
 * SQL access to the main and STIR databases and returns logged-in HTTP clients. Each test seeds
 * its own rows with ids derived from the clock, calls the API and compares the JSON it gets back.
 * Results are filtered to the seeded ids because rows from other tests may exist. Consents and
 * accounts reach some endpoints through a per-process cache, so fresh rows appear there only after
 * the reload calls.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DaldeZo.Tests
{
    /// <summary>
    /// xUnit gives all classes in this collection one shared fixture and does not run them in
    /// parallel with each other.
    /// </summary>
    [Collection("Aplikacja")]
    public class CrmTests
    {
        private readonly Aplikacja _app;
        /// <summary>
        /// Number of the typformatki row; 0 means it has not been made yet. xUnit builds a new
        /// instance for every test, so each test makes its own row.
        /// </summary>
        private short _formatka;
        public CrmTests(Aplikacja app) { _app = app; }

        // Ids of this test's own rows: b+1 ... b+9, far above ids made from plain ticks.
        private static long Baza() => DateTime.Now.Ticks * 10;

        // A CRM client as the core system writes it; TYPFORMATKI must match a row, or the lists fail.
        private void Klient(long idkwd, int aktywny, string dataDwo = "1899-12-30")
        {
            // The form row is inserted on first use only. 1000 + Ticks % 30000 lies between 1000
            // and 30999, which fits the cast to short.
            if (_formatka == 0)
            {
                _formatka = (short)(1000 + DateTime.Now.Ticks % 30000);
                _app.Sql("insert into typformatki (nr, opis) values (@p0, @p1)", _formatka, "Formatka " + _formatka);
            }
            // The client id fills idklientawdefbank and osoba_prowadzaca_klienta as well, because
            // @p0 is used three times. Modulo is idkwd % 1000000; for example, 50000123457 gives
            // 123457. The default datadwo 1899-12-30 later shows up as an empty dataDWO, as with
            // client b+2.
            _app.Sql(@"insert into crm_klienci (id, idklientawdefbank, modulo, pelnanazwa, pesel_regon, nip, typformatki, adr_ulica, adr_kodpocztowy,
                adr_miejscowosc, adk_miejscowosc, numerdo, wystawcado, maaktywnyrachunek, datadwo, jednostkabanku, osoba_prowadzaca_klienta)
                values (@p0, @p0, @p1, @p2, '80010112345', '5250001090', @p3, 'Polna 1', '00-001', 'Warszawa', 'Radom', 'ABC123', 'Prezydent', @p4, @p5, 32000, @p0)",
                idkwd, idkwd % 1000000, "Klient " + idkwd, _formatka, aktywny, DateTime.Parse(dataDwo));
        }

        /// <summary>
        /// Every account gets the same PLN balance, opening date and template SZ1. mku is "MKU"
        /// plus the id, and the API returns it in nrb when nrb is empty, as for account b+4.
        /// </summary>
        private void Konto(long id, long idKlienta, string nrb, int zamkniete, int typ) =>
            _app.Sql(@"insert into crm_konta (idkontawdefbank, idklientawdefbank, nrb, mku, waluta, saldo, opiskonta, zamkniete, dataotwarcia, typkonta, szablon_konta)
                values (@p0, @p1, @p2, @p3, 'PLN', 12345678.91, @p4, @p5, '2020-03-05', @p6, 'SZ1')", id, idKlienta, nrb, "MKU" + id, "Rachunek " + id, zamkniete, typ);

        /// <summary>
        /// Values are filled by position, so the argument order must match the table's column
        /// order. Type 1 comes back as Właściciel modula or Właściciel, 12 as Współwłaściciel konta
        /// and 3 as Pełnomocnik.
        /// </summary>
        private void Powiazanie(long konto, long glowny, long powiazany, int typ) =>
            _app.Sql("insert into crm_wlascicieleipozostali values (@p0, @p1, @p2, @p3)", konto, glowny, powiazany, typ);

        private string Zgoda(long idkwd, int nr, string zgoda, string odwolana)
        {
            // The code is "K", then idkwd/10 % 10000, then nr. For example, idkwd 123456789 gives
            // 12345678 % 10000 = 5678, so nr 1 makes "K56781". b is a multiple of 10, so b+1 and
            // b+2 share the middle part, and nr keeps one client's codes apart.
            string kod = "K" + idkwd / 10 % 10000 + nr;
            _app.Sql("insert into crm_slownikzgod values (@p0, @p1)", kod, "Zgoda " + kod);
            // The columns are client, code, answer, a fixed grant date 2019-01-02 and the
            // revocation date. Unlike dataDWO, a revocation date of 1899-12-30 comes back as
            // 30.12.1899, not blank.
            _app.Sql("insert into crm_zgody values (@p0, @p1, @p2, '2019-01-02', @p3)", idkwd, kod, zgoda, DateTime.Parse(odwolana));
            return kod;
        }

        // Two tasks of client b+3 in the STIR database: b+1 open, b+2 closed.
        private long ZadaniaKlienta()
        {
            // The tasks go to the STIR database, which is reached through SqlSTIR rather than Sql.
            long b = Baza();
            _app.SqlSTIR("insert into crm_zadania (id, idklientawdefbank, datawystawienia, opisproblemu) values (@p0, @p1, '2024-05-06 10:00', 'Otwarte')", b + 1, b + 3);
            // This insert lists no columns, so its six values follow the table's column order. The
            // 1 and the last timestamp come back as zamkniete True and dataZamkniecia 08.05.2024.
            _app.SqlSTIR("insert into crm_zadania values (@p0, @p1, '2024-05-07 11:00', 'Zamkniete', 1, '2024-05-08 12:00')", b + 2, b + 3);
            return b;
        }

        /// <summary>
        /// Single throws unless exactly one element matches, so a missing or duplicated seeded row
        /// fails the test here.
        /// </summary>
        private static JToken Jeden(JToken lista, string pole, long id) => lista.Single(k => (long)k[pole] == id);

        [Fact]
        public void KlienciCRMZeZgodamiIKontami()
        {
            long b = Baza();
            // Client b+1 is active and has a DWO date. b+2 is inactive with the default date, so
            // its dataDWO comes back empty.
            Klient(b + 1, 1, "2020-03-05");
            Klient(b + 2, 0);
            string kod1 = Zgoda(b + 1, 1, "TAK", "1899-12-30"), kod2 = Zgoda(b + 1, 2, "NIE", "2020-06-30");
            // Both accounts belong to b+2; b+4 is closed and has no nrb.
            Konto(b + 3, b + 2, "PL61109010140000071219812874", 0, 2);
            Konto(b + 4, b + 2, "", 1, 1);
            // Account b+3 is linked with b+2 on both sides as type 1. Account b+4 is linked with
            // main b+1 and related b+2 as type 12.
            Powiazanie(b + 3, b + 2, b + 2, 1);
            Powiazanie(b + 4, b + 1, b + 2, 12);
            var klient = _app.Zaloguj();

            var lista = klient.Pobierz("api/Api/ListaKlientowCRM/0/0/1");
            var k1 = Jeden(lista, "idklientaWDefbank", b + 1);
            var k2 = Jeden(lista, "idklientaWDefbank", b + 2);
            Assert.Equal("Klient " + (b + 1), (string)k1["nazwa"]);
            // b is a multiple of 10, so b % 1000000 is at most 999990 and adding 1 cannot cross a
            // million.
            Assert.Equal(b % 1000000 + 1, (long)k1["modulo"]);
            // Only the home address fields are joined, with a newline; adk_miejscowosc Radom does
            // not appear.
            Assert.Equal("Polna 1" + Environment.NewLine + "00-001 Warszawa", (string)k1["adresZamieszkania"]);
            Assert.Equal("Formatka " + _formatka, (string)k1["opisFormatkiKlienta"]);
            Assert.True((bool)k1["maAktywnyRachunek"]);
            Assert.False((bool)k2["maAktywnyRachunek"]);
            Assert.Equal("05.03.2020", (string)k1["dataDWO"]);
            Assert.Equal("", (string)k2["dataDWO"]);
            // The formatted strings are sorted before comparing, so the API order does not matter.
            // Dates use dd.MM.yyyy.
            Assert.Equal(new[] { kod1 + " TAK 02.01.2019 30.12.1899 Zgoda " + kod1, kod2 + " NIE 02.01.2019 30.06.2020 Zgoda " + kod2 },
                k1["zgodyKlienta"].Select(z => $"{z["kodZgody"]} {z["zgoda"]} {z["dataUdzielenie"]} {z["dataOdwolania"]} {z["nazwaZgody"]}").OrderBy(s => s));
            Assert.Empty(k2["zgodyKlienta"]);

            // With PobierzKonta off the flag comes from MAAKTYWNYRACHUNEK, as in ListaKlientowCRM.
            var pelna = klient.Wyslij("api/Api/PobierzListePelnychKlientowCRM", new { PobierzWszystkich = true });
            // Without filters the description names all clients and answers Nie to both consents
            // and accounts. Both counts then equal the length of the returned list.
            Assert.Equal("Wszyscy Klienci, Zgody Marketingowe: Nie, Rachunki: Nie", (string)pelna["opisFiltru"]);
            Assert.Equal(pelna["klienci"].Count(), (long)pelna["lacznaIloscKlientow"]);
            Assert.Equal(pelna["klienci"].Count(), (long)pelna["iloscKlientowWTejPaczce"]);
            var p1 = Jeden(pelna["klienci"], "idklientaWDefbank", b + 1);
            Assert.True((bool)p1["maAktywnyRachunek"]);
            Assert.False((bool)Jeden(pelna["klienci"], "idklientaWDefbank", b + 2)["maAktywnyRachunek"]);
            Assert.Equal("05.03.2020", (string)p1["dataDWO"]);
            Assert.Equal("ABC123", (string)p1["numerDO"]);
            // PobierzZgody and PobierzKonta are off, so the nested lists are empty even though b+1
            // has two consents.
            Assert.Empty(p1["zgodyKlienta"]);
            Assert.Empty(p1["kontaKlienta"]["wszystkieKonta"]);

            // This call reloads the cached consent list. Only b+1's rows are checked because other
            // tests add their own.
            var zgody = klient.Wyslij("api/Api/CRM_PobierzWszystkieZgody", new { }).Where(z => (long)z["idKlientaWDefbank"] == b + 1);
            Assert.Equal(new[] { kod1, kod2 }, zgody.Select(z => (string)z["kodZgody"]).OrderBy(s => s));

            // The expected sequence is b+3 then b+4, and the indexed asserts below rely on that
            // order.
            var konta = klient.Wyslij("api/Api/CRM_PobierzWszystkieKonta", new { }).Where(k => (long)k["idkwd"] == b + 2).ToList();
            Assert.Equal(new[] { b + 3, b + 4 }, konta.Select(k => (long)k["idKontaDefbank"]));
            Assert.Equal("Właściciel modula", (string)konta[0]["powiazanie"]);
            Assert.Equal("PL61109010140000071219812874", (string)konta[0]["nrb"]);
            // czynne is the inverse of zamkniete: 0 gives true for b+3, and 1 gives false for b+4.
            Assert.True((bool)konta[0]["czynne"]);
            Assert.Equal(12345678.91, (double)konta[0]["saldo"]);
            Assert.Equal("05.03.2020", (string)konta[0]["dataOtwarcia"]);
            Assert.Equal("SZ1", (string)konta[0]["szablonKonta"]);
            Assert.Equal(2, (long)konta[0]["typKonta"]);
            Assert.Equal("Współwłaściciel konta", (string)konta[1]["powiazanie"]);
            // b+4 has an empty nrb, so its MKU value is returned in nrb.
            Assert.Equal("MKU" + (b + 4), (string)konta[1]["nrb"]);
            Assert.False((bool)konta[1]["czynne"]);
        }

        [Fact]
        public void KontaKlientaCRMWedlugTypuIPowiazania()
        {
            long b = Baza();
            // b+1 owns b+3 (type 3) and b+4 (type 2, closed, no nrb). b+5 belongs to b+2, and b+6
            // to b+7, which has no link to b+1.
            Konto(b + 3, b + 1, "PL27114020040000300201355387", 0, 3);
            Konto(b + 4, b + 1, "", 1, 2);
            Konto(b + 5, b + 2, "PL10105000997603123456789123", 0, 1);
            Konto(b + 6, b + 7, "PL83101010230000261395100000", 0, 1);
            // Account -1 links clients without naming an account. b+1 is linked to itself as type
            // 1, and b+2 is linked to b+1 as type 3, which brings in b+2's account as Pełnomocnik.
            Powiazanie(-1, b + 1, b + 1, 1);
            Powiazanie(-1, b + 2, b + 1, 3);
            var klient = _app.Zaloguj();

            // Accounts are split by typkonta: 3 goes to kontaRB, 2 to kontaDep and 1 to kontaKr.
            // Assert.Single also proves that b+6 is left out.
            var konta = klient.Pobierz($"api/Api/PobierzKontaKlientaCRM/{b + 1}/1");
            var rb = Assert.Single(konta["kontaRB"]);
            Assert.Equal("PL27114020040000300201355387", (string)rb["nrb"]);
            Assert.Equal("PLN", (string)rb["waluta"]);
            Assert.Equal(12345678.91, (double)rb["saldo"]);
            Assert.Equal("Rachunek " + (b + 3), (string)rb["opis"]);
            Assert.True((bool)rb["czynne"]);
            Assert.Equal("05.03.2020", (string)rb["dataOtwarcia"]);
            // Konto sets no closing date, yet this field reads 30.12.1899.
            Assert.Equal("30.12.1899", (string)rb["dataZamkniecia"]);
            Assert.Equal("Właściciel", (string)rb["powiazanie"]);
            var dep = Assert.Single(konta["kontaDep"]);
            Assert.Equal("MKU" + (b + 4), (string)dep["nrb"]);
            Assert.False((bool)dep["czynne"]);
            var kr = Assert.Single(konta["kontaKr"]);
            Assert.Equal("PL10105000997603123456789123", (string)kr["nrb"]);
            Assert.Equal("Pełnomocnik", (string)kr["powiazanie"]);

            // A client id that is not a number gives 204 No Content instead of an error status.
            Assert.Equal(HttpStatusCode.NoContent, klient.GetAsync("api/Api/PobierzKontaKlientaCRM/abc/1").Result.StatusCode);
        }

        [Fact]
        public void PelnaListaKlientowCRMWPaczkach()
        {
            long b = Baza();
            // Three inactive clients; b+2 and b+3 each own one type 3 account, and b+3's account
            // is closed.
            Klient(b + 1, 0);
            Klient(b + 2, 0);
            Klient(b + 3, 0);
            string kod = Zgoda(b + 1, 1, "TAK", "1899-12-30");
            Konto(b + 4, b + 2, "PL61109010140000071219812874", 0, 3);
            Konto(b + 5, b + 3, "PL27114020040000300201355387", 1, 3);
            Powiazanie(b + 4, b + 2, b + 2, 1);
            Powiazanie(b + 5, b + 3, b + 3, 1);
            var klient = _app.Zaloguj();
            // The lists of all consents and accounts stay cached in the process; these two reload them.
            klient.Wyslij("api/Api/CRM_PobierzWszystkieZgody", new { });
            klient.Wyslij("api/Api/CRM_PobierzWszystkieKonta", new { });

            // The batch starts after b and takes two clients in id order. With both flags on, b+1
            // carries its consent and b+2 its account.
            var p = klient.Wyslij("api/Api/PobierzListePelnychKlientowCRM", new { WiekszyOdIDKWD = b, IlePobracWPaczce = 2, PobierzZgody = true, PobierzKonta = true });
            Assert.Equal(new[] { b + 1, b + 2 }, p["klienci"].Select(k => (long)k["idklientaWDefbank"]));
            Assert.Equal(b + 2, (long)p["ostatniIDKlientaWDefbank"]);
            Assert.Equal(2, (long)p["iloscKlientowWTejPaczce"]);
            // The total stays 0 for a batch that starts after a given id.
            Assert.Equal(0, (long)p["lacznaIloscKlientow"]);
            Assert.Equal("Zgody Marketingowe: Tak, Rachunki: Tak", (string)p["opisFiltru"]);
            Assert.Equal(kod, (string)Assert.Single(p["klienci"][0]["zgodyKlienta"])["kodZgody"]);
            Assert.Equal(b + 4, (long)Assert.Single(p["klienci"][1]["kontaKlienta"]["wszystkieKonta"])["idKontaDefbank"]);
            // With PobierzKonta on, the flag follows the loaded accounts: b+2 has an open account,
            // so it is true even though Klient stored 0.
            Assert.False((bool)p["klienci"][0]["maAktywnyRachunek"]);
            Assert.True((bool)p["klienci"][1]["maAktywnyRachunek"]);

            // The next batch starts at the previous ostatniIDKlientaWDefbank, b+2, and returns
            // only b+3, whose only account is closed.
            p = klient.Wyslij("api/Api/PobierzListePelnychKlientowCRM", new { WiekszyOdIDKWD = b + 2, IlePobracWPaczce = 1, PobierzKonta = true });
            var k3 = Assert.Single(p["klienci"]);
            Assert.Equal(b + 3, (long)k3["idklientaWDefbank"]);
            Assert.Single(k3["kontaKlienta"]["wszystkieKonta"]);
            Assert.False((bool)k3["maAktywnyRachunek"]);
            // Without PobierzWszystkich the description lists only the two flags, with no "Wszyscy
            // Klienci" part.
            Assert.Equal("Zgody Marketingowe: Nie, Rachunki: Tak", (string)p["opisFiltru"]);

            // Only the first batch counts the whole table.
            p = klient.Wyslij("api/Api/PobierzListePelnychKlientowCRM", new { IlePobracWPaczce = 1 });
            Assert.Equal(1, (long)p["iloscKlientowWTejPaczce"]);
            // At least the three clients seeded here exist and others may too, so only a lower
            // bound is checked.
            Assert.InRange((long)p["lacznaIloscKlientow"], 3, long.MaxValue);
        }

        [Fact]
        public void UstawieniaIZadaniaCRM()
        {
            var klient = _app.Zaloguj();
            // The current CRM_Konta value and whether the row exists are read first. The finally
            // block can then restore that value or delete the row.
            bool byl = Convert.ToInt32(_app.Sql("select count(*) from parametry where nazwa = 'CRM_Konta'")) > 0;
            var stare = _app.Sql("select wartosc from parametry where nazwa = 'CRM_Konta'");
            string konta = Aplikacja.Unikalny("KONTA");
            try
            {
                Assert.Equal("OK", (string)klient.Wyslij("api/Api/ZapiszParametryCRM", new { Konta = konta })["odpowiedz"]);
                Assert.Equal(konta, (string)klient.Pobierz("api/Api/DajDaneAdministracyjneCRM/1")["konta"]);
                Assert.Equal(konta, _app.Sql("select wartosc from parametry where nazwa = 'CRM_Konta'"));
            }
            finally
            {
                if (byl) klient.Wyslij("api/Api/ZapiszParametryCRM", new { Konta = stare });
                else _app.Sql("delete from parametry where nazwa = 'CRM_Konta'");
            }

            // Typ 1 with Modul 3 queues a wyciagi_zadania row of type 21 that waits to run, with
            // itmp1 0. wynik1 holds its id as text.
            var wynik = klient.Wyslij("api/Api/ZapiszZadanieCRM", new { Typ = "1", Modul = "3" });
            Assert.Equal("OK", (string)wynik["odpowiedz"]);
            Assert.Equal("21|Pobierz Klientów CRM|3|Czekam na uruchomienie zadania|0",
                _app.Sql("select typzadania || '|' || opiszadania || '|' || modul || '|' || opis || '|' || itmp1 from wyciagi_zadania where id = @p0", long.Parse((string)wynik["wynik1"])));
            // Typ 2 is answered with "!" instead of "OK".
            Assert.Equal("!", (string)klient.Wyslij("api/Api/ZapiszZadanieCRM", new { Typ = "2", Modul = "3" })["odpowiedz"]);

            string ident = Aplikacja.Unikalny("");
            // TypIdentyfikatora 1 queues type 3003 with the identifier in stmp and in the
            // description. The row is recorded as written by ADMIN, the login that Zaloguj()
            // without arguments uses.
            wynik = klient.Wyslij("api/Api/AktualizujKlientaCRM", new { TypIdentyfikatora = 1, Identyfikator = ident });
            Assert.Equal("OK", (string)wynik["odpowiedz"]);
            Assert.Equal($"3003|Pobierz dane Klienta o IDKlientaWdefBank: {ident}|{ident}|ADMIN|0|Czekam na uruchomienie zadania",
                _app.Sql("select typzadania || '|' || opiszadania || '|' || stmp || '|' || ktowpisal || '|' || itmp1 || '|' || opis from wyciagi_zadania where id = @p0", long.Parse((string)wynik["wynik1"])));

            long b = ZadaniaKlienta();
            // The tasks of b+3 come back with b+2 first. The open task shows zamkniete False and
            // dataZamkniecia 30.12.1899.
            var zadania = klient.Pobierz("api/Api/ZadaniaCRMPracownika/0/0/2024-01-01/nil/1").Where(z => (long)z["idKlientaWdefbank"] == b + 3);
            Assert.Equal(new[] { $"{b + 2} 07.05.2024 Zamkniete True 08.05.2024", $"{b + 1} 06.05.2024 Otwarte False 30.12.1899" },
                zadania.Select(z => $"{z["id"]} {z["dataDodania"]} {z["opisZadania"]} {z["zamkniete"]} {z["dataZamkniecia"]}"));
            // the period: from its first day, up to and with its last day
            Func<string, long[]> okres = o => klient.Pobierz($"api/Api/ZadaniaCRMPracownika/0/0/{o}/1").Where(z => (long)z["idKlientaWdefbank"] == b + 3).Select(z => (long)z["id"]).ToArray();
            // Starting on 2024-05-07 with no end keeps only b+2. Ending on 2024-05-06 still keeps
            // b+1, stamped 10:00 that day, so the end day counts whole.
            Assert.Equal(new[] { b + 2 }, okres("2024-05-07/nil"));
            Assert.Equal(new[] { b + 1 }, okres("2024-01-01/2024-05-06"));
        }

        [Fact]
        public void ZadaniaCRMTyp1AdministratorWidziTylkoOtwarte()
        {
            long b = ZadaniaKlienta();
            // Logs in as the given user and asks with 1 as the first path segment, keeping only
            // b+3's tasks.
            long[] Moje(string login, string haslo) => _app.Zaloguj(login, haslo).Pobierz("api/Api/ZadaniaCRMPracownika/1/0/2024-01-01/nil/1")
                .Where(z => (long)z["idKlientaWdefbank"] == b + 3).Select(z => (long)z["id"]).ToArray();
            // ADMIN gets only the open task b+1, while JKOWALSKI gets both tasks, b+2 first.
            Assert.Equal(new[] { b + 1 }, Moje("ADMIN", "Admin1"));
            Assert.Equal(new[] { b + 2, b + 1 }, Moje("JKOWALSKI", "Katalog1"));
        }
    }
}
