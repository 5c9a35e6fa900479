/*
 * Authenticated HTTP endpoints on ApiController that close tasks, delete blockade and e-mail
 * records, add a client e-mail address, and serve lookup lists and a client's CRM accounts from a
 * Firebird database. Each write action opens its own connection from PolaczenieFB, runs
 * parameterised statements, and reports through WynikZapisania: "OK" on success, or "!" with the
 * exception text in Wynik1, which is also logged through _log. Actions with several statements run
 * them in one transaction that is committed or rolled back as a unit. Single-statement actions run
 * without a transaction and close the connection in a finally. Lookup endpoints turn a table into
 * Id/Text pairs of WzornikWydruku, and PobierzKontaKlientaCRM groups accounts by type over a
 * read-only connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using DaldeZo.Wspolne;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.AspNetCore.Hosting;
using FirebirdSql.Data.Isql;
using Microsoft.AspNetCore.Authorization;

namespace DaldeZo.Controllers
{
    public partial class ApiController : Controller
    {
        /// <summary>
        /// Zamknięcie zadania podgrzanego
        /// </summary>
        /// <param name="id">Id zadania</param>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZamknijZadaniaUmowy([FromBody]string id)
        {
            // The response starts as success and only a caught exception changes it, so an id that
            // matches no row still returns OK.
            WynikZapisania wyn = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {
                //--------------------- START Update zadań do wysłania ----------------        
                FbConnection tFB = new FbConnection(PolaczenieFB);
                tFB.Open();
                // Both updates run in this one transaction, so the subtasks and the task itself
                // are closed together or not at all.
                FbTransaction t_fb = tFB.BeginTransaction();
                try
                {
                    //zapis w bazie danych
                    FbCommand cmd = new FbCommand("update wyciagi_zadania set Status=150, opis=cast(@Opis as varchar(500) character set utf8),  DATAWYKONANIA=@d where IDZADANIANADRZEDNEGO=@id", tFB);
                    cmd.Parameters.Add("@Opis", FbDbType.Text).Value = "Nastąpiło zamknięcie zadania przez Pracownika";
                    // One timestamp is taken and reused in both statements, so subtasks and task
                    // get the same DATAWYKONANIA.
                    DateTime d = DateTime.Now;
                    cmd.Parameters.Add("@d", FbDbType.Date).Value = d;
                    // id arrives as a string and is bound to a BigInt parameter. A value that is
                    // not a number fails when the statement runs, and the catch below then rolls
                    // back.
                    cmd.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    cmd.Transaction = t_fb;
                    cmd.ExecuteNonQuery();

                    // Applies the same status, description and date, this time to the row whose
                    // own id is the given one.
                    cmd = new FbCommand("update wyciagi_zadania set Status=150, opis=cast(@Opis as varchar(500) character set utf8), DATAWYKONANIA=@d where id=@id", tFB);
                    cmd.Parameters.Add("@Opis", FbDbType.Text).Value = "Nastąpiło zamknięcie zadania przez Pracownika";
                    cmd.Parameters.Add("@d", FbDbType.Date).Value = d;
                    cmd.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    cmd.Transaction = t_fb;
                    cmd.ExecuteNonQuery();

                    //zatwierdzenie transakcji FB
                    t_fb.Commit();
                    tFB.Close();
                    //--------------------- KONIEC Update zadań do wysłania ----------------        
                }
                catch (Exception ex)
                {
                    //wycofanie transakcji FB
                    t_fb.Rollback();
                    tFB.Close();
                    // Logging happens after rollback and close. If Rollback or Close throws, these
                    // lines are skipped and the outer catch records that error instead.
                    _log.LogInformation(ex.ToString());
                    wyn.Odpowiedz = "!";
                    wyn.Wynik1 = ex.ToString();
                }
            }
            catch (System.Exception ex)
            {
                // Covers failures before the transaction exists, such as opening the connection,
                // and errors thrown while rolling back.
                _log.LogInformation(ex.ToString());
                wyn.Odpowiedz = "!";
                wyn.Wynik1 = ex.ToString();
            }
            return wyn;
        }

        /// <summary>
        /// Deletes a header row from STIR20_Naglowki together with its blockades and all their
        /// accounts in one transaction. STIR20_Konta.ID_Naglowka is matched against both blockade
        /// ids and the header id, so accounts attached at either level are removed.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania UsunKlientaBlokady([FromBody]string id)
        {
            WynikZapisania wyn = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {   //zapis w bazie danych
                FbConnection tFB = new FbConnection(PolaczenieFB);
                tFB.Open();
                FbTransaction t_fb = tFB.BeginTransaction();
                try
                {
                    // Must run before the blockades are deleted. The subquery finds the header's
                    // blockade ids in Stir20_Blokady, and after the third statement it would find
                    // none and leave those accounts behind.
                    FbCommand cmd = new FbCommand("delete from STIR20_Konta where ID_Naglowka in (select id from Stir20_Blokady where id_naglowka=@id)", tFB);
                    cmd.Parameters.Add("@id", FbDbType.BigInt);
                    cmd.Parameters[0].Value = id;
                    cmd.Transaction = t_fb;
                    cmd.ExecuteNonQuery();

                    // Removes accounts that point straight at the header id rather than at one of
                    // its blockades.
                    cmd = new FbCommand("delete from STIR20_Konta where ID_Naglowka=@id", tFB);
                    cmd.Parameters.Add("@id", FbDbType.BigInt);
                    cmd.Parameters[0].Value = id;
                    cmd.Transaction = t_fb;
                    cmd.ExecuteNonQuery();

                    // Blockades are removed only after both account deletes, and the header comes
                    // last.
                    cmd = new FbCommand("delete from STIR20_Blokady where id_naglowka=@id", tFB);
                    cmd.Parameters.Add("@id", FbDbType.BigInt);
                    cmd.Parameters[0].Value = id;
                    cmd.Transaction = t_fb;
                    cmd.ExecuteNonQuery();

                    cmd = new FbCommand("delete from STIR20_Naglowki where ID=@id", tFB);
                    cmd.Parameters.Add("@id", FbDbType.BigInt);
                    cmd.Parameters[0].Value = id;
                    cmd.Transaction = t_fb;
                    cmd.ExecuteNonQuery();

                    //zatwierdzenie transakcji FB
                    t_fb.Commit();
                    tFB.Close();
                }
                catch (Exception ex)
                {
                    //wycofanie transakcji FB
                    t_fb.Rollback();
                    // The rollback undoes any of the four deletes that had already run, so a
                    // failure part way leaves the header and its children as they were.
                    tFB.Close();
                    _log.LogInformation(ex.ToString());
                    wyn.Odpowiedz = "!";
                    wyn.Wynik1 = ex.ToString();
                }
            }
            catch (System.Exception ex)
            {
                _log.LogInformation(ex.ToString());
                wyn.Odpowiedz = "!";
                wyn.Wynik1 = ex.ToString();
            }
            return wyn;
        }
        /// <summary>
        /// Deletes one blockade by its own id, together with the accounts whose ID_Naglowka holds
        /// that blockade id. The accounts go first, inside one transaction.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania UsunBlokade([FromBody]string id)
        {
            WynikZapisania wyn = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {   //zapis w bazie danych
                FbConnection tFB = new FbConnection(PolaczenieFB);
                tFB.Open();
                FbTransaction t_fb = tFB.BeginTransaction();
                try
                {                    
                    // Here the given id is a blockade id, matched against ID_Naglowka as in the
                    // subquery of UsunKlientaBlokady.
                    FbCommand cmd = new FbCommand("delete from STIR20_Konta where ID_Naglowka=@id", tFB);
                    cmd.Parameters.Add("@id", FbDbType.BigInt);
                    cmd.Parameters[0].Value = id;
                    cmd.Transaction = t_fb;
                    cmd.ExecuteNonQuery();

                    // The blockade row goes after its accounts. A failure here also rolls back the
                    // account delete.
                    cmd = new FbCommand("delete from STIR20_Blokady where id=@id", tFB);
                    cmd.Parameters.Add("@id", FbDbType.BigInt);
                    cmd.Parameters[0].Value = id;
                    cmd.Transaction = t_fb;
                    cmd.ExecuteNonQuery();

                    //zatwierdzenie transakcji FB
                    t_fb.Commit();
                    tFB.Close();
                }
                catch (Exception ex)
                {
                    //wycofanie transakcji FB
                    t_fb.Rollback();
                    tFB.Close();
                    _log.LogInformation(ex.ToString());
                    wyn.Odpowiedz = "!";
                    wyn.Wynik1 = ex.ToString();
                }
            }
            catch (System.Exception ex)
            {
                _log.LogInformation(ex.ToString());
                wyn.Odpowiedz = "!";
                wyn.Wynik1 = ex.ToString();
            }
            return wyn;
        }
        /// <summary>
        /// The shared response for write actions. Odpowiedz is "OK" or "!", Wynik1 holds either a
        /// new id or the exception text, and Wynik2 a second value where an action has one.
        /// </summary>
        public class WynikZapisania
        {
            public string Odpowiedz { get; set; }
            public string Wynik1 { get; set; }
            public string Wynik2 { get; set; }
        }
        /// <summary>
        /// Deletes a single account row by id without a transaction. The finally closes the
        /// connection whether or not the delete throws, and the outer catch then records the error.
        /// The affected count is not read, so a delete that matches no row still returns OK.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania UsunKontoBlokady([FromBody]string id)
        {
            WynikZapisania wyn = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {   //zapis w bazie danych
                FbConnection tFB = new FbConnection(PolaczenieFB);
                tFB.Open();
                try
                {
                    FbCommand cmd = new FbCommand("delete from STIR20_Konta where id=@id", tFB);
                    cmd.Parameters.Add("@id", FbDbType.BigInt);
                    cmd.Parameters[0].Value = id;
                    cmd.ExecuteNonQuery();
                }
                finally { tFB.Close(); }
            }
            catch (System.Exception ex)
            {
                _log.LogInformation(ex.ToString());
                wyn.Odpowiedz = "!";
                wyn.Wynik1 = ex.ToString();
            }
            return wyn;
        }
        /// <summary>
        /// Deletes one e-mail row using only email.Id from the posted body; the other fields play
        /// no part. A body without Id binds 0.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania UsunEmail([FromBody]EmailKlienta email)
        {
            WynikZapisania wyn = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {   //zapis w bazie danych
                FbConnection tFB = new FbConnection(PolaczenieFB);
                tFB.Open();
                try
                {
                    FbCommand cmd = new FbCommand("delete from wyciagi_email where id=@id", tFB);
                    cmd.Parameters.Add("@id", FbDbType.BigInt);
                    cmd.Parameters[0].Value = email.Id;
                    cmd.ExecuteNonQuery();
                }
                finally { tFB.Close(); }
            }
            catch (System.Exception ex)
            {
                _log.LogInformation(ex.ToString());
                wyn.Odpowiedz = "!";
                wyn.Wynik1 = ex.ToString();
            }
            return wyn;
        }
        /// <summary>
        /// Inserts an e-mail address for a client and account and returns the new row id as text in
        /// Wynik1. On failure, Wynik1 carries the exception text instead.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZapiszNowyEmail([FromBody]EmailKlienta email)
        {
            WynikZapisania wyn = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {   //zapis w bazie danych
                FbConnection tFB = new FbConnection(PolaczenieFB);
                tFB.Open();
                try
                {
                    // RETURNING id hands back the generated key, which is read through the output
                    // parameter added below.
                    FbCommand cmd = new FbCommand("insert into wyciagi_email (IDKlienta,adres_email, IDKonta, NRB) values (@IDKlienta,@adres,@IDKonta,@NRB) returning id", tFB);
                    cmd.Parameters.Add("@IDKlienta", FbDbType.BigInt);
                    cmd.Parameters.Add("@adres", FbDbType.Text);
                    cmd.Parameters.Add("@IDKonta", FbDbType.BigInt);
                    cmd.Parameters.Add("@NRB", FbDbType.Text);
                    // Values are set by position, so they must follow the order in which the four
                    // parameters were added: client, address, account, NRB.
                    cmd.Parameters[0].Value = email.IDKlienta;
                    cmd.Parameters[1].Value = email.Adres;
                    cmd.Parameters[2].Value = email.IDKonta;
                    cmd.Parameters[3].Value = email.NRB;
                    // The output parameter is added after the four inputs, and the provider fills
                    // it from the RETURNING clause when the statement executes.
                    FbParameter idreturn = new FbParameter("id", FbDbType.BigInt);
                    idreturn.Direction = System.Data.ParameterDirection.Output;
                    cmd.Parameters.Add(idreturn);
                    cmd.ExecuteNonQuery();
                    // For example, a new row with id 57 gives Wynik1 = "57" while Odpowiedz stays
                    // "OK".
                    wyn.Wynik1 = idreturn.Value.ToString();
                }
                finally { tFB.Close(); }
            }
            catch (System.Exception ex)
            {
                _log.LogInformation(ex.ToString());
                wyn.Odpowiedz = "!";
                wyn.Wynik1 = ex.ToString();
            }
            return wyn;
        }

        public class GrupaKontN
        {
            public string Id { get; set; }
            public string Text { get; set; }
        }
        public class GrupaKontD
        {
            public string Id { get; set; }
            public string IdN { get; set; }
            public string SzablonKonta { get; set; }
        }
        /// <summary>
        /// Every property is a string, including ids and flag-like fields, so numbers and flags
        /// travel as text in JSON.
        /// </summary>
        public class KlientWyciagow
        {
            public string ID { get; set; }
            public string Modulo { get; set; }
            public string Nazwa { get; set; }
            public string JednostkaBanku { get; set; }
            public string JednostkaBankuID { get; set; }
            public string Pesel { get; set; }
            public string NIP { get; set; }
            public string TelefonDomowy { get; set; }
            public string TelefonPraca { get; set; }
            public string TelefonKomorka { get; set; }
            public string EmailKartoteka { get; set; }
            public string TypKlienta { get; set; }
            public string FormaPrawna { get; set; }
            public string HasloPDF { get; set; }
            public string NieWysylajEmail { get; set; }
            public string FormatkaKlienta { get; set; }
            public string JestRecznieZmieniany { get; set; }
            public string AdresZamieszkania { get; set; }
            public string AdresKorespondencja { get; set; }
        }
        public class KontoKlienta
        {
            public string IdKonta { get; set; }
            public string NRB { get; set; }
            public string MKU { get; set; }
            public string Opiskonta { get; set; }
            public string Nazwawzornika { get; set; }
            public string TypWyciagu { get; set; }
            public string RodzajWysylki { get; set; }
            public string IdWzornika { get; set; }
            public string Waluta { get; set; }
            public string IdKontaWDefbank { get; set; }
            public string IdKlienta { get; set; }
            public string Mt940 { get; set; }
            public string Elix { get; set; }
        }
        /// <summary>
        /// The ids are int here, while the SQL binds them as BigInt. When the JSON body omits a
        /// field, the ints stay 0 and the strings null.
        /// </summary>
        public class EmailKlienta
        {
            public int Id { get; set; }
            public int IDKlienta { get; set; }
            public string Adres { get; set; }
            public int IDKonta { get; set; }
            public string NRB { get; set; }
        }

        /// <summary>
        /// Lists entries of CRM_OSOBYPROWADZACE sorted by full name, with IDKlientaWDefbank as Id
        /// and the name as Text. As in the other queries here, text columns are cast to UTF-8
        /// varchar before they are read.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<WzornikWydruku> PobierzOsobyProwadzace(string data)
        {
            List<WzornikWydruku> wzor = new List<WzornikWydruku>();
            using FbConnection tFB = new FbConnection(PolaczenieFB);
            tFB.Open();
            FbCommand cmd = new FbCommand("select IDKlientaWDefbank, cast(PelnaNazwa AS varchar(200) character SET UTF8) as NW from CRM_OSOBYPROWADZACE order by PelnaNazwa asc", tFB);
            FbDataReader ds = cmd.ExecuteReader();
            while (ds.Read())
            {
                // A NULL column becomes an empty string, since DBNull's ToString returns an empty
                // string.
                wzor.Add(new WzornikWydruku() { Id = ds.GetValue(0).ToString(), Text = ds.GetValue(1).ToString() });
            }
            // An exception in the query propagates to the framework; the using declaration
            // closes the connection either way.
            tFB.Close();
            return wzor.AsEnumerable();
        }

        /// <summary>
        /// Returns each distinct town from CRM_KLIENCI. The query yields no key for these, so Id is
        /// a running counter in read order.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<WzornikWydruku> PobierzMiejscowosciCRM(string data)
        {
            List<WzornikWydruku> wzor = new List<WzornikWydruku>();
            Int32 i = 0;
            using FbConnection tFB = new FbConnection(PolaczenieFB);
            tFB.Open();
            FbCommand cmd = new FbCommand("select distinct(cast(adk_miejscowosc as varchar(50) character SET UTF8)) from CRM_KLIENCI", tFB);
            FbDataReader ds = cmd.ExecuteReader();
            while (ds.Read())
            {
                // For example, rows "A", "B" and "C" give Ids "0", "1" and "2". With no ORDER BY,
                // the numbering follows the order the server returns, so an Id identifies a town
                // only within one response. A NULL town appears once, with empty Text.
                wzor.Add(new WzornikWydruku() { Id = i.ToString(), Text = ds.GetValue(0).ToString() });
                i++;
            }
            tFB.Close();
            return wzor.AsEnumerable();
        }

        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<WzornikWydruku> PobierzFormatkiKlienta(string data)
        {
            List<WzornikWydruku> wzor = new List<WzornikWydruku>();
            using FbConnection tFB = new FbConnection(PolaczenieFB);
            tFB.Open();
            FbCommand cmd = new FbCommand("select cast(opis AS varchar(50) character set utf8) as opis, nr from TYPFORMATKI", tFB);
            FbDataReader ds = cmd.ExecuteReader();
            while (ds.Read())
            {
                // The query's column order is opis, nr, so Id takes index 1 and Text takes index
                // 0.
                wzor.Add(new WzornikWydruku() { Id = ds.GetValue(1).ToString(), Text = ds.GetValue(0).ToString() });
            }
            tFB.Close();
            return wzor.AsEnumerable();
        }
        /// <summary>
        /// Unlike the other lookups here, errors are logged and swallowed: the caller gets the rows
        /// read so far, or an empty list, instead of an error response.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<WzornikWydruku> PobierzZgody(string data)
        {
            List<WzornikWydruku> wzor = new List<WzornikWydruku>();
            try
            {
                FbConnection tFB = new FbConnection(PolaczenieFB);
                tFB.Open();
                try
                {
                    FbCommand cmd = new FbCommand("select cast(kod_zgody AS varchar(6) character set utf8) as kz, cast(opis_zgody as varchar(200) character set utf8) as oz  from crm_slownikzgod", tFB);
                    FbDataReader ds = cmd.ExecuteReader();
                    while (ds.Read())
                    {
                        // Id is the consent code alone, and Text puts the code before the
                        // description; for example, code "A1" with description "X" gives "A1 - X".
                        wzor.Add(new WzornikWydruku() { Id = ds.GetValue(0).ToString(), Text = ds.GetValue(0).ToString() + " - " + ds.GetValue(1).ToString() });
                    }
                }//try
                finally
                {
                    tFB.Close();
                }//finally
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
            }
            return wzor.AsEnumerable();
        }

        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<WzornikWydruku> PobierzJednostkiBanku(string data)
        {
            List<WzornikWydruku> wzor = new List<WzornikWydruku>();
            using FbConnection tFB = new FbConnection(PolaczenieFB);
            tFB.Open();
            // NumerJednostki>0 leaves out units numbered zero or below.
            FbCommand cmd = new FbCommand("select NumerJednostki, cast(Nazwa AS varchar(100) character SET UTF8) as NW from JednostkiBanku where NumerJednostki>0", tFB);
            FbDataReader ds = cmd.ExecuteReader();
            while (ds.Read())
            {
                wzor.Add(new WzornikWydruku() { Id = ds.GetValue(0).ToString(), Text = ds.GetValue(1).ToString() });
            }
            tFB.Close();
            return wzor.AsEnumerable();
        }

        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<WzornikWydruku> PobierzSzablonyKont(string data)
        {
            List<WzornikWydruku> wzor = new List<WzornikWydruku>();
            using FbConnection tFB = new FbConnection(PolaczenieFB);
            tFB.Open();
            // Sorted by template text, with CRM_SZABLONYKONT.id as Id.
            FbCommand cmd = new FbCommand("select id, cast(SZABLONKONTA AS varchar(50) character SET UTF8) from CRM_SZABLONYKONT order by SZABLONKONTA asc ", tFB);
            FbDataReader ds = cmd.ExecuteReader();
            while (ds.Read())
            {
                wzor.Add(new WzornikWydruku() { Id = ds.GetValue(0).ToString(), Text = ds.GetValue(1).ToString() });
            }
            tFB.Close();
            return wzor.AsEnumerable();
        }

        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<WzornikWydruku> PobierzWzornikiWydruku(string data)
        {
            List<WzornikWydruku> wzor = new List<WzornikWydruku>();
            using FbConnection tFB = new FbConnection(PolaczenieFB);
            tFB.Open();
            // Only rows with zaakceptowany=1 and typ=0 are listed, sorted by name.
            FbCommand cmd = new FbCommand("select id, cast(NazwaWzornika AS varchar(100) character SET UTF8) as NW from wyciagi_wzornikiN  where zaakceptowany=1 and typ=0  order by NazwaWzornika asc", tFB);
            FbDataReader ds = cmd.ExecuteReader();
            while (ds.Read())
            {
                wzor.Add(new WzornikWydruku() { Id = ds.GetValue(0).ToString(), Text = ds.GetValue(1).ToString() });
            }
            tFB.Close();
            return wzor.AsEnumerable();
        }
        /// <summary>
        /// Id/Text pair returned by every lookup endpoint in this file. Id holds a database key, a
        /// code, or, in PobierzMiejscowosciCRM, a counter.
        /// </summary>
        public class WzornikWydruku
        {
            public string Id { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Finds every account in CRM_KONTA owned by a client to whom the given id is linked
        /// through crm_wlascicieleipozostali, labels the link type, and sorts each account into
        /// KontaKr, KontaDep or KontaRB by TypKonta. Any error, or any account whose type is not 1,
        /// 2 or 3, makes the whole response null.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public KontaKlientaCRM PobierzKontaKlientaCRM(string id, string data)
        {
            // Returns null when none of the user's identities is authenticated.
            if (!this.User.Identities.Any(u => u.IsAuthenticated))
                return null;
            KontaKlientaCRM konta = new KontaKlientaCRM();
            try
            {
                // The logged string is rebuilt with the password replaced by "***", then
                // READONLY=YES is appended to match the connection actually opened.
                _log.LogInformation("Lancuch połaczenia do FB: " + new FbConnectionStringBuilder(this.PolaczenieFB) { Password = "***" }.ConnectionString + "; READONLY=YES");
                FbConnection tFBDR = new FbConnection(this.PolaczenieFB + "; READONLY=YES");
                tFBDR.Open();
                try
                {
                    // The outer WHERE picks the accounts of every main client to whom @id is
                    // linked. The correlated subquery in column 9 then reads that link's
                    // typ_powiazania for each account.
                    string zapytanie = @"Select 
                                        a.TypKonta, 
                                        a.NRB, a.mku, 
                                        a.waluta, 
                                        a.saldo, 
                                        cast(a.OPISKONTA as varchar(200) character set utf8) as ok, 
                                        a.zamkniete, a.DATAOTWARCIA, a.DATAKONCA, (select w.typ_powiazania from crm_wlascicieleipozostali w where w.idklientawdefbank_glowny = a.idklientawdefbank and w.idklientawdefbank_powiazany=@id)
                                        from CRM_KONTA a where IDKLIENTAWDEFBANK in (select crm_wlascicieleipozostali.idklientawdefbank_glowny from crm_wlascicieleipozostali where crm_wlascicieleipozostali.idklientawdefbank_powiazany=@id)";
                    FbCommand com = new FbCommand(zapytanie, tFBDR);
                    // One parameter serves both occurrences of @id in the query.
                    com.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    FbDataReader ds = com.ExecuteReader();
                    while (ds.Read())
                    {
                        var kclient = new KontoKlientaCRM();
                        kclient.Nrb = ds.GetString(1);
                        // When NRB is an empty string the MKU column is used instead, so an
                        // account without an NRB still shows a number.
                        if (kclient.Nrb.Equals(""))
                            kclient.Nrb = ds.GetString(2);
                        kclient.Waluta = ds.GetString(3);
                        kclient.Saldo = ds.GetDouble(4);
                        kclient.Opis = ds.GetString(5);
                        // Active when zamkniete equals 0; any other value marks the account
                        // closed.
                        kclient.Czynne = ds.GetInt64(6) == 0;
                        // Both dates become dd.MM.yyyy text with a two-digit day and month.
                        kclient.DataOtwarcia = ds.GetDateTime(7).ToString("dd.MM.yyyy");
                        kclient.DataZamkniecia = ds.GetDateTime(8).ToString("dd.MM.yyyy");
                        // Link types 0 to 3 map to fixed labels. A NULL here makes GetInt64 throw,
                        // which the outer catch turns into a null response.
                        switch (ds.GetInt64(9))
                        {
                            case 0:
                                kclient.Powiazanie = "Właściciel Modulo";
                                break;
                            case 1:
                                kclient.Powiazanie = "Właściciel";
                                break;
                            case 2:
                                kclient.Powiazanie = "Współwłaściciel";
                                break;
                            case 3:
                                kclient.Powiazanie = "Pełnomocnik";
                                break;
                            default:
                                // For an unlisted type such as 7, the label carries that raw value
                                // in parentheses.
                                kclient.Powiazanie = "Nieznane (" + ds.GetString(9) + ")";
                                break;
                        }

                        // The account is fully built before this point, and TypKonta only chooses
                        // which list receives it.
                        switch (ds.GetInt64(0))
                        {
                            case 1:
                                konta.KontaKr.Add(kclient);
                                break;
                            case 2:
                                konta.KontaDep.Add(kclient);
                                break;
                            case 3:
                                konta.KontaRB.Add(kclient);
                                break;
                            default:
                                // An unknown account type abandons the whole result, including
                                // accounts already added. The finally still closes the connection.
                                return null;
                        }
                    }
                }//try
                finally
                {
                    tFBDR.Close();
                }//finally

            }
            catch (System.Exception ex)
            {
                // The error is logged and the caller gets null, the same as for an unknown account
                // type.
                _log.LogInformation(ex.ToString());
                return null;
            }
            return konta;
        }
    }
}
