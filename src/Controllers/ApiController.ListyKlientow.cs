/*
 * Serves client lists from a Firebird database as authenticated API actions.
 * PobierzListePelnychKlientowCRM returns clients in batches ordered by IDKlientaWDefbank. It
 * attaches consents and accounts picked from the shared lists _wszystkieZgodyKlientowCRM and
 * _wszystkieKontaKlientowCRM, which CRM_PobierzWszystkieZgody and CRM_PobierzWszystkieKonta also
 * clear, reload and return. ListaKlientowCRM returns every client sorted by name and fetches each
 * client's consents with a query of its own. ListaKlientowWyciagow reads Wyciagi_Klienci with an
 * optional filter chosen by the akcja route value. The three actions that query directly open
 * their own connection and close it in a finally block, and every action logs any exception and
 * answers null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Authorization;
using DaldeZo.Wspolne;

namespace DaldeZo.Controllers
{
    public partial class ApiController : Controller
    {
        /// <summary>
        /// Returns one batch of full client records, or all of them when PobierzWszystkich is set.
        /// Paging is keyset based: rows come in ascending IDKlientaWDefbank order, only ids above
        /// WiekszyOdIDKWD are read, and the last id read is returned as OstatniIDKlientaWDefbank
        /// for the caller to send back. For example, with IlePobracWPaczce 100 and WiekszyOdIDKWD
        /// 0, the first 100 clients come back. If the last of them has id 5120, the next call sends
        /// 5120 and gets the following 100.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public CRM_PelnaListaKlientow PobierzListePelnychKlientowCRM([FromBody] CRM_ParametryPobraniaKlientow parametry)
        {
            // Returns null when no identity of the user is authenticated, and ASP.NET Core sends a
            // null object result as 204 No Content. The same check opens every action in this
            // class part.
            if (!this.User.Identities.Any(u => u.IsAuthenticated))
            {
                return null;
            }

            // Filled in stages: OpisFiltru first, then LacznaIloscKlientow on the first page of a
            // paged read, then one entry per row read.
            CRM_PelnaListaKlientow pelnaListaKlientow = new CRM_PelnaListaKlientow();

            try
            {
                // Logs a masked form of the connection string, so the real PolaczenieFB value is
                // not written here.
                _log.LogInformation("Lancuch połaczenia do FB: ***; READONLY=YES");
                // Appending READONLY=YES opens the connection read-only, and this action issues
                // only select statements.
                FbConnection Połączenie = new FbConnection(PolaczenieFB + "; READONLY=YES");

                Połączenie.Open();

                try
                {
                    // One command serves both the optional count and the main select, which is why
                    // its parameters are cleared between them.
                    FbCommand Komenda = new FbCommand("", Połączenie);

                    // Builds a readable filter description from the flags. Example:
                    // PobierzWszystkich true, PobierzZgody false and PobierzKonta true give
                    // "Wszyscy Klienci, Zgody Marketingowe: Nie, Rachunki: Tak". With
                    // PobierzWszystkich false the text starts at "Zgody Marketingowe: ..." with no
                    // leading comma.
                    pelnaListaKlientow.OpisFiltru = "";
                    if (parametry.PobierzWszystkich)
                    {
                        pelnaListaKlientow.OpisFiltru = "Wszyscy Klienci";
                    }
                    if (parametry.PobierzZgody)
                    {
                        if (!pelnaListaKlientow.OpisFiltru.Equals(""))
                        {
                            pelnaListaKlientow.OpisFiltru += ", ";
                        }
                        pelnaListaKlientow.OpisFiltru += "Zgody Marketingowe: Tak";
                    }
                    else
                    {
                        if (!pelnaListaKlientow.OpisFiltru.Equals(""))
                        {
                            pelnaListaKlientow.OpisFiltru += ", ";
                        }
                        pelnaListaKlientow.OpisFiltru += "Zgody Marketingowe: Nie";
                    }

                    // One of the two consent texts is appended in every case above, so the
                    // accounts part can start with ", " unconditionally.
                    if (parametry.PobierzKonta)
                    {
                        pelnaListaKlientow.OpisFiltru += ", Rachunki: Tak";
                    }
                    else
                    {
                        pelnaListaKlientow.OpisFiltru += ", Rachunki: Nie";
                    }

                    // Consents and accounts are loaded into the shared lists before the main
                    // query, and each row later picks its own entries from them instead of
                    // querying per client.
                    if (parametry.PobierzZgody)
                    {
                        PobierzWszystkieZgodyKlientowCRM();
                    }

                    if (parametry.PobierzKonta)
                    {
                        PobierzWszystkieKontaKlientowCRM();
                    }

                    string zapytanie;

                    // The total count is taken only on the first page of a paged read, where
                    // WiekszyOdIDKWD is 0. Later pages leave LacznaIloscKlientow untouched, and a
                    // full read sets it after the loop instead.
                    if (!parametry.PobierzWszystkich && parametry.WiekszyOdIDKWD == 0)
                    {
                        //Policzenie wszystkich pozycji
                        zapytanie = "select count(*) from CRM_Klienci";
                        Komenda.Parameters.Clear();
                        Komenda.CommandText = zapytanie;
                        // count(*) yields a single row, so the loop assigns once; the reader is
                        // closed before the command runs its next query.
                        FbDataReader ReaderLICZ = Komenda.ExecuteReader();
                        while (ReaderLICZ.Read())
                        {
                            pelnaListaKlientow.LacznaIloscKlientow = ReaderLICZ.GetInt64(0);
                        }
                        ReaderLICZ.Close();
                        // Clearing again leaves the command without parameters for the main query,
                        // which adds its own id parameter only in paged mode.
                        Komenda.Parameters.Clear();
                    }

                    // In paged mode Firebird's FIRST n clause limits the batch size; a full read
                    // omits it.
                    zapytanie = "Select ";
                    if (!parametry.PobierzWszystkich)
                    {
                        zapytanie += " first " + parametry.IlePobracWPaczce + " ";
                    }
                    // The order of the select list fixes the indexes the reader uses below, so
                    // inserting a column shifts every later GetXxx index. coalesce turns column 20
                    // into an empty string when the client has no leading person, which is why it
                    // can be read with GetString.
                    zapytanie += @" a.modulo, /* 0 */ 
cast(a.Pelnanazwa AS varchar(500) character SET UTF8) as PN, /* 1 */ 
a.ID, /* 2 */ 
cast(Jednostkibanku.Nazwa as varchar(100) character set utf8) as NazwaJednostkiBanku, /* 3 */ 
a.PESEL_REGON, /* 4 */ 
a.nip, /* 5 */ 
a.telefon_1, /* 6 */ 
a.telefon_2, /* 7 */
a.fax, /*8*/ 
a.telefon_sms, /* 9 */
a.e_mail, /* 10 */
a.HasloJawne, /* 11 */
a.TypFormatki, /* 12 */
cast(a.adr_ulica as varchar(100) character set utf8) as au, /* 13 */
a.adr_kodpocztowy, /* 14 */
cast(a.adr_miejscowosc as varchar(50) character set utf8) as am, /* 15 */
cast(a.adk_ulica as varchar(100) character set utf8) as auk, /* 16 */
a.adk_kodpocztowy, /* 17 */
cast(a.adk_miejscowosc as varchar(50) character set utf8) as amk, /* 18 */
a.ma_dostep_WWW, /* 19 */ 

coalesce(cast(b.Pelnanazwa AS varchar(500) character SET UTF8), '') as PN1, /* 20 */
a.ma_dostep_www, /* 21 */ 
a.OSOBA_PROWADZACA_KLIENTA as id_osobyProwadzacej, /* 22 */
a.JednostkaBanku as ID_JednostkiBanku, /* 23 */
a.IDKlientaWDefbank, /* 24 */ 
a.MAAKTYWNYRACHUNEK, /* 25 */ 
cast(c.opis as varchar(50) character set utf8),  /* 26 */
a.DATADWO, /* 27 - Data dokumentu wygenerowanego ostatnio, */ 
a.NUMERDO, /* 28 - Numer dokumentu wygenerowanego ostatnio */
cast(a.WYSTAWCADO as varchar(50) character set utf8) /* 29 - Wystawca dokumentu wygenerowanego ostatnio */




from crm_klienci as a ";

                    // Left joins keep clients that have no bank unit, leading person or form type;
                    // the joined columns then come back as NULL, except column 20.
                    zapytanie += @" left join JednostkiBanku on JednostkiBanku.numerjednostki = a.JednostkaBanku";
                    zapytanie += @" left join CRM_OSOBYPROWADZACE as b on a.osoba_prowadzaca_klienta=b.idklientawdefbank ";
                    zapytanie += @" left join TYPFORMATKI as c on a.TYPFORMATKI=c.nr";

                    // where 1=1 lets the optional condition below be added with a plain "and".
                    zapytanie += " where 1=1 ";
                    if (!parametry.PobierzWszystkich)
                    {
                        // The previous batch's last id is bound as a BigInt parameter, so only
                        // clients after it are read.
                        zapytanie += " and a.IDKlientaWDefbank > @OstatniIDKlientaWDefbank ";
                        Komenda.Parameters.Add("@OstatniIDKlientaWDefbank", FbDbType.BigInt).Value = parametry.WiekszyOdIDKWD;
                    }
                    // Ascending id order makes the last id read a valid starting point for the
                    // next batch; a full read uses the same order.
                    zapytanie += "   order by a.idKlientaWDefbank asc";


                    Komenda.CommandText = zapytanie;
                    FbDataReader Reader = Komenda.ExecuteReader();

                    while (Reader.Read())
                    {
                        // The id is overwritten for every row, so after the loop it holds the
                        // highest id of this batch.
                        pelnaListaKlientow.IloscKlientowWTejPaczce++;
                        pelnaListaKlientow.OstatniIDKlientaWDefbank = Reader.GetInt64(24);


                        List<ZgodaKlienta> tymZgody = new List<ZgodaKlienta>();
                        if (parametry.PobierzZgody)
                        {
                            // Each row scans the whole shared consent list for entries that carry
                            // its IDKlientaWDefbank; without PobierzZgody the client gets an empty
                            // list.
                            tymZgody = _wszystkieZgodyKlientowCRM.FindAll(zz => zz.IdKlientaWDefbank.Equals(Reader.GetInt64(24)));
                        }

                        KontaKlientaCRM tymKonta = new KontaKlientaCRM();
                        // The active-account flag starts from column 25 being equal to 1.
                        bool MaAktywnyRachunek = Reader.GetInt64(25).Equals(1);
                        if (parametry.PobierzKonta)
                        {
                            // Accounts are matched on Idkwd against column 24. KontaKlienta is a
                            // new object for every client, and WszystkieKonta is set on it only
                            // when PobierzKonta is on.
                            tymKonta.WszystkieKonta = _wszystkieKontaKlientowCRM.FindAll(kon => kon.Idkwd.Equals(Reader.GetInt64(24)));
                            //Sprawdź czy ma aktywne rachunki:
                            for (int ik = 0; ik < tymKonta.WszystkieKonta.Count; ik++)
                            {
                                if (tymKonta.WszystkieKonta[ik].Czynne)
                                {
                                    // One active account is enough, so the scan stops at the first
                                    // one. With PobierzKonta off, column 25 alone decides.
                                    MaAktywnyRachunek = true;
                                    break;
                                }
                            }
                        }

                        string tymDataDWO;
                        // When column 27 reads as an empty string or holds the 30.12.1899 "no date",
                        // DataDWO is sent as an empty string. Otherwise the date is formatted as
                        // dd.MM.yyyy, e.g. 05.03.2020.
                        if (!Reader.GetString(27).Equals("") && !Reader.GetDateTime(27).ToString("dd.MM.yyyy").Equals("30.12.1899"))
                        {
                            DateTime tymData = Reader.GetDateTime(27);
                            tymDataDWO = tymData.ToString("dd.MM.yyyy");
                        }
                        else
                        {
                            tymDataDWO = "";
                        }

                        // Values are read by index from the select list above. Address example:
                        // street "Lipowa 3", code "12-345" and city "Kielce" give "Lipowa 3", a
                        // new line, then "12-345 Kielce". With an empty street, Trim drops the
                        // leading new line and leaves "12-345 Kielce".
                        pelnaListaKlientow.Klienci.Add(new CRM_PelnyKlient
                        {
                            ID = Reader.GetInt64(2),
                            Modulo = Reader.GetInt64(0),         /* 0 */ /* a.Modulo */
                            Nazwa = Reader.GetValue(1).ToString(),         /* 1 */ /* a.Pelnanazwa */
                            JednostkaBanku = Reader.GetValue(3).ToString(),/* 3 */ /* Jednostkibanku.Nazwa */
                            Pesel = Reader.GetValue(4).ToString(),           /* 4 */ /* a.PESEL_REGON */
                            NIP = Reader.GetValue(5).ToString(),           /* 5 */ /* a.nip */
                            TelefonDomowy = Reader.GetValue(6).ToString(), /* 6 */ /* a.telefon_1 */
                            TelefonPraca = Reader.GetValue(7).ToString(),  /* 7 */ /* a.telefon_2 */
                            TelefonKomorka = Reader.GetValue(9).ToString(),  /* 9 */ /* a.telefon_sms */
                            EmailKartoteka = Reader.GetValue(10).ToString(),/* 10 */ /* a.e_mail */
                            HasloJawne = Reader.GetValue(11).ToString(),/* 11 */ /* a.HasloJawne */
                            FormatkaKlienta = Reader.GetValue(12).ToString(),/* 12 */ /* a.TypFormatki */

                            AdresZamieszkania = (Reader.GetValue(13).ToString() + System.Environment.NewLine + Reader.GetValue(14).ToString() + " " + Reader.GetValue(15).ToString()).Trim(),
                            AdresKorespondencja = (Reader.GetValue(16).ToString() + System.Environment.NewLine + Reader.GetValue(17).ToString() + " " + Reader.GetValue(18).ToString()).Trim(),

                            NazwaOsobyProwadzacej = Reader.GetString(20),
                            MaDostepWWW = Reader.GetInt64(21).Equals(1),
                            IdOsobyProwadzacej = Reader.GetInt64(22),
                            IdJednostkiBanku = Reader.GetInt64(23),
                            MaAktywnyRachunek = MaAktywnyRachunek,
                            AdkMiejscowosc = Reader.GetString(18),
                            ZgodyKlienta = tymZgody,

                            OpisFormatkiKlienta = Reader.GetString(26), //opis        
                            IdklientaWDefbank = Reader.GetInt64(24), //IdklientaWDefbank                            
                            DataDWO = tymDataDWO, //DataDWO        
                            NumerDO = Reader.GetString(28), //NumerDO                
                            WystawcaDO = Reader.GetString(29), //WystawcaDO                
                            KontaKlienta = tymKonta
                        });
                    }
                }
                finally
                {
                    // Closing in finally runs before the outer catch, so the connection is
                    // released whether reading succeeds or throws.
                    Połączenie.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including opening the connection, is logged at Information level
                // and answered with null rather than a partial list.
                _log.LogInformation(ex.ToString());
                return null;
            }

            // In a full read no count query ran, so the total equals the number of rows in this
            // single batch.
            if (parametry.PobierzWszystkich)
            {
                pelnaListaKlientow.LacznaIloscKlientow = pelnaListaKlientow.IloscKlientowWTejPaczce;
            }

            return pelnaListaKlientow;
        }

        /// <summary>
        /// Reloads all consents into the shared list and returns that same list instance. Clearing
        /// first means the list holds only what the reload adds, and the full-client action later
        /// reads the same list.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public List<ZgodaKlienta> CRM_PobierzWszystkieZgody([FromBody] CRM_ParametryPobraniaKlientow parametry)
        {
            if (!this.User.Identities.Any(u => u.IsAuthenticated))
            {
                return null;
            }

            try
            {
                _wszystkieZgodyKlientowCRM.Clear();
                PobierzWszystkieZgodyKlientowCRM();

                return _wszystkieZgodyKlientowCRM;
                
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                return null;
            }

            
        }

        /// <summary>
        /// Reloads all accounts into the shared list and returns that same list instance. Clearing
        /// first means the list holds only what the reload adds.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public List<KontoKlientaCRM> CRM_PobierzWszystkieKonta([FromBody] CRM_ParametryPobraniaKlientow parametry)
        {
            if (!this.User.Identities.Any(u => u.IsAuthenticated))
            {
                return null;
            }

            try
            {
                _wszystkieKontaKlientowCRM.Clear();
                PobierzWszystkieKontaKlientowCRM();

                return _wszystkieKontaKlientowCRM;
                
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns every client ordered by full name, each with its consents, running one extra
        /// consent query per client on the same connection. The time taken is logged in whole
        /// seconds.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{akcja}/{pomoc}/{data}")]
        public IEnumerable<KlientCRM> ListaKlientowCRM(string akcja, string pomoc, string data)
        {
            if (!this.User.Identities.Any(u => u.IsAuthenticated))
            {
                return null;
            }

            // The start time for the duration log is taken in UTC, so the difference is unaffected
            // by local time shifts.
            DateTime start = DateTime.UtcNow;

            List<KlientCRM> klienci = new List<KlientCRM>();

            try
            {
                _log.LogInformation("Lancuch połaczenia do FB: ***; READONLY=YES");
                FbConnection Połączenie = new FbConnection(PolaczenieFB + "; READONLY=YES");

                Połączenie.Open();


                try
                {
                    string zapytanie;
                    // Same column list and indexes as the batched query, but with no FIRST limit
                    // and no id filter, so the whole table is read in one pass.
                    zapytanie = @"Select 
 a.modulo, /* 0 */ 
cast(a.Pelnanazwa AS varchar(500) character SET UTF8) as PN, /* 1 */ 
a.ID, /* 2 */ 
cast(Jednostkibanku.Nazwa as varchar(100) character set utf8) as NazwaJednostkiBanku, /* 3 */ 
a.PESEL_REGON, /* 4 */ 
a.nip, /* 5 */ 
a.telefon_1, /* 6 */ 
a.telefon_2, /* 7 */
a.fax, /*8*/ 
a.telefon_sms, /* 9 */
a.e_mail, /* 10 */
a.HasloJawne, /* 11 */
a.TypFormatki, /* 12 */
cast(a.adr_ulica as varchar(100) character set utf8) as au, /* 13 */
a.adr_kodpocztowy, /* 14 */
cast(a.adr_miejscowosc as varchar(50) character set utf8) as am, /* 15 */
cast(a.adk_ulica as varchar(100) character set utf8) as auk, /* 16 */
a.adk_kodpocztowy, /* 17 */
cast(a.adk_miejscowosc as varchar(50) character set utf8) as amk, /* 18 */
a.ma_dostep_WWW, /* 19 */ 

coalesce(cast(b.Pelnanazwa AS varchar(500) character SET UTF8), '') as PN1, /* 20 */
a.ma_dostep_www, /* 21 */ 
a.OSOBA_PROWADZACA_KLIENTA as id_osobyProwadzacej, /* 22 */
a.JednostkaBanku as ID_JednostkiBanku, /* 23 */
a.IDKlientaWDefbank, /* 24 */ 
a.MAAKTYWNYRACHUNEK, /* 25 */ 
cast(c.opis as varchar(50) character set utf8),  /* 26 */
a.DATADWO, /* 27 - Data dokumentu wygenerowanego ostatnio, */ 
a.NUMERDO, /* 28 - Numer dokumentu wygenerowanego ostatnio */
cast(a.WYSTAWCADO as varchar(50) character set utf8) /* 29 - Wystawca dokumentu wygenerowanego ostatnio */




from crm_klienci as a ";

                    zapytanie += @" left join JednostkiBanku on JednostkiBanku.numerjednostki = a.JednostkaBanku";
                    zapytanie += @" left join CRM_OSOBYPROWADZACE as b on a.osoba_prowadzaca_klienta=b.idklientawdefbank ";
                    zapytanie += @" left join TYPFORMATKI as c on a.TYPFORMATKI=c.nr";

                    // Sorted by full name; unlike the batched read, no paging depends on this
                    // order.
                    zapytanie += "   order by a.PelnaNazwa asc";


                    FbCommand Komenda = new FbCommand(zapytanie, Połączenie);
                    FbDataReader Reader = Komenda.ExecuteReader();

                    while (Reader.Read())
                    {
                        // A new command per client runs while the outer reader is still open on
                        // the same connection and fetches that client's consents with their
                        // dictionary description. A client with no consents gets an empty list.
                        FbCommand Komenda2 = new FbCommand("select crm_zgody.kod_zgody, crm_zgody.zgoda, crm_zgody.DATA_UDZIELENIA, crm_zgody.DATA_ODWOLANIA, cast(crm_slownikzgod.opis_zgody as varchar(150) character set utf8)  from crm_zgody  left join crm_slownikzgod on crm_zgody.kod_zgody = crm_slownikzgod.kod_zgody  where crm_zgody.IDKlientaWDefbank=@IdKlientaWDefbank", Połączenie);
                        Komenda2.Parameters.Add("@IdKlientaWDefbank", FbDbType.BigInt).Value = Reader.GetInt64(24);
                        FbDataReader Reader2 = Komenda2.ExecuteReader();
                        List<ZgodaKlienta> tymZgody = new List<ZgodaKlienta>();
                        while (Reader2.Read())
                        {
                            // Both consent dates are formatted as dd.MM.yyyy, with no empty-date
                            // handling of the kind applied to DataDWO below.
                            tymZgody.Add(new ZgodaKlienta
                            {
                                KodZgody = Reader2.GetString(0),
                                Zgoda = Reader2.GetString(1),
                                DataUdzielenie = Reader2.GetDateTime(2).ToString("dd.MM.yyyy"),
                                DataOdwolania = Reader2.GetDateTime(3).ToString("dd.MM.yyyy"),
                                NazwaZgody = Reader2.GetString(4)
                            }
                            );
                        }
                        // Closed before the next client, so each inner reader is released within
                        // its own loop pass.
                        Reader2.Close();


                        // 30.12.1899 is treated as no date and sent as an empty string; a date
                        // such as 7 April 2021 becomes 07.04.2021.
                        string tymDataDWO = Reader.GetDateTime(27).ToString("dd.MM.yyyy");
                        if(tymDataDWO.Equals("30.12.1899"))
                        {
                            tymDataDWO = "";
                        }
                        // MaAktywnyRachunek comes straight from column 25 here, and no
                        // KontaKlienta value is set.
                        klienci.Add(new KlientCRM
                        {
                            ID = Reader.GetInt64(2),
                            Modulo = Reader.GetInt64(0),         /* 0 */ /* a.Modulo */
                            Nazwa = Reader.GetValue(1).ToString(),         /* 1 */ /* a.Pelnanazwa */
                            JednostkaBanku = Reader.GetValue(3).ToString(),/* 3 */ /* Jednostkibanku.Nazwa */
                            Pesel = Reader.GetValue(4).ToString(),           /* 4 */ /* a.PESEL_REGON */
                            NIP = Reader.GetValue(5).ToString(),           /* 5 */ /* a.nip */
                            TelefonDomowy = Reader.GetValue(6).ToString(), /* 6 */ /* a.telefon_1 */
                            TelefonPraca = Reader.GetValue(7).ToString(),  /* 7 */ /* a.telefon_2 */
                            TelefonKomorka = Reader.GetValue(9).ToString(),  /* 9 */ /* a.telefon_sms */
                            EmailKartoteka = Reader.GetValue(10).ToString(),/* 10 */ /* a.e_mail */
                            HasloJawne = Reader.GetValue(11).ToString(),/* 11 */ /* a.HasloJawne */
                            FormatkaKlienta = Reader.GetValue(12).ToString(),/* 12 */ /* a.TypFormatki */

                            AdresZamieszkania = (Reader.GetValue(13).ToString() + System.Environment.NewLine + Reader.GetValue(14).ToString() + " " + Reader.GetValue(15).ToString()).Trim(),
                            AdresKorespondencja = (Reader.GetValue(16).ToString() + System.Environment.NewLine + Reader.GetValue(17).ToString() + " " + Reader.GetValue(18).ToString()).Trim(),

                            NazwaOsobyProwadzacej = Reader.GetString(20),
                            MaDostepWWW = Reader.GetInt64(21).Equals(1),
                            IdOsobyProwadzacej = Reader.GetInt64(22),
                            IdJednostkiBanku = Reader.GetInt64(23),
                            MaAktywnyRachunek = Reader.GetInt64(25).Equals(1),
                            AdkMiejscowosc = Reader.GetString(18),
                            ZgodyKlienta = tymZgody,

                            OpisFormatkiKlienta = Reader.GetString(26), //opis        
                            IdklientaWDefbank = Reader.GetInt64(24), //IdklientaWDefbank                            
                            DataDWO = tymDataDWO, //DataDWO        
                            NumerDO = Reader.GetString(28), //NumerDO                
                            WystawcaDO = Reader.GetString(29), //WystawcaDO                
                        });
                    }
                }
                finally
                {
                    Połączenie.Close();
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                return null;
            }



            // The duration is cast to int, so 2.9 seconds is logged as "2 sekund".
            DateTime end = DateTime.UtcNow;
            _log.LogInformation("Czas wykonywania funkcji ListaKlientowCRM: " + (int)((end-start).TotalSeconds) + " sekund");

            return klienci.AsEnumerable();


        }
        /// <summary>
        /// Returns clients from Wyciagi_Klienci, optionally filtered by one field. akcja chooses
        /// the field compared with pomoc: "1" modulo, "2" pesel_regon, "3" nip and "4" id, while
        /// "0" adds no filter and binds no parameter. Unlike the CRM lists, the connection is
        /// opened without READONLY and every value is returned as a string.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{akcja}/{pomoc}/{data}")]
        public IEnumerable<KlientWyciagow> ListaKlientowWyciagow(string akcja, string pomoc, string data)
        {
            if (!this.User.Identities.Any(u => u.IsAuthenticated))
            {
                return null;
            }

            List<KlientWyciagow> klienci = new List<KlientWyciagow>();

            // Created outside the try, so the finally block below can close it even when Open
            // fails.
            FbConnection Połączenie = new FbConnection(PolaczenieFB);

            try
            {
                Połączenie.Open();

                string zapytanie;
                zapytanie = @"Select 
wyciagi_klienci.modulo, /* 0 */ 
cast(wyciagi_klienci.Pelnanazwa AS varchar(500) character SET UTF8) as PN, /* 1 */ 
wyciagi_klienci.ID, /* 2 */ 
cast(Jednostkibanku.Nazwa as varchar(100) character set utf8) as NazwaJednostkiBanku, /* 3 */ 
PESEL_REGON, /* 4 */ 
nip, /* 5 */ 
telefon_1, /* 6 */ 
telefon_2, /* 7 */
fax, /*8*/ 
e_mail, /* 9 */
TypKlienta, /* 10 */
FormaPrawna, /* 11 */
HasloPDF, /* 12 */
NieWysylajEmail, /* 13 */
TypFormatki, /* 14 */
RECZNIEZMIENIONANAZWAKLIENTA, /* 15 */
cast(adr_ulica as varchar(100) character set utf8) as au, /* 16 */
adr_kodpocztowy, /* 17 */
cast(adr_miejscowosc as varchar(50) character set utf8) as am, /* 18 */
cast(adk_ulica as varchar(100) character set utf8) as auk, /* 19 */
adk_kodpocztowy, /* 20 */
cast(adk_miejscowosc as varchar(50) character set utf8) as amk, /* 21 */
JednostkaBanku /* 22 - Jednostki banku */

from Wyciagi_Klienci ";

                zapytanie += @" left join JednostkiBanku on JednostkiBanku.numerjednostki = Wyciagi_Klienci.JednostkaBanku";


                if (akcja.Equals("1"))
                {
                    // Each akcja value matches at most one of these tests, so at most one where
                    // clause is appended.
                    zapytanie += " where wyciagi_klienci.modulo=@pomoc ";
                }
                if (akcja.Equals("2"))
                {
                    zapytanie += " where wyciagi_klienci.pesel_regon=@pomoc ";
                }
                if (akcja.Equals("3"))
                {
                    zapytanie += " where wyciagi_klienci.nip=@pomoc ";
                }
                if (akcja.Equals("4"))
                {
                    zapytanie += " where wyciagi_klienci.id=@pomoc";
                }
                // Casting modulo to integer sorts by numeric value, so 9 comes before 10.
                zapytanie += "   order by cast(modulo as integer) asc";
            

                FbCommand Komenda = new FbCommand(zapytanie, Połączenie);
                if (!akcja.Equals("0"))
                {
                    // pomoc is bound as a text parameter for every filter, including the id
                    // filter, rather than being spliced into the SQL.
                    Komenda.Parameters.Add("@pomoc", FbDbType.Text).Value = pomoc;
                }
                FbDataReader Reader = Komenda.ExecuteReader();

                while (Reader.Read())
                {
                    // Every column is read with GetValue().ToString(), so NULL values come out as
                    // empty strings, because DBNull converts to "".
                    klienci.Add(new KlientWyciagow
                    {
                        ID = Reader.GetValue(2).ToString(),
                        Modulo = Reader.GetValue(0).ToString(),         /* 0 */ /* a.Modulo */
                        Nazwa = Reader.GetValue(1).ToString(),         /* 1 */ /* a.Pelnanazwa */
                        JednostkaBanku = Reader.GetValue(3).ToString(),/* 3 */ /* Jednostkibanku.Nazwa */
                        Pesel = Reader.GetValue(4).ToString(),           /* 4 */ /* a.PESEL_REGON */
                        NIP = Reader.GetValue(5).ToString(),           /* 5 */ /* a.nip */
                        TelefonDomowy = Reader.GetValue(6).ToString(), /* 6 */ /* a.telefon_1 */
                        TelefonPraca = Reader.GetValue(7).ToString(),  /* 7 */ /* a.telefon_2 */
                        TelefonKomorka = Reader.GetValue(8).ToString(),  /* 8 */ /* a.fax */
                        EmailKartoteka = Reader.GetValue(9).ToString(),/* 9 */ /* a.e_mail */
                        TypKlienta = Reader.GetValue(10).ToString(),/* 10 */ /* a.TypKlienta */
                        FormaPrawna = Reader.GetValue(11).ToString(),/* 11 */ /* a.FormaPrawna */
                        HasloPDF = Reader.GetValue(12).ToString(),                    
                        NieWysylajEmail = Reader.GetValue(13).ToString(),
                        FormatkaKlienta = Reader.GetValue(14).ToString(),
                        JestRecznieZmieniany = Reader.GetValue(15).ToString(),

                        AdresZamieszkania = (Reader.GetValue(16).ToString() + System.Environment.NewLine + Reader.GetValue(17).ToString() + " " + Reader.GetValue(18).ToString()).Trim(),
                        AdresKorespondencja = (Reader.GetValue(19).ToString() + System.Environment.NewLine + Reader.GetValue(20).ToString() + " " + Reader.GetValue(21).ToString()).Trim(),
                        JednostkaBankuID = Reader.GetValue(22).ToString()
                    });
                }

            }
            catch (Exception ex)
            {
                // The failure is logged and answered with null, and the finally block then closes
                // the connection.
                _log.LogInformation(ex.ToString());
                return null;
            }
            finally
            {
                Połączenie.Close();
            }



            return klienci.AsEnumerable();


        }
    }
}
