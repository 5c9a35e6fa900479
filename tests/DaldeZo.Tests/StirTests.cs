/*
 * Checks the read-only views of risk-assessment and blockade data. Rows are written directly with
 * Sql or SqlSTIR, then read through the API and compared after its formatting: multi-value columns
 * are split into lines, account numbers are grouped, dates are printed as dd.MM.yyyy and amounts
 * with a comma. A second test pins the date filters of the three log lists. A third checks that
 * unknown ids give empty lists, badly formatted parameters give 204, and a blockade for an unknown
 * header is refused.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;

namespace DaldeZo.Tests
{
    [Collection("Aplikacja")]
    public class StirTests
    {
        private readonly Aplikacja _app;
        public StirTests(Aplikacja app) { _app = app; }

        private const string Api = "api/Api/";

        [Fact]
        public void WidokiBazySTIRPokazujaWierszeUslugi()
        {
            var k = _app.Zaloguj();
            long id = long.Parse(Aplikacja.Unikalny(""));
            string bank = "B" + id;
            // One template inserts both client rows, and only the id, bank id, name and score
            // change between them.
            const string klient = "insert into stir_oceny_klienci (id, idbanku, regon, nip, pesel, nazwa, pkt_ryzyka, kat_ryzyka, czyn_ryzyka, waga_czyn, rachunki, data) values (@p0, @p1, '123456785', '5260250274', '', @p2, @p3, 'WYSOKA', 'C1||C2', '10|20', '61109010140000071219812874|61109010140000071219812875', '2024-03-15 10:20:00')";
            _app.SqlSTIR(klient, id, bank, "Firma Łoś", 75);
            _app.SqlSTIR(klient, id + 1, bank + "b", "Druga", 20);
            // Filtering on this run's unique bank prefix keeps rows from other runs out of the
            // comparison.
            var kl = k.Pobierz(Api + "PobierzKlientowSTIR/1").Where(x => ((string)x["idbanku"]).StartsWith(bank)).ToList();
            Assert.Equal(new[] { "Firma Łoś", "Druga" }, kl.Select(x => (string)x["nazwa"]));
            // Values joined with | come back one item per line, and the doubled || also yields a
            // single break, so "C1||C2" becomes "C1\nC2".
            Assert.Equal(("75", "C1\nC2", "10\n20", "15.03.2024"), ((string)kl[0]["pkt_ryzyka"], (string)kl[0]["czyn_ryzyka"], (string)kl[0]["waga_czyn"], (string)kl[0]["data"]));
            Assert.Equal("61 1090 1014 0000 0712 1981 2874\n61 1090 1014 0000 0712 1981 2875", (string)kl[0]["rachunki"]);

            _app.SqlSTIR("insert into stir_oceny_wyniki (idbanku, pkt_ryzyka, czyn_ryzyka, data) values (@p0, 40, 'A|B', '2024-01-10 08:00:00')", bank);
            _app.SqlSTIR("insert into stir_oceny_wyniki (idbanku, pkt_ryzyka, czyn_ryzyka, data) values (@p0, 75, 'C', '2024-03-15 09:00:00')", bank);
            var h = k.Pobierz($"{Api}PobierzHistorieSTIR/{bank}/1");
            // History comes back newest first, and the | inside the factors is also turned into a
            // line break.
            Assert.Equal("15.03.2024 75 C|10.01.2024 40 A\nB", string.Join("|", h.Select(x => $"{x["data"]} {x["pkt_ryzyka"]} {x["czyn_ryzyka"]}")));

            const string zdarzenie = "insert into stir_blokady_dane (id, idblokady, typoperacji, numerpisma, datastartublokady, rodzajblokady, kwotablokady, opis, ktowprowadzil, datazalozenia) values (@p0, @p1, @p2, @p3, '2024-03-05', 'R', 12.34, 'Zajęcie', 'STIR', '2024-03-05 10:00:00')";
            _app.Sql(zdarzenie, id + 1, id, 1, "PS/1");
            _app.Sql(zdarzenie, id + 2, id, 2, "PS/2");
            _app.Sql("insert into stir_blokady_konta (id, idblokady, numerrachunku) values (@p0, @p1, '61109010140000071219812874')", id + 3, id);
            _app.Sql("insert into stir_blokady_konta (id, idblokady, numerrachunku) values (@p0, @p1, '61109010140000071219812875')", id + 4, id);
            // Both events belong to blockade id, and both account rows are attached to it, so each
            // event lists two accounts.
            var z = k.Pobierz($"{Api}PobierzZdarzeniaBlokady/{id}/1").OrderBy(x => (string)x["numerPisma"]).ToList();
            Assert.Equal("PS/1 1 12,34 Zajęcie|PS/2 2 12,34 Zajęcie", string.Join("|", z.Select(x => $"{x["numerPisma"]} {x["typOperacji"]} {x["kwotaBlokady"]} {x["opis"]}")));
            Assert.All(z, x => Assert.Equal(2, x["listaKont"].Count()));

            _app.SqlSTIR("insert into logi_wysylki (id, datazapisu, opis, czyblad) values (@p0, '2003-04-05 12:00:00', 'Wysłano plik', 1)", id);
            var log = k.Pobierz(Api + "PobierzLogiStir/1/2003-04-05/2003-04-05").Single(x => (string)x["id"] == id.ToString());
            // czyblad 1 comes back as blad true.
            Assert.Equal(("Wysłano plik", true), ((string)log["opis"], (bool)log["blad"]));

            _app.SqlSTIR("insert into wyslane_pliki (nazwawyslanegopliku, datawylania, nazwaodebranegopliku, dataodebrania, skwysylany, skodebrany, skwlasnawyslany, skwlasnaodebrany, sabledy) values (@p0, '2003-04-05 12:00:00', @p1, '2003-04-06 08:30:15', 'a1', 'b1', 'a1', 'b2', 1)", "W" + id, "O" + id);
            _app.SqlSTIR("insert into wyslane_pliki (nazwawyslanegopliku, datawylania) values (@p0, '2003-04-05 13:00:00')", "C" + id);
            // Local helper that lists the files of one type between two days given as dd.MM.yyyy.
            // It keeps only names ending with this run's id and prints one line per file.
            string Pliki(string typ) => string.Join("|", k.Pobierz($"{Api}PobierzPlikiStir/{typ}/1/05.04.2003/05.04.2003")
                .Where(x => ((string)x["nazwaWyslanegoPliku"]).EndsWith(id.ToString()))
                .Select(x => $"{x["nazwaWyslanegoPliku"]} {x["dataWyslanegoPliku"]} {x["nazwaOderbanegoPliku"]} {x["dataOderbanegoPliku"]} {x["skOdebranaWyliczona"]} {x["saBledy"]}"));
            // Type 0 lists both files, the later one first. A file with no received data prints
            // empty fields, and skOdebranaWyliczona shows b2, the skwlasnaodebrany value, not b1.
            Assert.Equal($"C{id} 05.04.2003 13:00:00    False|W{id} 05.04.2003 12:00:00 O{id} 06.04.2003 08:30:15 b2 True", Pliki("0"));
            // Type 1 keeps only the file that has no received file.
            Assert.Equal($"C{id} 05.04.2003 13:00:00    False", Pliki("1"));
        }

        [Fact]
        public void FiltryDatLogowObejmujaCalyDzienDoABezDoWszystkoOdDnia()
        {
            var k = _app.Zaloguj();
            long id = long.Parse(Aplikacja.Unikalny(""));
            // Each run picks a day from id, spread over about 3000 days after 2002-01-01, so rows
            // from earlier runs rarely share it.
            var d = new DateTime(2002, 1, 1).AddDays(id % 3000);
            // Four times around the filter: one second before day d, its start, the last second of
            // d+1, and the start of d+2.
            var czasy = new[] { d.AddSeconds(-1), d, d.AddDays(2).AddSeconds(-1), d.AddDays(2) };
            for (int i = 0; i < 4; i++)
            {
                _app.Sql("insert into stir20_logi (id, data, opis, nazwapliku) values (@p0, @p1, '', '')", id + i, czasy[i]);
                _app.SqlSTIR("insert into logi_wysylki (id, datazapisu, opis, czyblad) values (@p0, @p1, '', 0)", id + i, czasy[i]);
                _app.SqlSTIR("insert into wyslane_pliki (nazwawyslanegopliku, datawylania) values (@p0, @p1)", (id + i).ToString(), czasy[i]);
            }
            // Maps returned values back to offsets 0 to 3 from this run's id and drops anything
            // else, keeping the order in which the API returned them.
            string Moje(string url, string pole) => string.Join(",", k.Pobierz(Api + url).Select(x => long.TryParse((string)x[pole], out var n) ? n - id : -1).Where(x => x >= 0 && x < 4));
            string od = d.ToString("yyyy-MM-dd"), doo = d.AddDays(1).ToString("yyyy-MM-dd");
            // With from d and to d+1, the whole of d+1 is included: offsets 1 and 2 come back
            // newest first, while the rows before d and at the start of d+2 are left out.
            Assert.Equal("2,1", Moje($"PobierzLogiGeneracjiPlikuBlokad/1/{od}/{doo}", "id"));
            // nil as the upper bound removes the limit, so offset 3 also appears, while offset 0,
            // before the day, is still excluded.
            Assert.Equal("3,2,1", Moje($"PobierzLogiGeneracjiPlikuBlokad/1/{od}/nil", "id"));
            Assert.Equal("2,1", Moje($"PobierzLogiStir/1/{od}/{doo}", "id"));
            Assert.Equal("3,2,1", Moje($"PobierzLogiStir/1/{od}/nil", "id"));
            Assert.Equal("2,1", Moje($"PobierzPlikiStir/0/1/{d:dd.MM.yyyy}/{d.AddDays(1):dd.MM.yyyy}", "nazwaWyslanegoPliku"));
            Assert.Equal("3,2,1", Moje($"PobierzPlikiStir/0/1/{d:dd.MM.yyyy}/nil", "nazwaWyslanegoPliku"));
        }

        [Fact]
        public void NieznaneIdentyfikatoryIOdrzuconeDaty()
        {
            var k = _app.Zaloguj();
            Assert.Empty(k.Pobierz(Api + "DajListeBlokad/-5/1"));
            Assert.Empty(k.Pobierz(Api + "DajListeBlokadKlienta/-5/1"));
            Assert.Empty(k.Pobierz($"{Api}PobierzHistorieSTIR/{Aplikacja.Unikalny()}/1"));
            Assert.Empty(k.Pobierz(Api + "PobierzZdarzeniaBlokady/-5/1"));
            // Each URL has a non-numeric id or a date in the other format for that endpoint, and
            // every one answers 204 No Content.
            foreach (var url in new[] { "DajListeKontBlokady/abc/1", "PobierzLogiGeneracjiPlikuBlokad/1/2003-04-05/05.04.2003",
                "PobierzLogiStir/1/2003-04-05/05.04.2003", "PobierzPlikiStir/0/1/05.04.2003/2003-04-05" })
                Assert.Equal(HttpStatusCode.NoContent, k.GetAsync(Api + url).Result.StatusCode);

            long nag = long.Parse(Aplikacja.Unikalny(""));
            // The header was never inserted and the date is not in dd.MM.yyyy form, so the save
            // answers "!", and the count shows that no row was written.
            var w = k.Wyslij(Api + "ZapiszBlokadeKlienta", new { Id = "-1", Id_naglowka = nag.ToString(), Data_rej = "2024-03-05", Kwota = "1", ListaKont = new object[0] });
            Assert.Equal("!", (string)w["odpowiedz"]);
            Assert.Equal(0, Convert.ToInt32(_app.Sql("select count(*) from stir20_blokady where id_naglowka=@p0", nag)));
        }
    }
}
