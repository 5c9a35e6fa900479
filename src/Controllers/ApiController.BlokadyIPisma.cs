/*
 * Writes client blocks, report-generation requests and account-group names to a Firebird database
 * through authorized POST endpoints, each opening its own connection from PolaczenieFB. Every
 * endpoint returns a WynikZapisania that starts as "OK" and is switched to "!" with the exception
 * text in Wynik1 when anything throws, after the exception is logged through _log. Saving a block
 * writes the block row and, for a new block, its accounts inside one transaction, so they succeed
 * or fail together. The report endpoints do no generation themselves: they insert a waiting row
 * into Wyciagi_Zadania and hand its generated id back to the caller.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using FirebirdSql.Data.FirebirdClient;
using System.Data;
using System.Net.Http.Headers;
using Microsoft.Extensions.Configuration;
using DaldeZo.Wspolne;
using System.Net.Http;
using Microsoft.AspNetCore.SpaServices.Prerendering;
using Newtonsoft.Json.Serialization;
using System.Text.Encodings.Web;
using Newtonsoft.Json;
using Microsoft.AspNetCore.WebUtilities;

namespace DaldeZo.Controllers
{
    public partial class ApiController : Controller
    {
        /// <summary>
        /// Saves one client block: inserts into STIR20_Blokady when dane.Id is "-1", otherwise
        /// updates the row with that id. For a new block it also inserts each entry of
        /// dane.ListaKont into STIR20_Konta under the new id. On success Wynik1 holds the block id,
        /// either returned by the insert or echoed from the request.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZapiszBlokadeKlienta([FromBody] BlokadaKlienta dane)
        {
            // Only filled for a new block, from dane.ListaKont; an update leaves the stored
            // accounts as they are.
            List<KontoDanejBlokady> ListaKont = new List<KontoDanejBlokady>();
            CultureInfo clinv = CultureInfo.InvariantCulture;
            DateTime dataRej = new DateTime();
            DateTime dataObow = new DateTime();
            DateTime dataZamk = new DateTime();
            DateTime dataZmian = new DateTime();

            WynikZapisania WynikF = new WynikZapisania
            {
                Odpowiedz = "OK",
                Wynik1 = "",
                Wynik2 = ""
            };

             // The id "-1" marks a record that does not exist yet; this flag picks insert or
             // update and controls the output parameter and the account inserts below.
             bool czyNowa = dane.Id.Equals("-1");
            
            // The outer try covers the date parsing and opening the connection; no transaction
            // exists yet at that point, so its catch only logs and reports.
            try
            {
            // Each date must be day.month.four-digit-year with two-digit day and month, read with
            // the invariant culture; any other shape throws FormatException and falls to the outer
            // catch.
            if (!string.IsNullOrEmpty(dane.Data_rej))
            {
                dataRej = DateTime.ParseExact(dane.Data_rej, "dd.MM.yyyy", clinv);
            }
            else
            {
                // A missing date becomes the fixed placeholder parsed from this literal, so the
                // date columns are always given a value and never null.
                dataRej = DateTime.Parse("1900-01-01T00:00:00.000Z");
            }
            if (!string.IsNullOrEmpty(dane.Data_obow))
            {
                dataObow = DateTime.ParseExact(dane.Data_obow, "dd.MM.yyyy", clinv);
            }
            else
            {
                dataObow = DateTime.Parse("1900-01-01T00:00:00.000Z");
            }
            if (!string.IsNullOrEmpty(dane.Data_zamk))
            {
                dataZamk = DateTime.ParseExact(dane.Data_zamk, "dd.MM.yyyy", clinv);
            }
            else
            {
                dataZamk = DateTime.Parse("1900-01-01T00:00:00.000Z");
            }
            if (!string.IsNullOrEmpty(dane.Data_ost_zmiany))
            {
                dataZmian = DateTime.ParseExact(dane.Data_ost_zmiany, "dd.MM.yyyy", clinv);
            }
            else
            {
                dataZmian = DateTime.Parse("1900-01-01T00:00:00.000Z");
            }

                // The connection is not wrapped in using, so both the success path and the inner
                // catch close it explicitly.
                FbConnection connection = new FbConnection(PolaczenieFB);
                connection.Open();
                FbTransaction Transaction = connection.BeginTransaction();
                try
                {
                    // Holds the block statement first and is reused later for the account insert.
                    string PolecenieLubZapytanie = "";

                    if (czyNowa)
                    {
                        // The returning ID clause feeds the output parameter added below; text
                        // columns are cast to UTF8 so non-ASCII names are stored as sent.
                        PolecenieLubZapytanie = "insert into STIR20_Blokady (id_naglowka,rodzaj,kwota,waluta,data_rej,data_obow,data_zamk,organ,data_ost_zmiany,sygnatura_post,organ_egzekucyjny,kwota_stala,kwota_podlegajaca_naliczeniu_od,dotychczasowe_odsetki,procent_lub_kwota,wartosc_procent_lub_kwota,zabezpieczenie,aktywna,KtoWpisal,czyNowa,czyUS ) " +
                                               "values (@id_naglowka,@rodzaj,@kwota,@waluta,@data_rej,@data_obow,@data_zamk,(cast(@organ as varchar(200) character set UTF8)),@data_ost_zmiany,(cast(@sygnatura_post as varchar(200) character set UTF8)),(cast(@organ_egzekucyjny as varchar(200) character set UTF8)),@kwota_stala,@kwota_podlegajaca_naliczeniu_od,@dotychczasowe_odsetki,@procent_lub_kwota,@wartosc_procent_lub_kwota,@zabezpieczenie,@aktywna,(cast(@KtoWpisal as varchar(200) character set UTF8)),@czyNowa,@czyUS ) returning ID";
                    }
                    else
                    {
                        // The update sets neither KtoWpisal nor the block id, so the original
                        // author stays as stored; @ID selects the row.
                        PolecenieLubZapytanie = "update STIR20_Blokady set id_naglowka=@id_naglowka, rodzaj=@rodzaj, kwota=@kwota, waluta=@waluta,data_rej=@data_rej, data_obow=@data_obow, data_zamk=@data_zamk,organ=(cast(@organ as varchar(200) character set UTF8)),data_ost_zmiany=@data_ost_zmiany,sygnatura_post=(cast(@sygnatura_post as varchar(200) character set UTF8)),organ_egzekucyjny=(cast(@organ_egzekucyjny as varchar(200) character set UTF8)),kwota_stala=@kwota_stala,kwota_podlegajaca_naliczeniu_od=@kwota_podlegajaca_naliczeniu_od,dotychczasowe_odsetki=@dotychczasowe_odsetki,procent_lub_kwota=@procent_lub_kwota,wartosc_procent_lub_kwota=@wartosc_procent_lub_kwota,zabezpieczenie=@zabezpieczenie,aktywna=@aktywna, czyNowa=@czyNowa, czyUS=@czyUS where id=@ID";
                    }

                    FbCommand sqc = new FbCommand(PolecenieLubZapytanie, connection)
                    {
                        Transaction = Transaction,
                    };
                    // Id_naglowka must be a whole number; anything else throws and the transaction
                    // is rolled back by the inner catch.
                    sqc.Parameters.Add("@id_naglowka", FbDbType.BigInt).Value = long.Parse(dane.Id_naglowka);
                    sqc.Parameters.Add("@rodzaj", FbDbType.Text).Value = dane.Rodzaj;
                    sqc.Parameters.Add("@kwota",FbDbType.Numeric).Value = Convert.ToDouble(dane.Kwota.Replace(".", ","));
                    sqc.Parameters.Add("@waluta",FbDbType.Text).Value = dane.Waluta;
                    sqc.Parameters.Add("@data_rej",FbDbType.Date).Value = dataRej;
                    sqc.Parameters.Add("@data_obow",FbDbType.Date).Value = dataObow;
                    sqc.Parameters.Add("@data_zamk",FbDbType.Date).Value = dataZamk;
                    sqc.Parameters.Add("@organ",FbDbType.Text).Value = dane.Organ;
                    sqc.Parameters.Add("@data_ost_zmiany",FbDbType.Date).Value = dataZmian;
                    sqc.Parameters.Add("@sygnatura_post",FbDbType.Text).Value = dane.Sygnatura_post;
                    sqc.Parameters.Add("@organ_egzekucyjny",FbDbType.Text).Value = dane.Organ_egzekucyjny;
                    sqc.Parameters.Add("@kwota_stala",FbDbType.Numeric).Value = Convert.ToDouble(dane.Kwota_stala.Replace(".", ","));
                    sqc.Parameters.Add("@kwota_podlegajaca_naliczeniu_od",FbDbType.Numeric).Value = Convert.ToDouble(dane.Kwota_podlegajaca_nalicz_ods.Replace(".", ","));
                    sqc.Parameters.Add("@dotychczasowe_odsetki",FbDbType.Numeric).Value = Convert.ToDouble(dane.Dotychczasowe_odsetki.Replace(".", ","));
                    
                    // Must hold a whole number, since int.Parse accepts no fraction.
                    sqc.Parameters.Add("@procent_lub_kwota",FbDbType.Integer).Value = int.Parse(dane.Procent_lub_kwota.Replace(".", ","));
                    
                    sqc.Parameters.Add("@wartosc_procent_lub_kwota",FbDbType.Numeric).Value =Convert.ToDouble(dane.Wartosc_procent_lub_kwota.Replace(".", ","));
                    sqc.Parameters.Add("@zabezpieczenie",FbDbType.Text).Value = dane.Zabezpieczenie;
                    // Every save, new or updated, marks the block active.
                    sqc.Parameters.Add("@aktywna",FbDbType.Integer).Value = 1;
                    // The author comes from the caller's "Login" claim; if that claim is missing
                    // FindFirst yields null, the property access throws and the save is rolled
                    // back.
                    sqc.Parameters.Add("@KtoWpisal",FbDbType.Text).Value = User.FindFirst("Login").Value;
                    // The stored czyNowa column comes from the request flag dane.CzyNowa, not from
                    // the local insert-or-update decision above.
                    sqc.Parameters.Add("@czyNowa",FbDbType.SmallInt).Value = dane.CzyNowa ? 1 : 0;
                    sqc.Parameters.Add("@czyUs",FbDbType.SmallInt).Value = dane.CzyUS ? 1 : 0;

                    // Receives the id produced by the insert's returning clause; it is only
                    // attached when inserting.
                    FbParameter param = new FbParameter("id", FbDbType.BigInt)
                    {
                        Direction = ParameterDirection.Output,
                    };

                    if (czyNowa)
                    {
                        sqc.Parameters.Add(param);
                    }
                    else
                    {
                        // For an update the block id is parsed from the request; a non-numeric id
                        // throws before anything executes.
                        sqc.Parameters.Add("@ID", FbDbType.BigInt).Value = long.Parse(dane.Id);
                    }

                    sqc.ExecuteNonQuery();
                    if (czyNowa)
                    {
                        // The generated id is read from the output parameter after execution and
                        // becomes the result and the parent key of the accounts.
                        WynikF.Wynik1 = param.Value.ToString();
                    }
                    else
                    {
                        WynikF.Wynik1 = dane.Id;
                    }


                    if (czyNowa)
                    {
                        // The same command object is reused for every account, so its parameters
                        // are cleared at the start of each pass to avoid duplicate names.
                        ListaKont = dane.ListaKont;

                        PolecenieLubZapytanie = "insert into STIR20_Konta (ID_Naglowka, konto, id_konta_defbank) values (@IDNaglowka, (cast(@konto as varchar(50) character set UTF8)), @IDKontaWDefbank)";

                        FbCommand sqc2 = new FbCommand(PolecenieLubZapytanie, connection);
                        sqc2.Transaction = Transaction;

                        for (int j = 0; j < ListaKont.Count(); j++)
                        {
                            sqc2.Parameters.Clear();

                            // The id is passed as the string taken from Wynik1 into a BigInt
                            // parameter; the driver converts it.
                            sqc2.Parameters.Add("@IDNaglowka", FbDbType.BigInt).Value = WynikF.Wynik1;
                            sqc2.Parameters.Add("@konto", FbDbType.Text).Value = ListaKont[j].Konto;
                            // The bank-side account id is bound as text.
                            sqc2.Parameters.Add("@IDKontaWDefbank", FbDbType.Text).Value = ListaKont[j].Id_konta_defbank;
                            sqc2.ExecuteNonQuery();
                        }
                    }


                    // Committing only after the block row and all accounts are written means a
                    // failure in any account insert also undoes the block row.
                    Transaction.Commit();
                    connection.Close();
                }
                catch (Exception ex)
                {
                    // Rolls back everything written in this call, then closes the connection
                    // before reporting the error.
                    Transaction.Rollback();
                    connection.Close();
                    
                    _log.LogInformation(ex.ToString());
                    WynikF.Odpowiedz = "!";
                    WynikF.Wynik1 = ex.ToString();
                  
                }
            }
            catch (Exception ex)
            {
                // Reached for bad date input or a failed connection open; nothing has been
                // written, so there is nothing to roll back.
                _log.LogInformation(ex.ToString());
                WynikF.Odpowiedz = "!";
                WynikF.Wynik1 = ex.ToString();
            }
     
            return WynikF;
        }

        /// <summary>
        /// Queues a STIR block-file generation task rather than producing the file here. A body
        /// value of 1 requests the initial full file and any other value the daily file. On success
        /// Wynik1 holds the queued task id and Wynik2 the waiting message.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania GenerujSTIR20([FromBody] long czyCaly)
        {
            WynikZapisania WynikF = new WynikZapisania
            {
                Odpowiedz = "OK",
                Wynik1 = "",
                Wynik2 = ""
            };

            string idZadania = "";

            try
            {
                FbConnection connection = new FbConnection(PolaczenieFB);
                connection.Open();
                // The insert runs without an explicit transaction.
                try
                {
                    string OpisZadania = "";

                    if (czyCaly == 1)
                    {
                        OpisZadania = "Wygeneruj inicjalny plik blokad STIR";
                    }
                    else
                    {
                        OpisZadania = "Wygeneruj dzienny plik blokad STIR";
                    }

                    FbCommand sqc2 = new FbCommand("insert into Wyciagi_Zadania (TypZadania,iTmp1,Opis,stmp1,OpisZadania) values  (@TypZadania,@iTmp1,cast(@Opis as varchar(500) character set UTF8),@stmp1, cast(@OpisZadania as varchar(500) character set utf8) ) returning id", connection);


                    // The task type code is fixed here; the request value is stored next to it in
                    // iTmp1 so the task can tell which variant to produce.
                    sqc2.Parameters.Add("@TypZadania", FbDbType.BigInt).Value = 372;

                    sqc2.Parameters.Add("@iTmp1", FbDbType.BigInt).Value = czyCaly;

                    sqc2.Parameters.Add("@Opis", FbDbType.Text).Value = "Czekam na uruchomienie zadania";
                    sqc2.Parameters.Add("@OpisZadania", FbDbType.Text).Value = OpisZadania;

                    sqc2.Parameters.Add("@stmp1", FbDbType.Text).Value = "";
                    FbParameter param = new FbParameter("id", FbDbType.BigInt)
                    {
                        Direction = ParameterDirection.Output,
                    };
                    sqc2.Parameters.Add(param);
                    sqc2.ExecuteNonQuery();
                    // The id generated by the returning clause identifies the queued task to the
                    // caller.
                    idZadania = param.Value.ToString();

                    WynikF.Odpowiedz = "OK";
                    WynikF.Wynik1 = idZadania;
                    WynikF.Wynik2 = "Czekam na uruchomienie zadania";


                    connection.Close();
                    
                }
                catch (Exception ex)
                {
                    _log.LogInformation(ex.ToString());
                    WynikF.Odpowiedz = "!";
                    WynikF.Wynik1 = ex.ToString();
                    connection.Close();
                    // Returns early with the error; the outer catch handles failures in creating
                    // or opening the connection.
                    return WynikF;
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                WynikF.Odpowiedz = "!";
                WynikF.Wynik1 = ex.ToString();
                return WynikF;
            }

            return WynikF;
        }

        /// <summary>
        /// Queues a letter-generation task in Wyciagi_Zadania with all options the request carries.
        /// TypGeneracji "1" targets one client and "2" an account group; any other value leaves Typ
        /// at "-1" and the description empty, yet the row is still inserted. Dates are built from
        /// separate year, month and day strings and are null when the day is empty. On success
        /// Wynik1 holds the new task id.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania WygenerujPismo([FromBody] GeneracjaPisma dane)
        {
            DateTime saldoKoniecDniaS = new DateTime();
            DateTime padS = new DateTime();
            DateTime harmonogramS = new DateTime();
            WynikZapisania WynikF = new WynikZapisania
            {
                Odpowiedz = "OK",
                Wynik1 = "",
                Wynik2 = ""
            };

            string Typ = "-1";
            string Opis = "";
            String stmp = "";
            string OpisUslugi = "";
            try
            {

                // The year and month are parsed only when the day is present; an invalid
                // combination such as day 31 of month 2 makes the DateTime constructor throw,
                // which the catch reports.
                if (!dane.SaldoNaKoniecDniaDzien.Equals(""))
                {
                    saldoKoniecDniaS = new DateTime(int.Parse(dane.SaldoNaKoniecDniaRok), int.Parse(dane.SaldoNaKoniecDniaMiesiac), int.Parse(dane.SaldoNaKoniecDniaDzien));

                }

                if (!dane.DataPADDzien.Equals(""))
                {
                    padS = new DateTime(int.Parse(dane.DataPADRok), int.Parse(dane.DataPADMiesiac), int.Parse(dane.DataPADDzien));

                }

                if (!dane.HarmonogramDzien.Equals(""))
                {
                    harmonogramS = new DateTime(int.Parse(dane.HarmonogramRok), int.Parse(dane.HarmonogramMiesiac), int.Parse(dane.HarmonogramDzien));

                }



                if (dane.TypGeneracji.Equals("1"))
                {
                    Typ = "301";
                    Opis = "Wygeneruj Pismo \"" + dane.NazwaPisma + "\" dla Klienta: " + dane.ModuloLubIdGrupy;
                }
                if (dane.TypGeneracji.Equals("2"))
                {
                    Typ = "302";
                    Opis = "Wygeneruj Pismo \"" + dane.NazwaPisma + "\" dla Grupy Kont \"" + dane.NazwaGrupyKont + "\"";
                    // An IdGrupyKontDoPominiecia of "0" means no group is skipped, so the extra
                    // line is added only for other values.
                    if (!dane.IdGrupyKontDoPominiecia.Equals("0"))
                    {
                        Opis += "\r\nPomiń Klientów z Grupy kont \"" + dane.NazwaGrupyKontDoPominiecia + "\"";
                    }
                }

                using FbConnection connection = new FbConnection(PolaczenieFB);
                // The using declaration disposes the connection when the try block is left,
                // including on an exception, since the catch does not close it.
                connection.Open();


                // The service note is stored only when the NosnikTA option is set; otherwise an
                // empty string goes into TRESCDODATKOWA9_ODPOWIEDZ.
                if (dane.NosnikTA)
                {
                    OpisUslugi = "Wygenerowane pliki jeszcze nie zostały wysłane na serwer SFTP Asseco";
                }

                // Packs the remaining options into one pipe-separated string of 31 fields, each
                // followed by "|", so it ends with a trailing pipe; booleans become "1" or "0" and
                // the rest are copied as sent. Fields are identified only by position, so
                // reordering them changes what each slot holds.
                stmp = dane.WydrukDwustronny + "|" + dane.IdWzornikaWydruku + "|" + dane.PominKlientaGrupowego + "|" + dane.IdGrupyKontDoPominiecia + "|" + dane.GrupyKontDoPominieciaPobierzWspolwlascicieli + "|" + dane.WydrukWgKonta + "|" + dane.UwzgledniajZamkniete + "|" + dane.FormaWysylkiZdefbank + "|" + dane.ZaszyfrujHaslemJawnym + "|" + dane.WydrukPodzielNaJednostki + "|" + dane.TylkoWyslijEmail + "|" + dane.UsunDublowaneEmail + "|" + dane.WyciagiWysylac + "|" + dane.PadNaLokalnym + "|" + dane.PobierzHarmonogramKredytowy + "|" + dane.HarmonogramIle + "|" + (dane.TylkoSMS ? "1" : "0") + "|" + dane.ZgodaMargetingowaNaSMS + "|" + (dane.DolaczPAD ? "1" : "0") + "|" + (dane.PadDGPEW ? "1" : "0") + "|" + (dane.WeryfikujPodTyp ? "1" : "0") + "|" + dane.PodTyp + "|" + (dane.NosnikTA?"1":"0") + "|" + dane.NosnikTZgoda + "|" + (dane.NosnikTTylko ? "1" : "0") + "|" + (dane.UwzglednijWspolwlascicieliGrupowego ? "1" : "0") + "|" + (dane.SzyfrujPeselem ? "1" : "0") + "|"+ (dane.SmsTelefon ? "1" : "0") + "|" + dane.JednostkaBanku + "|"+ (dane.HkPominZeroweOprocentowanie ? "1" : "0") + "|"+ (dane.Pesel8 ? "1" : "0")+ "|";

                // The same WydrukWgKonta value also sits in the packed string; here it only labels
                // the description as by account or by client.
                bool wgRachunku = dane.WydrukWgKonta.Equals("1");
                if (wgRachunku)
                {
                    Opis += " (wg Rachunku)";
                }
                else
                {
                    Opis += " (wg Klienta)";
                }

                // The modul column is fixed to 3 in the statement itself rather than passed as a
                // parameter.
                FbCommand sqc2 = new FbCommand("insert into Wyciagi_Zadania(TypZadania,stmp1,Opis,OpisZadania,itmp2,itmp3,itmp4,stmp3, stmp,dtmp1, KtoWpisal,stmp4,PoleBlob,dtmp2,dtmp3, stmp5, stmp6, poleBlob2, TRESCDODATKOWA9_ODPOWIEDZ, TRESCDODATKOWA0_ODPOWIEDZ, TRESCDODATKOWA1_ODPOWIEDZ, modul ) values (@TypZadania, @stmp1, cast(@Opis as varchar(500) character set UTF8),cast(@OpisZadania as varchar(500) character set utf8),@itmp2,@itmp3,@itmp4, cast(@stmp3 as varchar(100) character set utf8),@stmp,@dtmp1,cast(@ktoWpisal as Varchar(50) character set utf8),@stmp4,@poleBlob,@dtmp2,@dtmp3,cast(@stmp5 as Varchar(2000) character set utf8),cast(@stmp6 as Varchar(2000) character set utf8),cast(@poleBlob2 as blob character set utf8), cast(@TRESCDODATKOWA9_ODPOWIEDZ as varchar(1000) character set utf8), cast(@TRESCDODATKOWA0_ODPOWIEDZ as varchar(1000) character set utf8), cast(@TRESCDODATKOWA1_ODPOWIEDZ as varchar(1000) character set utf8), 3 ) returning id", connection);


                sqc2.Parameters.Add("@TypZadania", FbDbType.Text).Value = Typ;

                sqc2.Parameters.Add("@Opis", FbDbType.BigInt).Value = "Czekam na wykonanie";
                sqc2.Parameters.Add("@OpisZadania", FbDbType.Text).Value = Opis;
                // Holds the client modulo for single-client letters or the group id for group
                // letters.
                sqc2.Parameters.Add("@stmp1", FbDbType.Text).Value = dane.ModuloLubIdGrupy;
                sqc2.Parameters.Add("@itmp2", FbDbType.BigInt).Value = dane.DlaKlientowEmailWyslij;
                sqc2.Parameters.Add("@itmp3", FbDbType.BigInt).Value = dane.PominKlientowCUI;
                sqc2.Parameters.Add("@itmp4", FbDbType.BigInt).Value = dane.UwzglednijWspolwlascicieli;
                sqc2.Parameters.Add("@stmp3", FbDbType.Text).Value = dane.NazwaPisma;

             
                sqc2.Parameters.Add("@stmp5", FbDbType.Text).Value = dane.TrescSMS;
                sqc2.Parameters.Add("@TRESCDODATKOWA9_ODPOWIEDZ", FbDbType.Text).Value = OpisUslugi;
                sqc2.Parameters.Add("@TRESCDODATKOWA0_ODPOWIEDZ", FbDbType.Text).Value = dane.Pomoc1;
                sqc2.Parameters.Add("@TRESCDODATKOWA1_ODPOWIEDZ", FbDbType.Text).Value = dane.Pomoc2;
                sqc2.Parameters.Add("@stmp6", FbDbType.Text).Value = dane.EmailTytul;
                sqc2.Parameters.Add("@poleBlob2", FbDbType.Text).Value = dane.EmailTresc;
                sqc2.Parameters.Add("@stmp", FbDbType.Text).Value = stmp;
                // A missing date is sent as a null parameter, so the dtmp columns stay empty
                // instead of getting a placeholder.
                if (!dane.SaldoNaKoniecDniaDzien.Equals(""))
                {
                    sqc2.Parameters.Add("@dtmp1", FbDbType.Date).Value = saldoKoniecDniaS;
                }
                else
                {
                    sqc2.Parameters.Add("@dtmp1", FbDbType.Date).Value = null;
                }

                if (!dane.DataPADDzien.Equals(""))
                {
                    sqc2.Parameters.Add("@dtmp2", FbDbType.Date).Value = padS;
                }
                else
                {
                    sqc2.Parameters.Add("@dtmp2", FbDbType.Date).Value = null;
                }


                if (!dane.HarmonogramDzien.Equals(""))
                {
                    sqc2.Parameters.Add("@dtmp3", FbDbType.Date).Value = harmonogramS;
                }
                else
                {
                    sqc2.Parameters.Add("@dtmp3", FbDbType.Date).Value = null;
                }

                // The requesting user comes from the "Login" claim and the caller's remote IP
                // address from the connection, which records who queued the task and from where.
                sqc2.Parameters.Add("@ktoWpisal", FbDbType.Text).Value = User.FindFirst("Login").Value;
                sqc2.Parameters.Add("@stmp4", FbDbType.Text).Value = HttpContext.Connection.RemoteIpAddress;



                // The modulo list taken from an uploaded file is stored whole in the blob column.
                sqc2.Parameters.Add("@poleBlob", FbDbType.Text).Value = dane.ListaModuloZPliku;

                FbParameter param = new FbParameter("id", FbDbType.BigInt)
                {
                    Direction = ParameterDirection.Output,
                };
                sqc2.Parameters.Add(param);
                sqc2.ExecuteNonQuery();
                // The output parameter holds the id produced by the returning clause.
                WynikF.Wynik1 = param.Value.ToString();
                connection.Close();

            
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                WynikF.Odpowiedz = "!";
                WynikF.Wynik1 = ex.ToString();
            }

            // On success Wynik1 returns the queued task ID, which the client can use to follow the
            // letter.
            return WynikF;
        }

        /// <summary>
        /// Saves an account-group name in konta_grupyN: dane.Id "-1" inserts a new row and returns
        /// its id in Wynik1, any other id renames that row and leaves Wynik1 empty.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZapiszZmianeN([FromBody] GrupaKontN dane)
        {
            WynikZapisania WynikF = new WynikZapisania
            {
                Odpowiedz = "OK",
                Wynik1 = "",
                Wynik2 = ""
            };


            try
            {
                using FbConnection connection = new FbConnection(PolaczenieFB);
                connection.Open();

                if (!dane.Id.Equals("-1"))
                {
                    // The update casts the name to 100 characters while the insert below casts it
                    // to 50, so the allowed length depends on the path.
                    FbCommand sqc = new FbCommand("update konta_grupyN set nazwa=cast(@nazwa as varchar(100) character set UTF8)  where id=@id", connection);

                    sqc.Parameters.Add("@nazwa", FbDbType.Text).Value = dane.Text;
                    // The id string goes into a BigInt parameter and is converted by the driver; a
                    // non-numeric id throws and is reported through the catch.
                    sqc.Parameters.Add("@id", FbDbType.BigInt).Value = dane.Id;

                    sqc.ExecuteNonQuery();
                    connection.Close();
                }
                else
                {
                    FbCommand sqc = new FbCommand("insert into konta_grupyN (nazwa) values (cast(@nazwa as varchar(50) character set UTF8)) returning id", connection);

                    sqc.Parameters.Add("@nazwa", FbDbType.Text).Value = dane.Text;

                    FbParameter param = new FbParameter("id", FbDbType.BigInt)
                    {
                        Direction = ParameterDirection.Output,
                    };
                    sqc.Parameters.Add(param);
                    sqc.ExecuteNonQuery();
                    // The new group's id comes back through the output parameter bound to the
                    // returning clause.
                    WynikF.Wynik1 = param.Value.ToString();
                    connection.Close();

                }
                
            }
            catch (Exception ex)
            {
                // The using declaration has already disposed the connection by the time this catch
                // runs.
                _log.LogInformation(ex.ToString());
                WynikF.Odpowiedz = "!";
                WynikF.Wynik1 = ex.ToString();
            }


            return WynikF;
        }
    }
}
