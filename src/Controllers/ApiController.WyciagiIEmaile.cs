/*
 * Serves authorized HTTP endpoints over a Firebird database for bank statements sent to clients.
 * They list a client's accounts and the email addresses per account, list generated statements in
 * three views, mark a statement as read, and reset email rows so they are sent again, optionally
 * to a new address. Each endpoint opens its own connection from PolaczenieFB, runs one command,
 * copies reader columns by ordinal into objects with mostly string fields, and closes the
 * connection before returning. The write endpoints catch every exception, log it through _log and
 * put its text in the response instead of throwing. The helpers at the end turn stored file paths
 * into file names and link paths, map relation codes to labels, and cut the server reply out of an
 * SMTP session log.
 */
using System;
using FirebirdSql.Data.FirebirdClient;
using DaldeZo.Wspolne;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using System.IO;

namespace DaldeZo.Controllers
{
    public partial class ApiController : Controller
    {
        /// <summary>
        /// Returns the accounts of the client whose modulo matches the route value, sorted by the
        /// last four characters of the account number. Every field is turned into a string, and a
        /// database null becomes an empty string because DBNull.ToString returns "". An unknown
        /// modulo gives an empty list, not an error.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{modulo}/{data}")]
        public IEnumerable<KontoKlienta> KontaKlienta(string modulo, string data)
        {
            var lista = new List<KontoKlienta>();
            string rB;
             
            using (FbConnection polaczenie = new FbConnection(PolaczenieFB))
            {

                polaczenie.Open();

                // The GetValue ordinals in the loop below follow this column order, so adding or
                // moving a column means renumbering the mapping. The left join keeps accounts that
                // have no template, and their NazwaWzornika is empty. MKU joins the template and
                // the note with a space and trims the result, so an empty note leaves no trailing
                // space. The client lookup is a singleton subquery, so two clients sharing one
                // modulo make Firebird raise an error when the command executes.
                FbCommand zapytanie = new FbCommand("select wyciagi_konta.nrb, " +
                                                    "cast(wyciagi_konta.opiskonta as varchar(200) character set UTF8) as OpisKonta," +
                                                    "wyciagi_konta.ostatniwyciagzadzien," +
                                                    "wyciagi_konta.typwyciagu, " +
                                                    "wyciagi_konta.DolaczMT940, " +
                                                    "wyciagi_konta.DolaczElixir, " +
                                                    "wyciagi_konta.IDWzornika," +
                                                    "wyciagi_konta.ID, " +
                                                    "wyciagi_konta.IDKontaWDefbank, " +
                                                    "wyciagi_konta.FormaWysylki, " +
                                                    "wyciagi_konta.waluta," +
                                                    "cast(wyciagi_wzornikin.nazwawzornika as varchar(100) character set UTF8) as NazwaWzornika, " +
                                                    "cast(trim(wyciagi_konta.szablonkonta || ' ' || wyciagi_konta.uwaga) as varchar(71) character set UTF8)  as MKU," +
                                                    "wyciagi_konta.ZMIANADANYCHWSTOSUNKUDOWZORCA, " +
                                                    "wyciagi_konta.IDKlienta " +
                                                    "from wyciagi_konta left join wyciagi_wzornikin on wyciagi_wzornikin.id = wyciagi_konta.idwzornika " +
                                                    "where IDKlienta =(select ID from wyciagi_klienci where modulo=@modulo) " +
                                                    "order by right(nrb, 4) asc", polaczenie);
                zapytanie.Parameters.Add("@modulo", FbDbType.VarChar);
                // The match against the stored modulo is exact, so the route value is upper-cased
                // first; a modulo stored in lower case would never match.
                zapytanie.Parameters[0].Value = modulo.ToUpperInvariant();

                FbDataReader czytnik = zapytanie.ExecuteReader();

                while (czytnik.Read())
                {
                    // Account numbers of 26 or more characters are split into groups of 2 and then
                    // 4. The inserts run from the highest position down, so each insert leaves the
                    // earlier positions unchanged. For example, 12345678901234567890123456 becomes
                    // 12 3456 7890 1234 5678 9012 3456. Any characters past the 26th stay attached
                    // to the last group, and shorter values are returned as stored.
                    rB = czytnik.GetValue(0).ToString();
                    if (rB.Length >= 26)
                    {
                        rB = rB.Insert(22, " ").Insert(18, " ").Insert(14, " ").Insert(10, " ").Insert(6, " ").Insert(2, " ");
                    }

                    lista.Add(new KontoKlienta()
                    {
                        IdKonta = czytnik.GetValue(7).ToString(),
                        NRB = rB,
                        MKU = czytnik.GetValue(12).ToString(),
                        Opiskonta = czytnik.GetValue(1).ToString(),
                        Nazwawzornika = czytnik.GetValue(11).ToString(),
                        TypWyciagu = czytnik.GetValue(3).ToString(),
                        RodzajWysylki = czytnik.GetValue(9).ToString(),
                        IdWzornika = czytnik.GetValue(6).ToString(),
                        Waluta = czytnik.GetValue(10).ToString(),
                        IdKontaWDefbank = czytnik.GetValue(8).ToString(),
                        IdKlienta = czytnik.GetValue(14).ToString(),
                        Mt940 = czytnik.GetValue(4).ToString(),
                        Elix = czytnik.GetValue(5).ToString()
                    });
                }
                // The list is filled completely while the connection is open, so the enumerable
                // returned after Close does not read from the database again.
                polaczenie.Close();
                return lista.AsEnumerable<KontoKlienta>();
            }
        }

        /// <summary>
        /// Returns the email rows stored for one account number and one client id, oldest id first.
        /// konto is compared with nrb exactly, without any reformatting.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{konto}/{idKlienta}/{data}")]
        public IEnumerable<EmailKlienta> ListaEmailKlienta(string konto, string idKlienta, string data)
        {
            var lista = new List<EmailKlienta>();

            using (FbConnection polaczenie = new FbConnection(PolaczenieFB))
            {

                polaczenie.Open();

                FbCommand zapytanie = new FbCommand("select id, cast(adres_email as varchar(200) character set UTF8) as adres_email, NRB,IDKlienta,IDKonta from wyciagi_email where nrb=@konto and idKlienta=@idKlienta order by id asc", polaczenie);
                zapytanie.Parameters.Add("@konto", FbDbType.VarChar).Value = konto;
                // idKlienta arrives as route text and the provider converts it for the BigInt
                // parameter. Text that cannot be converted makes the command throw, and this
                // method has no catch.
                zapytanie.Parameters.Add("@idKlienta", FbDbType.BigInt).Value = idKlienta;

                FbDataReader czytnik = zapytanie.ExecuteReader();

                while (czytnik.Read())
                {
                    // Convert.ToInt32 throws on a null column and on values outside the Int32
                    // range. So id, IDKlienta and IDKonta must be filled and small enough for
                    // every returned row.
                    lista.Add(new EmailKlienta(){Id = Convert.ToInt32(czytnik.GetValue(0)),
                                                 Adres = czytnik.GetValue(1).ToString(),
                                                 NRB = czytnik.GetValue(2).ToString(),
                                                 IDKlienta = Convert.ToInt32(czytnik.GetValue(3)),
                                                 IDKonta = Convert.ToInt32(czytnik.GetValue(4))});
                }

                polaczenie.Close();
                return lista.AsEnumerable<EmailKlienta>();
            }
        }

        /// <summary>
        /// Marks one generated statement as read by setting odczytane to 1. Repeating the call
        /// changes nothing. An id that matches no row still answers "Ok", because the affected row
        /// count is not checked. Any failure answers with the plain text "Błąd: " followed by the
        /// exception.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public IActionResult UstawOdczytanyWyciag(string id, string data)
        {
            try
            {
                using (FbConnection polaczenie = new FbConnection(PolaczenieFB))
                {
                    polaczenie.Open();

                    FbCommand zapytanie = new FbCommand("update wyciagi_wygenerowane set odczytane=1 where id=@id", polaczenie);
                    zapytanie.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    zapytanie.ExecuteNonQuery();

                    polaczenie.Close();
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged at Information level with the full stack trace, and the
                // same text goes back to the caller.
                _log.LogInformation(e.ToString());
                return Content("Błąd: " + e.ToString());
            }
            return Content("Ok");
        }

        /// <summary>
        /// Here dane.Id is the id of the email row itself. The row is made to look unsent: the sent
        /// flag and send date are cleared, the recipient is replaced with dane.AdresEmail, and the
        /// error description and error flag are reset. The answer is OK, or "!" with the exception
        /// text in Wynik1; Wynik2 is always empty.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZmienEmailIWyslijPonownieWgKonta([FromBody] WygenerowanyWyciag dane)
        {
            // The result starts as a success and is changed only in the catch. An update that
            // matches no rows therefore still reports OK.
            WynikZapisania wynik = new WynikZapisania { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {
                using (FbConnection polaczenie = new FbConnection(PolaczenieFB))
                {
                    polaczenie.Open();

                    FbCommand zapytanie = new FbCommand("update email set wyslany=0, datawyslania=null, adresOdbiorcy=@nowyAdresEmail, OPISBLEDU='', BLADWYSYLKI=0 where id=@id", polaczenie);
                    zapytanie.Parameters.Add("@id", FbDbType.BigInt).Value = dane.Id;
                    zapytanie.Parameters.Add("@nowyAdresEmail", FbDbType.VarChar).Value = dane.AdresEmail;
                    zapytanie.ExecuteNonQuery();

                    polaczenie.Close();
                }
            }
            catch (Exception e)
            {
                _log.LogInformation(e.ToString());
                wynik.Odpowiedz = "!";
                wynik.Wynik1 = e.ToString();
            }

            return wynik;
        }

        /// <summary>
        /// Same reset as ZmienEmailIWyslijPonownieWgKonta, but dane.Id is a generated statement id
        /// that is resolved to its email through idemail. The error description and error flag are
        /// left as they were. When the statement has no idemail the subquery yields null, no row is
        /// updated, and the answer is still OK.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZmienEmailIWyslijPonownie([FromBody] WygenerowanyWyciag dane)
        {
            WynikZapisania wynik = new WynikZapisania { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {
                using (FbConnection polaczenie = new FbConnection(PolaczenieFB))
                {
                    polaczenie.Open();

                    FbCommand zapytanie = new FbCommand("update email set wyslany=0, datawyslania=null, adresOdbiorcy=@nowyAdresEmail where id=(select idemail from wyciagi_wygenerowane where id=@id)", polaczenie);
                    zapytanie.Parameters.Add("@id", FbDbType.BigInt).Value = dane.Id;
                    zapytanie.Parameters.Add("@nowyAdresEmail", FbDbType.VarChar).Value = dane.AdresEmail;
                    zapytanie.ExecuteNonQuery();

                    polaczenie.Close();
                }
            }
            catch (Exception e)
            {
                _log.LogInformation(e.ToString());
                wynik.Odpowiedz = "!";
                wynik.Wynik1 = e.ToString();
            }

            return wynik;
        }

        /// <summary>
        /// Requeues the email row whose own id is dane.Id by clearing the sent flag and send date.
        /// The recipient address is kept.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania WyslijPonownieEmailWgKonta([FromBody] WygenerowanyWyciag dane)
        {
            WynikZapisania wynik = new WynikZapisania { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {
                using (FbConnection polaczenie = new FbConnection(PolaczenieFB))
                {
                    polaczenie.Open();

                    FbCommand zapytanie = new FbCommand("update email set wyslany=0, datawyslania=null where id=@id", polaczenie);
                    zapytanie.Parameters.Add("@id", FbDbType.BigInt).Value = dane.Id;
                    zapytanie.ExecuteNonQuery();

                    polaczenie.Close();
                }
            }
            catch (Exception e)
            {
                _log.LogInformation(e.ToString());
                wynik.Odpowiedz = "!";
                wynik.Wynik1 = e.ToString();
            }

            return wynik;
        }

        /// <summary>
        /// Requeues the email linked to the generated statement dane.Id through its idemail column.
        /// The address is kept. A statement without a linked email updates nothing and still
        /// reports OK.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania WyslijPonownieEmail([FromBody] WygenerowanyWyciag dane)
        {
            WynikZapisania wynik = new WynikZapisania { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {
                using (FbConnection polaczenie = new FbConnection(PolaczenieFB))
                {
                    polaczenie.Open();

                    FbCommand zapytanie = new FbCommand("update email set wyslany=0, datawyslania=null where id=(select idemail from wyciagi_wygenerowane where id=@id)", polaczenie);
                    zapytanie.Parameters.Add("@id", FbDbType.BigInt).Value = dane.Id;
                    zapytanie.ExecuteNonQuery();

                    polaczenie.Close();
                }
            }
            catch (Exception e)
            {
                _log.LogInformation(e.ToString());
                wynik.Odpowiedz = "!";
                wynik.Wynik1 = e.ToString();
            }

            return wynik;
        }

        /// <summary>
        /// akcja selects the view. "0" gives unread statements, "1" gives all statements whether
        /// read or not, and "2" gives statements delivered by email with their send status. Any
        /// other value returns an empty list. Every view skips letters (CzyPismo=0) and lists the
        /// newest id first.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{akcja}/{funkcja}")]
        public IEnumerable<WygenerowanyWyciag> ListaWygenerowanychWyciagow(string akcja, string data)
        {
            var lista = new List<WygenerowanyWyciag>();
            var zapytanieString = "";
            var nrb = "";

            // A request with no authenticated identity gets null, not an empty list.
            if (!User.Identities.Any(u => u.IsAuthenticated)) return null;

            using (FbConnection polaczenie = new FbConnection(PolaczenieFB))
            {
                polaczenie.Open();

                // Unread view: only non-empty, unread statements that are not delivered by email.
                if (akcja.Equals("0")) /* Nieodczytane */
                {
                    // KtoWpisal is the user who entered the job: wyciagi_wyciagi is looked up by
                    // idzadaniawyciagow, and its IDZadania selects the wyciagi_zadania row.
                    zapytanieString = "select wyciagi_wygenerowane.id," +
                                                "cast(wyciagi_wygenerowane.nazwa as varchar(500) character set UTF8) as nazwa," +
                                                "cast(wyciagi_wygenerowane.plik as varchar(100) character set utf8) as plik," +
                                                "wyciagi_wygenerowane.dataGeneracji," +
                                                "cast(jednostkibanku.nazwa as varchar(100) character set utf8) as NazwaJednostkiBanku," +
                                                "wyciagi_klienci.modulo, " +
                                                "wyciagi_wygenerowane.nrb," +
                                                "cast(wyciagi_klienci.pelnanazwa as varchar(200) character set UTF8) as pelnanazwa," +
                                                "cast(wyciagi_zadania.ktowpisal as varchar(50) character set utf8) as ktowpisal " +
                                                "from wyciagi_wygenerowane " +
                                                " left join jednostkibanku on Wyciagi_wygenerowane.jednostkabanku = JednostkiBanku.numerjednostki " +
                                                " left join wyciagi_klienci on wyciagi_wygenerowane.idKlienta = wyciagi_klienci.id " +
                                                " left join wyciagi_zadania on wyciagi_zadania.id=(select IDZadania from wyciagi_wyciagi where id=wyciagi_wygenerowane.idzadaniawyciagow) " +
                                                " where CzyPismo=0 and odczytane=0 and wyciagi_wygenerowane.Pusty=0 and wyciagi_wygenerowane.email=0 ";
                    // Users who are not administrators and have a non-empty Jednostki claim see
                    // only statements of the listed bank units, plus statements whose job they
                    // entered themselves. Administrators and users with an empty Jednostki claim
                    // see everything. The claim text goes directly into the IN list, so it must be
                    // a comma-separated list of unit numbers. The Administrator, Jednostki and
                    // Login claims must all exist, because FindFirst returns null for a missing
                    // claim and reading .Value then throws.
                    if (!User.FindFirst("Administrator").Value.Equals("1") && !User.FindFirst("Jednostki").Value.Equals(""))
                    {
                        zapytanieString = zapytanieString + " and (wyciagi_wygenerowane.JednostkaBanku in (" + User.FindFirst("Jednostki").Value + ")  or (wyciagi_zadania.KtoWpisal=cast(@login as varchar(50) character set utf8))) ";
                    }

                    zapytanieString = zapytanieString + " order by id desc";

                    FbCommand pytanie = new FbCommand(zapytanieString, polaczenie);

                    // This condition must match the one that added @login to the query text. The
                    // parameter is added exactly when the text uses it, and a mismatch makes the
                    // command fail.
                    if (!User.FindFirst("Administrator").Value.Equals("1") && !User.FindFirst("Jednostki").Value.Equals(""))
                    {
                        pytanie.Parameters.Add("@login", FbDbType.VarChar).Value = User.FindFirst("Login").Value;
                    }

                    FbDataReader odpowiedzi = pytanie.ExecuteReader();

                    while (odpowiedzi.Read())
                    {
                        // An empty account number marks a statement that covers several accounts,
                        // and the list shows the label "Wyciąg zbiorczy" for it. In this view nrb
                        // is column 6; in the archive view it is column 7, because odczytane comes
                        // before it.
                        if (!odpowiedzi.GetValue(6).ToString().Trim().Equals(""))
                        {
                            nrb = odpowiedzi.GetValue(6).ToString();
                        } else
                        {
                            nrb = "Wyciąg zbiorczy";
                        }
                        // Columns this view does not select are set to empty strings and Modulo to
                        // 0. Odczytane is left empty because every row here is unread.
                        lista.Add(new WygenerowanyWyciag()
                        {
                            Id = odpowiedzi.GetValue(0).ToString(),
                            Nazwa = odpowiedzi.GetValue(1).ToString(),
                            Plik = odpowiedzi.GetValue(2).ToString(),
                            DataGeneracji = odpowiedzi.GetValue(3).ToString(),
                            NazwaJednostkiBanku = odpowiedzi.GetValue(4).ToString(),
                            AdresEmail = "",
                            Odczytane = "",
                            NRB = nrb,
                            JestEmail = "",
                            Wyslany = "",
                            BladWysylki = "",
                            DataWyslania = "",
                            Modulo = 0,
                            NazwaKlienta = odpowiedzi.GetValue(7).ToString()
                        });
                    }
                } /* Nieodczytane */

                // Archive view: the same filters as the unread view without the odczytane
                // condition. The read flag is therefore selected and returned.
                if (akcja.Equals("1")) /* Archiwalne */
                {
                    zapytanieString = "select wyciagi_wygenerowane.id," +
                                                "cast(wyciagi_wygenerowane.nazwa as varchar(500) character set UTF8) as nazwa," +
                                                "cast(wyciagi_wygenerowane.plik as varchar(100) character set utf8) as plik," +
                                                "wyciagi_wygenerowane.dataGeneracji," +
                                                "cast(jednostkibanku.nazwa as varchar(100) character set utf8) as NazwaJednostkiBanku," +
                                                "wyciagi_klienci.modulo, " +
                                                "wyciagi_wygenerowane.odczytane, " +
                                                "wyciagi_wygenerowane.nrb," +
                                                "cast(wyciagi_klienci.pelnanazwa as varchar(200) character set UTF8) as pelnanazwa," +
                                                "cast(wyciagi_zadania.ktowpisal as varchar(50) character set utf8) as ktowpisal " +
                                                "from wyciagi_wygenerowane " +
                                                " left join jednostkibanku on Wyciagi_wygenerowane.jednostkabanku = JednostkiBanku.numerjednostki " +
                                                " left join wyciagi_klienci on wyciagi_wygenerowane.idKlienta = wyciagi_klienci.id " +
                                                " left join wyciagi_zadania on wyciagi_zadania.id=(select IDZadania from wyciagi_wyciagi where id=wyciagi_wygenerowane.idzadaniawyciagow) " +
                                                " where CzyPismo=0 and wyciagi_wygenerowane.Pusty=0 and wyciagi_wygenerowane.email=0 ";
                    if (!User.FindFirst("Administrator").Value.Equals("1") && !User.FindFirst("Jednostki").Value.Equals(""))
                    {
                        zapytanieString = zapytanieString + " and (wyciagi_wygenerowane.JednostkaBanku in (" + User.FindFirst("Jednostki").Value + ")  or (wyciagi_zadania.KtoWpisal=cast(@login as varchar(50) character set utf8))) ";
                    }

                    zapytanieString = zapytanieString + " order by id desc";

                    FbCommand pytanie = new FbCommand(zapytanieString, polaczenie);

                    if (!User.FindFirst("Administrator").Value.Equals("1") && !User.FindFirst("Jednostki").Value.Equals(""))
                    {
                        pytanie.Parameters.Add("@login", FbDbType.VarChar).Value = User.FindFirst("Login").Value;
                    }

                    FbDataReader odpowiedzi = pytanie.ExecuteReader();

                    while (odpowiedzi.Read())
                    {
                        if (!odpowiedzi.GetValue(7).ToString().Trim().Equals(""))
                        {
                            nrb = odpowiedzi.GetValue(7).ToString();
                        }
                        else
                        {
                            nrb = "Wyciąg zbiorczy";
                        }

                        lista.Add(new WygenerowanyWyciag()
                        {
                            Id = odpowiedzi.GetValue(0).ToString(),
                            Nazwa = odpowiedzi.GetValue(1).ToString(),
                            Plik = odpowiedzi.GetValue(2).ToString(),
                            DataGeneracji = odpowiedzi.GetValue(3).ToString(),
                            NazwaJednostkiBanku = odpowiedzi.GetValue(4).ToString(),
                            AdresEmail = "",
                            Odczytane = odpowiedzi.GetValue(6).ToString(),
                            NRB = nrb,
                            JestEmail = "",
                            Wyslany = "",
                            BladWysylki = "",
                            DataWyslania = "",
                            Modulo = 0,
                            NazwaKlienta = odpowiedzi.GetValue(8).ToString()
                        });
                    }
                } /* Archiwalne */

                // Email view: each statement is joined to its email row to show the recipient,
                // sent flag, error flag and send date. No bank unit is joined, so the unit name is
                // an empty literal. There is no Pusty filter in this view.
                if (akcja.Equals("2"))  /* Wysłane listownie (jako email) */
                {
                    zapytanieString = "select wyciagi_wygenerowane.id, " +
                        "cast(wyciagi_wygenerowane.nazwa as varchar(500) character set UTF8) as nazwa," +
                        "cast(wyciagi_wygenerowane.plik as varchar(100) character set utf8) as plik," +
                        "wyciagi_wygenerowane.dataGeneracji," +
                        "cast('' as varchar(100) character set utf8) as NazwaJednostkiBanku," +
                        "wyciagi_klienci.modulo, " +
                        "wyciagi_wygenerowane.odczytane, " +
                        "wyciagi_wygenerowane.nrb," +
                        "email.wyslany," +
                        "email.bladwysylki," +
                        "email.adresodbiorcy," +
                        "email.datawyslania," +
                        "cast(wyciagi_klienci.pelnanazwa as varchar(200) character set UTF8) as pelnanazwa " +
                        "from wyciagi_wygenerowane " +
                        "left join email on wyciagi_wygenerowane.idemail = email.id " +
                        "left join wyciagi_klienci on wyciagi_wygenerowane.idklienta = wyciagi_klienci.id " +
                        " left join wyciagi_zadania on wyciagi_zadania.id=(select IDZadania from wyciagi_wyciagi where id=wyciagi_wygenerowane.idzadaniawyciagow) " +
                        " where wyciagi_wygenerowane.CzyPismo=0 and wyciagi_wygenerowane.email=1 ";

                    if (!User.FindFirst("Administrator").Value.Equals("1") && !User.FindFirst("Jednostki").Value.Equals(""))
                    {
                        zapytanieString = zapytanieString + " and (wyciagi_wygenerowane.JednostkaBanku in (" + User.FindFirst("Jednostki").Value + ")  or (wyciagi_zadania.KtoWpisal=cast(@login as varchar(50) character set utf8))) ";
                    }

                    zapytanieString = zapytanieString + " order by id desc";

                    FbCommand pytanie = new FbCommand(zapytanieString, polaczenie);


                    if (!User.FindFirst("Administrator").Value.Equals("1") && !User.FindFirst("Jednostki").Value.Equals(""))
                    {
                        pytanie.Parameters.Add("@login", FbDbType.VarChar).Value = User.FindFirst("Login").Value;
                    }

                    FbDataReader odpowiedzi = pytanie.ExecuteReader();

                    while (odpowiedzi.Read())
                    {
                        // Here NRB is returned as stored, with no collective label, so an empty
                        // account number stays empty.
                        lista.Add(new WygenerowanyWyciag()
                        {
                            Id = odpowiedzi.GetValue(0).ToString(),
                            Nazwa = odpowiedzi.GetValue(1).ToString(),
                            Plik = odpowiedzi.GetValue(2).ToString(),
                            DataGeneracji = odpowiedzi.GetValue(3).ToString(),
                            NazwaJednostkiBanku = odpowiedzi.GetValue(4).ToString(),
                            AdresEmail = odpowiedzi.GetValue(10).ToString(),
                            Odczytane = odpowiedzi.GetValue(6).ToString(),
                            NRB = odpowiedzi.GetValue(7).ToString(),
                            JestEmail = "",
                            Wyslany = odpowiedzi.GetValue(8).ToString(),
                            BladWysylki = odpowiedzi.GetValue(9).ToString(),
                            DataWyslania = odpowiedzi.GetValue(11).ToString(),
                            Modulo = odpowiedzi.GetValue(5).ToString().Equals("") ? 0 : long.Parse(odpowiedzi.GetValue(5).ToString()),
                            NazwaKlienta = odpowiedzi.GetValue(12).ToString()
                        });
                    }
                }  /* Wysłane listownie (jako email) */

                polaczenie.Close();

                return lista.AsEnumerable<WygenerowanyWyciag>();
            }
        }


        /// <summary>
        /// Builds one file entry from a stored path. A null or empty path returns an entry with
        /// unset fields. For example, C:\x\Wyciagi\k1\a.pdf gives the link /Wyciagi/k1/a.pdf, and
        /// on Windows the file name a.pdf. Path.GetFileName splits only on the separators of the
        /// platform it runs on.
        /// </summary>
        public JedenPlik_New StringNaJedenPlik_New(string plik)
        {
            JedenPlik_New jedenPlik_New = new JedenPlik_New();
            if (!string.IsNullOrEmpty(plik))
            {
                jedenPlik_New.Plik = Path.GetFileName(plik);
                jedenPlik_New.DoLinku = DajDoLinku(plik);
            }

            return jedenPlik_New;
        }

        /// <summary>
        /// Treats the text as one path per line. Carriage returns are removed first, so CRLF and LF
        /// line endings both work, and blank lines are skipped. For example,
        /// "a\x.pdf\r\n\r\nb\y.pdf" gives two entries. A null blob throws on Replace.
        /// </summary>
        public List<JedenPlik_New> BlobNaZalaczniki(string blob)
        {
            List<JedenPlik_New> lista = new List<JedenPlik_New>();

            string[] dat = blob.Replace("\r", "").Split('\n');

            for (int i = 0; i < dat.Count(); i++)
            {
                if (!dat[i].Equals(""))
                {
                    lista.Add(new JedenPlik_New()
                    {
                        Plik = Path.GetFileName(dat[i]),
                        DoLinku = DajDoLinku(dat[i])
                    });
                }
            }

            return lista;
        }

        /// <summary>
        /// Builds the link path that starts at the first /wyciagi segment of a stored path.
        /// Backslashes become slashes, and the match ignores case because it is done on an
        /// upper-cased copy, while the characters kept come from the copy with their original case.
        /// D:\Arch\Wyciagi\k\a.pdf becomes /Wyciagi/k/a.pdf, and a bare a.pdf becomes
        /// /wyciagi/a.pdf. Any segment that merely begins with wyciagi, such as /wyciagi_old, also
        /// matches.
        /// </summary>
        public string DajDoLinku(string calaNazwaPliku)
        {
            string wyraz = calaNazwaPliku.Replace("\\", "/");

            int pozycja = wyraz.ToUpper().IndexOf("/WYCIAGI");

            if (pozycja == -1)
            {
                wyraz = "/wyciagi/" + wyraz;
            } else
            {
                wyraz = wyraz.Substring(pozycja, wyraz.Length - pozycja);
            }

            return wyraz;
        }

        /// <summary>
        /// Maps relation codes 1, 2 and 3 to owner, co-owner and proxy labels. Any other value,
        /// including null, is returned unchanged.
        /// </summary>
        public string DajTypPowiazania(string typ)
        {
            string wynik = typ;
            switch (typ)
            {
                case "1": { wynik = "Właściciel"; break; }
                case "2": { wynik = "Współwłaściciel"; break; }
                case "3": { wynik = "Pełnomocnik"; break; }
                default: { wynik = typ; break; }
            }
            return wynik;
        }

        /// <summary>
        /// Cuts the server reply that follows the end-of-message marker out of an SMTP session log.
        /// Without the marker the whole text comes back unchanged. The search for SmtpCmdResp: uses
        /// n &gt; 0 because position 0 holds the marker itself. If there is no reply, the text from
        /// the marker onward is returned with its line breaks.
        /// </summary>
        public string DajNumerKolejki(string caly)
        {
            string wynik = caly;
            int n = wynik.IndexOf("SmtpCmdSent: <CRLF>.<CRLF>");
            if (n >= 0)
            {
                wynik = wynik.Substring(n, wynik.Length - n);
                n = wynik.IndexOf("SmtpCmdResp:");
                if (n > 0)
                {
                    wynik = wynik.Substring(n, wynik.Length - n);
                    // The cut stops one character before "--re", which drops the line break in
                    // front of it. For example, "SmtpCmdResp: 250 OK X\r\n--re…" becomes
                    // "SmtpCmdResp: 250 OK X\r", and the following Replace removes the remaining
                    // \r. The SmtpCmdResp: prefix stays in the result.
                    n = wynik.IndexOf("--re");
                    if (n > 0)
                    {
                        wynik = wynik.Substring(0, n-1);
                    }
                    wynik = wynik.Replace("\n", "").Replace("\r", "").Trim();
                }
            }
            return wynik;
        }
    }
}
