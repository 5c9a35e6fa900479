/*
 * Handles authorized POST requests that either queue background work as rows in the Firebird table
 * Wyciagi_Zadania or save account rows in STIR20_Konta, and answers each with a WynikZapisania.
 * Each action opens its own FbConnection from PolaczenieFB, runs parameterized commands and reads
 * each generated key through a RETURNING id output parameter. On success Odpowiedz is "OK" and
 * Wynik1 usually carries the new row id. On failure the exception is logged, Odpowiedz is "!" and
 * Wynik1 carries the exception text. WygenerujWyciag writes two linked task rows in one
 * transaction, and ZapiszParametryCRM hands its work to ZapiszParametrBazy.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Novell.Directory.Ldap;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.AspNetCore.Http;
using DaldeZo.Wspolne;
using Microsoft.Extensions.Logging;
using System.Data;
using System.Security.Claims;

namespace DaldeZo.Controllers
{
    using Microsoft.AspNetCore.Authorization;

    public partial class ApiController : Controller
    {
        /// <summary>
        /// Queues a task of type 371 that carries the modulo in stmp1 and in its description.
        /// Wynik1 returns the new task id, and Wynik2 returns the same waiting-status text that is
        /// stored in Opis.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ImportujKlientaBlokady([FromBody] string modulo)
        {
            WynikZapisania odp = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            string ID = "";
            try
            {
                // The outer try catches failures in building or opening the connection before any
                // command runs. The inner try handles command failures and closes the connection
                // itself before returning.
                FbConnection FDB = new FbConnection(PolaczenieFB);
                FDB.Open();
                try
                {
                    FbCommand zap = new FbCommand("insert into Wyciagi_Zadania (TypZadania,iTmp1,Opis,stmp1,OpisZadania) values  (@TypZadania,@iTmp1,cast(@Opis as varchar(500) character set UTF8),@stmp1, cast(@OpisZadania as varchar(500) character set utf8) ) returning id", FDB);
                    zap.Parameters.Add("@TypZadania", FbDbType.Integer).Value =371;
                    zap.Parameters.Add("@iTmp1", FbDbType.Integer).Value = 0;
                    zap.Parameters.Add("@Opis", FbDbType.Text).Value = "Czekam na uruchomienie zadania";
                    zap.Parameters.Add("@OpisZadania", FbDbType.Text).Value = "Pobierz Klienta Blokad o modulo: " + modulo;
                    zap.Parameters.Add("@stmp1", FbDbType.Text).Value = modulo;

                    // The value from the SQL RETURNING id clause arrives in this output parameter
                    // once ExecuteNonQuery completes. Its value becomes the task id reported to
                    // the caller.
                    var p2 = new FbParameter("id", FbDbType.Integer) { Direction = ParameterDirection.Output };
                    zap.Parameters.Add(p2);
                    zap.ExecuteNonQuery();
                    ID = p2.Value.ToString();

                    odp.Odpowiedz = "OK";
                    odp.Wynik1 = ID;
                    odp.Wynik2 = "Czekam na uruchomienie zadania";
                    FDB.Close();
                }
                catch (Exception ex)
                {
                    _log.LogInformation(ex.ToString());
                    odp.Odpowiedz = "!";
                    odp.Wynik1 = ex.ToString();
                    FDB.Close();
                    return odp;
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                odp.Odpowiedz = "!";
                odp.Wynik1 = ex.ToString();
                return odp;
            }   
            return odp;
        }

        /// <summary>
        /// Queues a client-download task whose TypZadania is the caller's Typ. Only Typ "1" and Typ
        /// "11" bind OpisZadania, itmp and stmp1.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ImportujKlienta([FromBody] ImportKlienta dane)
        {
            WynikZapisania odp = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            string ID = "";
            string nrb = "";
            string nrbWWybranyFormacie = "";
            try
            {
                FbConnection FDB = new FbConnection(PolaczenieFB);
                FDB.Open();
                try
                {
                    FbCommand zap = new FbCommand("insert into Wyciagi_Zadania (TypZadania,iTmp1,Opis,stmp1,OpisZadania) values  (@TypZadania,@itmp,cast(@Opis as varchar(500) character set UTF8),@stmp1, cast(@OpisZadania as varchar(500) character set utf8) ) returning id", FDB);
                    zap.Parameters.Add("@TypZadania", FbDbType.Integer).Value = dane.Typ;
                    zap.Parameters.Add("@Opis", FbDbType.Text).Value = "Wygenerowałem żądanie pobrania danych Klienta";
                    // For Typ "1", Opcja is a numeric modulo that is parsed into itmp, and stmp1
                    // is left empty. A non-numeric Opcja throws FormatException, which ends in the
                    // "!" reply.
                    if (dane.Typ.Equals("1"))
                    {
                        zap.Parameters.Add("@OpisZadania", FbDbType.Text).Value = "Pobierz konta Klienta o modulo: " + dane.Opcja;
                        zap.Parameters.Add("@itmp", FbDbType.Integer).Value = long.Parse(dane.Opcja);
                        zap.Parameters.Add("@stmp1", FbDbType.Text).Value = "";
                    }

                    if (dane.Typ.Equals("11"))
                    {
                        nrb = dane.Opcja;

                        // An account number containing a dash is stored exactly as given, and the
                        // formatted part of the description stays empty. Otherwise the spaces are
                        // stripped and a grouped copy is built for the description only, while
                        // stmp1 keeps the compact form.
                        if (nrb.IndexOf("-") < 0)
                        {
                            nrb = nrb.Replace(" ", "");
                            // Spaces are inserted from the rightmost position leftward so that
                            // earlier offsets do not shift. For example, 26 digits
                            // 12345678901234567890123456 become "12 3456 7890 1234 5678 9012
                            // 3456". Fewer than 22 characters makes Insert throw, which ends in
                            // the "!" reply.
                            nrbWWybranyFormacie = nrb.Insert(22, " ").Insert(18, " ").Insert(14, " ").Insert(10, " ").Insert(6, " ").Insert(2, " ");
                        }

                        zap.Parameters.Add("@OpisZadania", FbDbType.Text).Value = "Pobierz konta Klienta: " + nrbWWybranyFormacie;
                        zap.Parameters.Add("@itmp", FbDbType.Integer).Value = 0;
                        zap.Parameters.Add("@stmp1", FbDbType.Text).Value = nrb;
                    }

                    var p2 = new FbParameter("id", FbDbType.Integer) { Direction = ParameterDirection.Output };
                    zap.Parameters.Add(p2);
                    zap.ExecuteNonQuery();
                    ID = p2.Value.ToString();

                    odp.Odpowiedz = "OK";
                    odp.Wynik1 = ID;
                    FDB.Close();
                }
                catch (Exception ex)
                {
                    _log.LogInformation(ex.ToString());
                    odp.Odpowiedz = "!";
                    odp.Wynik1 = ex.ToString();
                    FDB.Close();
                    return odp;
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                odp.Odpowiedz = "!";
                odp.Wynik1 = ex.ToString();
                return odp;
            }   
            return odp;
        }

        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZapiszParametryCRM([FromBody] DaneAdministracyjneCRM dane)
        {
            // Passes the Konta value under the key "CRM_Konta" and returns whatever
            // ZapiszParametrBazy reports.
            return ZapiszParametrBazy("CRM_Konta", dane.Konta);
        }

        /// <summary>
        /// Queues a statement download task (type 2) and a generation task (type 17) that points
        /// back at it. Both rows are written in one transaction. Wynik1 returns the id of the
        /// generation task.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania WygenerujWyciag([FromBody] GenerujWyciag dane)
        {
            WynikZapisania odp = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };

            // Dates and numbers are parsed before the try block. A malformed or impossible value,
            // such as month 13, throws out of the action instead of producing a "!" reply.
            DateTime dataOd = new DateTime(int.Parse(dane.RokOd), int.Parse(dane.MiesiacOd), int.Parse(dane.DzienOd));
            // dataDo starts equal to dataOd and is rebuilt in each typWydruku branch. A typWydruku
            // outside 1 to 4 keeps this value, period 0 and empty descriptions.
            DateTime dataDo = new DateTime(int.Parse(dane.RokOd), int.Parse(dane.MiesiacOd), int.Parse(dane.DzienOd));

            int typWydruku = int.Parse(dane.TypWydruku);
            int period = 0;
            int formatWysylki = int.Parse(dane.FormaWysylki);

            string nrb = dane.Nrb;
            string ID = dane.IdKonta;
            string IDKlienta = dane.IdKlienta;
            string idDefBank = dane.IdKontaWDefbank;
            string Opis = "";
            string OpisZad = "";
            string iDNadrzednego = "";
            string ID_wzornika_opt = "0";

            // Type 1 covers a single day, so the range starts and ends on the same date, with
            // period 0.
            if (typWydruku == 1)
            {
                period = 0;
                dataDo = new DateTime(int.Parse(dane.RokOd), int.Parse(dane.MiesiacOd), int.Parse(dane.DzienOd));
                Opis = "Pobierz operacje za dzień " + dataOd.ToShortDateString();
                OpisZad = "Dla konta " + dane.Nrb + " pobierz operacje za dzień " + dataOd.ToShortDateString();
            }

            if (typWydruku == 2)
            {
                period = 1;
                dataDo = new DateTime(int.Parse(dane.RokOd), int.Parse(dane.MiesiacOd), int.Parse(dane.DzienOd));
                // The end date is one month later minus one day. A start on 15 January gives 14
                // February, and a start on the 1st gives the last day of that month.
                dataDo = dataDo.AddMonths(1).AddDays(-1);
                Opis = "Pobierz operacje za miesiąc " + dane.MiesiacOd + "." + dane.RokOd + " (" + dataOd.ToShortDateString() + "-" + dataDo.ToShortDateString() + ")";
                OpisZad = "Dla konta " + nrb + " pobierz operacje za miesiąc " + dane.MiesiacOd + "." + dane.RokOd;
            }

            if (typWydruku == 3)
            {
                period = 3;
                dataDo = new DateTime(int.Parse(dane.RokOd), int.Parse(dane.MiesiacOd), int.Parse(dane.DzienOd));
                // The end date is one year later minus one day. A start on 1 March ends on the
                // last day of February in the following year.
                dataDo = dataDo.AddYears(1).AddDays(-1);
                Opis = "Pobierz operacje za rok " + dane.RokOd + " (" + dataOd.ToShortDateString() + "-" + dataDo.ToShortDateString() + ")";
                OpisZad = "Dla konta " + nrb + " pobierz operacje za rok " + dane.RokOd;
            }

            // Type 4 is the only branch that reads the Do fields for the end date, and the only
            // one that passes the caller's template id. The other types send "0".
            if (typWydruku == 4)
            {
                period = 11;
                dataDo = new DateTime(int.Parse(dane.RokDo), int.Parse(dane.MiesiacDo), int.Parse(dane.DzienDo));
                Opis = "Pobierz operacje za okres " + dataOd.ToShortDateString() + "-" + dataDo.ToShortDateString() ;
                OpisZad = "Dla konta " + nrb + " pobierz operacje za okres " + dataOd.ToShortDateString() + "-" + dataDo.ToShortDateString();
                ID_wzornika_opt = dane.IdWzornika;
            }

            if (nrb.IndexOf("-") < 0)
            {
                nrb = nrb.Replace(" ", "");
            }
             

            try
            {
                FbConnection FDB = new FbConnection(PolaczenieFB);
                FDB.Open();
                FbTransaction transakcja = FDB.BeginTransaction(); //zadanie pobrania i zadanie generacji zapisują się razem albo wcale
                try
                {
                    // The download task row stores the account id, date range, period code,
                    // delivery format, currency and account description. stmp joins DaneMinimalne
                    // and InneIDKontaWdefbank with "|".
                    FbCommand zap = new FbCommand("insert into Wyciagi_Zadania (TypZadania, iTmp1, dTmp1, dTmp2, stmp, itmp2, stmp1,itmp3,itmp4,Opis,stmp2,stmp3,OpisZadania,KtoWpisal,stmp5) values (2,@itmp1,@dtmp1,@dtmp2,cast(@stmp as varchar(100) character set UTF8),@itmp2,@stmp1,@itmp3,@itmp4,cast(@opis as varchar(500) character set UTF8) ,@stmp2,cast(@stmp3 as varchar(100) character set UTF8) ,cast(@OpisZadania as varchar(500) character set UTF8),cast(@KtoWpisal as varchar(50) character set utf8) ,@stmp5) returning id", FDB, transakcja);
                    zap.Parameters.Add("@itmp1", FbDbType.Integer).Value = ID;
                    zap.Parameters.Add("@dtmp1", FbDbType.Date).Value = dataOd;
                    zap.Parameters.Add("@dtmp2", FbDbType.Date).Value = dataDo;
                    zap.Parameters.Add("@stmp", FbDbType.Text).Value = dane.DaneMinimalne + "|" + dane.InneIDKontaWdefbank;
                    zap.Parameters.Add("@itmp2", FbDbType.SmallInt).Value = period;
                    zap.Parameters.Add("@stmp1", FbDbType.Text).Value = idDefBank;
                    zap.Parameters.Add("@itmp3", FbDbType.Integer).Value = IDKlienta;
                    zap.Parameters.Add("@itmp4", FbDbType.SmallInt).Value = formatWysylki;
                    zap.Parameters.Add("@stmp2", FbDbType.Text).Value = dane.Waluta;
                    zap.Parameters.Add("@stmp3", FbDbType.Text).Value = dane.OpisKonta;
                    // A request without a Login claim throws here. The finally block closes the
                    // connection, the transaction is not committed, and the outer catch reports
                    // "!".
                    zap.Parameters.Add("@KtoWpisal", FbDbType.Text).Value = User.FindFirst("Login").Value;
                    zap.Parameters.Add("@opis", FbDbType.Text).Value = Opis;
                    zap.Parameters.Add("@OpisZadania", FbDbType.Text).Value = OpisZad;
                    zap.Parameters.Add("@stmp5", FbDbType.Text).Value = ID_wzornika_opt;

                    var p2 = new FbParameter("id", FbDbType.Integer) { Direction = ParameterDirection.Output };
                    zap.Parameters.Add(p2);
                    zap.ExecuteNonQuery();
                    iDNadrzednego = p2.Value.ToString();

                    // The download task becomes its own parent by storing its own id in
                    // IDZadaniaNadrzednego. The generation task inserted below points to the same
                    // id through SPRAWDZIDZADANIANADRZEDNEGO.
                    FbCommand ZapIDnadrz = new FbCommand("update wyciagi_zadania set IDZadaniaNadrzednego=@id where ID=@id", FDB, transakcja);
                    ZapIDnadrz.Parameters.Add("@id", FbDbType.Integer).Value = iDNadrzednego;
                    ZapIDnadrz.ExecuteNonQuery();

                    // OpisZad is reused from here on. It now describes the generation task, built
                    // from dane.Nrb as sent by the caller.
                    if (typWydruku == 1)
                    {
                        
                        OpisZad = "Dla konta " + dane.Nrb + " wygeneruj wyciąg za dzień " + dataOd.ToShortDateString();
                    }

                    if (typWydruku == 2)
                    {
                        OpisZad = "Dla konta " + dane.Nrb + " wygeneruj wyciąg za miesiąc " + dane.MiesiacOd + "." + dane.RokOd;
                    }

                    if (typWydruku == 3)
                    {

                        OpisZad = "Dla konta " + dane.Nrb + " wygeneruj wyciąg za rok " + dane.RokOd;
                    }

                    if (typWydruku == 4)
                    {

                        OpisZad = "Dla konta " + dane.Nrb + " wygeneruj wyciąg za okres " + dataOd.ToShortDateString() + " - " + dataDo.ToShortDateString();
                    }

                    // The generation row carries the same period code and template id as the
                    // download row, plus the caller's WyslijEmail flag in itmp2.
                    FbCommand zap2 = new FbCommand("insert into Wyciagi_Zadania (TypZadania,Opis,OpisZadania,KtoWpisal, SPRAWDZIDZADANIANADRZEDNEGO,itmp1,itmp2,itmp3) values ( 17,@opis,cast(@opiszadania as varchar(500) character set UTF8),cast(@KtoWpisal as varchar(50) character set utf8),@SPRAWDZIDZADANIANADRZEDNEGO,@itmp1,@itmp2,@itmp3) returning id", FDB, transakcja);
                    zap2.Parameters.Add("@itmp2", FbDbType.SmallInt).Value = dane.WyslijEmail;
                    zap2.Parameters.Add("@SPRAWDZIDZADANIANADRZEDNEGO", FbDbType.Integer).Value = iDNadrzednego;
                    zap2.Parameters.Add("@itmp1", FbDbType.SmallInt).Value = period;
                    zap2.Parameters.Add("@opis", FbDbType.Text).Value = "Czekam na uruchomienie zadania";
                    zap2.Parameters.Add("@opiszadania", FbDbType.Text).Value = OpisZad;
                    zap2.Parameters.Add("@itmp3", FbDbType.Integer).Value = ID_wzornika_opt;
                    zap2.Parameters.Add("@ktoWpisal", FbDbType.Text).Value = User.FindFirst("Login").Value;

                    var p3 = new FbParameter("id", FbDbType.Integer) { Direction = ParameterDirection.Output };
                    zap2.Parameters.Add(p3);
                    zap2.ExecuteNonQuery();
                    // The commit happens only after both inserts succeed. The reply then carries
                    // the generation task id from p3, not the download task id.
                    transakcja.Commit();
                    odp.Odpowiedz = "OK";
                    odp.Wynik1 = p3.Value.ToString();
                    


                }
                finally
                {
                    // The connection is closed even when an insert fails, which rolls back both tasks;
                    // the outer catch then turns the exception into a "!" reply.
                    FDB.Close();
                }
            }

            catch (Exception ex)
            {
                // This catch also receives exceptions from Open, BeginTransaction and either
                // insert, after the finally block has run.
                _log.LogInformation(ex.ToString());
                odp.Odpowiedz = "!";
                odp.Wynik1 = ex.ToString();
            }

            return odp;
        }

        /// <summary>
        /// An Id of "-1" inserts a new account under header Id_naglowka with an empty
        /// id_konta_defbank, and returns the new id in Wynik1. Any other Id is parsed as a row key
        /// and only that row's Konto is updated, leaving Wynik1 empty.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZapiszKontoBlokady([FromBody] KontoDanejBlokady dane)
        {
            WynikZapisania odp = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            
            try
            {
                FbConnection FDB = new FbConnection(PolaczenieFB);
                FDB.Open();
                // p2 is created outside the branches so the insert path can read it after
                // execution. It is attached to the command only when inserting.
                var p2 = new FbParameter("id", FbDbType.Integer) { Direction = ParameterDirection.Output };
                try
                {
                    string kom = "";
                    if (!dane.Id.Equals("-1"))
                    {
                        kom = "update STIR20_Konta  set Konto=(cast(@konto as varchar(50) character set UTF8)) where id=@ID ";
                    }
                    else
                    {
                        kom = "insert into STIR20_Konta (konto, id_naglowka,id_konta_defbank) values  ((cast(@konto as varchar(50) character set UTF8)),@id_naglowka,@id_konta_defbank) returning ID";
                    }

                    FbCommand zap = new FbCommand(kom, FDB);
                    // All spaces are removed before saving, so "12 3456" is stored as "123456". A
                    // null Konto throws and ends in the "!" reply.
                    zap.Parameters.Add("@konto", FbDbType.Text).Value = dane.Konto.Replace(" ", "");
                    if (!dane.Id.Equals("-1"))
                    {
                        zap.Parameters.Add("@ID", FbDbType.Integer).Value = long.Parse(dane.Id);
                    }
                    else
                    {
                        zap.Parameters.Add("@id_konta_defbank", FbDbType.Text).Value = "";
                        zap.Parameters.Add("@id_naglowka", FbDbType.Integer).Value = long.Parse(dane.Id_naglowka);
                        zap.Parameters.Add(p2);
                    }

                    zap.ExecuteNonQuery();
                    // Only the insert statement has a RETURNING clause, so p2 holds a value only
                    // on this path.
                    if (dane.Id.Equals("-1"))
                    {
                        odp.Wynik1 = p2.Value.ToString();
                    }
                    FDB.Close();
                }
                catch (Exception ex)
                {
                    FDB.Close();
                    _log.LogInformation(ex.ToString());
                    odp.Odpowiedz = "!";
                    odp.Wynik1 = ex.ToString();
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                odp.Odpowiedz = "!";
                odp.Wynik1 = ex.ToString();
            }
            return odp;
        }
    }
}
