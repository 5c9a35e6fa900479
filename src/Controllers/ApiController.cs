/*
 * Serves authenticated HTTP GET endpoints and helper methods that read and write a Firebird
 * database through FirebirdSql.Data.FirebirdClient, with each call opening its own connection and
 * closing it in a finally block. The constructor takes connection strings and two cached CRM lists
 * from the injected IUserRepository. The bulk loaders for client accounts and consents query the
 * database only when their cached list is empty, then hand the result back to the repository. A
 * key–value Parametry table is read and upserted by name. The registry endpoints decide access by
 * combining the caller's claims with the role stored for their SID in REJESTRY_UZYTKOWNICY, and
 * most errors are logged and turned into a null result or a WynikZapisania whose Odpowiedz is "!".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using FirebirdSql.Data.FirebirdClient;
using DaldeZo.Wspolne;
using DaldeZo.Repositories;

namespace DaldeZo.Controllers
{
    [Route("api/[controller]")]
    public partial class ApiController : Controller
    {

        private IUserRepository _userRepository;
        private IConfiguration _configuration;
        private readonly bool TylkoSTIR;        //gdy true - obsługa SQLServer; gdy false - obsługa Firebird
        /// <summary>
        /// Connection string for every query in this class; the bulk loaders append a read-only
        /// suffix to it, while the other methods use it as is.
        /// </summary>
        private readonly string PolaczenieFB;
        private readonly string PolaczenieFB_STIR;
        private readonly ILogger<ApiController> _log;

        /// <summary>
        /// Source list for WylistujJednostkiBanku; matches found there are copied out rather than
        /// returned by reference.
        /// </summary>
        private List<JednostkaBanku> GJednostkiBanku = new List<JednostkaBanku>();
        /// <summary>
        /// Local copies of the repository's cached lists; an empty list is what makes the matching
        /// Pobierz method query the database.
        /// </summary>
        private List<ZgodaKlienta> _wszystkieZgodyKlientowCRM = new List<ZgodaKlienta>();
        private List<KontoKlientaCRM> _wszystkieKontaKlientowCRM = new List<KontoKlientaCRM>(); 

        public ApiController(IUserRepository userRepository, IConfiguration configuration, ILogger<ApiController> log)
        {
            _userRepository = userRepository;
            _configuration = configuration;
            _log = log;

            // All of these values are fetched from the repository on every construction, so the
            // cache checks in the Pobierz methods see whatever the repository held when this
            // instance was created.
            PolaczenieFB = _userRepository.DajPolaczenieFB();
            PolaczenieFB_STIR = _userRepository.DajPolaczenieFB_STIR();
            TylkoSTIR = _userRepository.DajTylkoSTIR();
            _wszystkieZgodyKlientowCRM = _userRepository.GetWszystkieZgodyKlientowCRM();
            _wszystkieKontaKlientowCRM = _userRepository.GetWszystkieKontaKlientowCRM();
        }

        /// <summary>
        /// Every message gets the "Debug DaldeZo: " prefix and is written at Information level.
        /// </summary>
        public void ZapiszLog(string msg)
        {
         _log.LogInformation("Debug DaldeZo: "+msg);
        }

        //--------
        //--------Wczytuje wszystkie KONTA KLIENTÓW CRM do USŁUGI, kolejne GETy z UI już są czytane z USŁUGI 
        //--------
        public void PobierzWszystkieKontaKlientowCRM()
        {

            // A non-empty cache means the accounts are already loaded, so the method returns
            // without touching the database.
            if (_wszystkieKontaKlientowCRM.Count()!=0) { ZapiszLog("Baza Kont jest już wypełniona - pomijam wczytanie"); return; }
            ZapiszLog("Baza Kont jest pusta - wczytuję");

            // Rows collect here first and reach the repository only after the whole read succeeds,
            // so a failure part-way leaves the cached list unchanged.
            List<KontoKlientaCRM> GKontaklientaCRM = new List<KontoKlientaCRM>();   //Tymczasowa lista KONT KLIENTÓW CRM

            try
            {
                // The logged text masks the connection string instead of printing PolaczenieFB.
                _log.LogInformation("Lancuch połaczenia do FB: ***; READONLY=YES");
                // The READONLY=YES suffix is added only for these bulk reads; the
                // parameter-writing methods open PolaczenieFB unchanged.
                FbConnection fbCon = new FbConnection(PolaczenieFB + "; READONLY=YES"); //test, ReadOnly
                fbCon.Open();
                try
                {
                    //----
                    string strSQL = "";
                    //TYP_POWIAZANIA	1 właściciel; 2 wspólny; 3 pełnomocnik; 12= wspólnik konta na modulo
                    strSQL = @"select  p1.idkontawdefbank_glowny, p1.idklientawdefbank_powiazany,  p1.typ_powiazania,  konta.NRB, konta.mku,  konta.waluta,  konta.saldo,  cast(konta.OPISKONTA as varchar(200) character set utf8) as ok,  konta.zamkniete, konta.DATAOTWARCIA, konta.DATAKONCA,  konta.TYPKONTA,  cast(konta.SZABLON_KONTA as varchar(50) character set utf8)  from crm_wlascicieleipozostali p1  left join crm_konta konta on p1.idkontawdefbank_glowny = konta.IDKONTAWDEFBANK  left join crm_klienci klienci on p1.idklientawdefbank_powiazany = klienci.idklientawdefbank where p1.idkontawdefbank_glowny <> -1  order by p1.idklientawdefbank_powiazany asc, p1.typ_powiazania asc";
                    //---------Pobranie danych
                    FbCommand fbCom1 = new FbCommand(strSQL, fbCon);
                    // Rows come ordered by linked client and then by link type, so one client's
                    // accounts arrive together with owners before joint holders and proxies. Each
                    // row becomes its own KontoKlientaCRM, so an account linked to three clients
                    // yields three entries.
                    FbDataReader dr1 = fbCom1.ExecuteReader();
                    //---------
                    while (dr1.Read())
                    {
                        KontoKlientaCRM kkCRM = new KontoKlientaCRM();
                        //---
                        kkCRM.Idkwd = dr1.GetInt64(1);     //IDKLIENTAWDEFBANK_POWIAZANY
                        kkCRM.TypPowiazania= dr1.GetInt64(2);       //TYP_POWIAZANIA: 1- Właścieiel, 2-Współwłaściciel, 3-Pełnomocnik
                        kkCRM.TypKonta = dr1.GetInt64(11);           //TYPKONTA
                        // An empty NRB falls back to the mku column, e.g. NRB "" with mku "X1"
                        // stores "X1"; a non-empty NRB is always preferred.
                        kkCRM.Nrb = dr1.GetString(3).Equals("") ? dr1.GetString(4):dr1.GetString(3);
                        kkCRM.Waluta = dr1.GetString(5);
                        kkCRM.Saldo = dr1.GetDouble(6);
                        kkCRM.Opis = dr1.GetString(7);
                        // Czynne is true only when ZAMKNIETE is 0; any other number marks the
                        // account closed.
                        kkCRM.Czynne = dr1.GetInt64(8)==0;   //ZAMKNIETE
                        // Dates are stored as dd.MM.yyyy strings rather than DateTime, so
                        // consumers receive them already formatted.
                        kkCRM.DataOtwarcia = dr1.GetDateTime(9).ToString("dd.MM.yyyy");
                        kkCRM.DataZamkniecia = dr1.GetDateTime(10).ToString("dd.MM.yyyy");
                        kkCRM.IdKontaDefbank = dr1.GetInt64(0);     //IDKONTAWDEFBANK_GLOWNY
                        kkCRM.SzablonKonta = dr1.GetString(12);     //SZABLON_KONTA

                        // Maps link-type codes to labels. Codes 0 and 1 share the owner label, and
                        // any other code keeps its number visible, e.g. 7 becomes "Nieznane (7)".
                        switch (dr1.GetInt64(2))
                        {
                            case 0: kkCRM.Powiazanie = "Właściciel modula"; break;
                            case 1: kkCRM.Powiazanie = "Właściciel modula"; break;
                            case 2: kkCRM.Powiazanie = "Współwłaściciel modula"; break;
                            case 3: kkCRM.Powiazanie = "Pełnomocnik"; break;
                            case 12: kkCRM.Powiazanie = "Współwłaściciel konta"; break;
                            default: kkCRM.Powiazanie = "Nieznane (" + dr1.GetInt64(2) + ")"; break;
                        }

                        //test - dodanie do tymaczsowej listy klietna z wszystkim jego kontami
                        GKontaklientaCRM.Add(kkCRM);

                    }
                    //------
                }
                finally
                {
                    // Runs whether the read finished or threw, before the outer catch logs the
                    // error.
                    fbCon.Close();
                }

            }
            catch (Exception ex)
            {
                _log.LogInformation("Błąd pobrania Wszystkich kont Klientów CRM: " + ex.ToString());
                // On failure nothing is stored in the repository and the local cache stays empty,
                // so the next call attempts the load again.
                return;
            }

            // The list is handed to the repository first and then read back, so the local field
            // holds whatever the repository returns rather than GKontaklientaCRM itself.
            _userRepository.SetWszystkieKontaKlientowCRM(GKontaklientaCRM);        //ZAPISUJE w USLUDZE tymczasowa liste
            ZapiszLog("Wysłałem bazę kont do Usługi, liczba kont: " + GKontaklientaCRM.Count); 
            _wszystkieKontaKlientowCRM = _userRepository.GetWszystkieKontaKlientowCRM();   //wczytanie zapisanej informacji w USŁUDZE

        }

        //--------
        //--------Wczytuje wszystkie Zgody Klientów CRM do USŁUGI, kolejne GETy z UI już są czytane z USŁUGI 
        //--------
        public void PobierzWszystkieZgodyKlientowCRM()
        {

            // Same cache check as in the account loader, but it returns without writing a log
            // entry.
            if (_wszystkieZgodyKlientowCRM.Count() != 0) return;        //dane wszyskich zgód klientów są już w usłudze, odrazu wychodzimy z funkcji

            List<ZgodaKlienta> GZgodyKlienta = new List<ZgodaKlienta>();   //Tymczasowa lista ZGOD KLIENTÓW CRM
            try
            {
                _log.LogInformation("Lancuch połaczenia do FB: ***; READONLY=YES");
                FbConnection fbCon = new FbConnection(PolaczenieFB + "; READONLY=YES"); //test, ReadOnly
                fbCon.Open();
                try
                { 
                    //----
                    string strSQL = "";
                    // The command is created empty and its text is set below; the Parameters.Clear
                    // calls leave it without parameters, since the query takes none.
                    FbCommand fbCom1 = new FbCommand("", fbCon);
                    //--------------
                    //------------Najpierw wczytuję slownik zgód
                    strSQL = @"select crm_zgody.kod_zgody, crm_zgody.zgoda, crm_zgody.DATA_UDZIELENIA, crm_zgody.DATA_ODWOLANIA, cast(crm_slownikzgod.opis_zgody as varchar(150) character set utf8),  IDKLIENTAWDEFBANK  from crm_zgody  left join crm_slownikzgod on crm_zgody.kod_zgody = crm_slownikzgod.kod_zgody ";
                    fbCom1.Parameters.Clear();
                    fbCom1.CommandText = strSQL;
                    //---------Pobranie danych
                    FbDataReader dr1 = fbCom1.ExecuteReader();
                    // Each crm_zgody row becomes one ZgodaKlienta, with its name taken from the
                    // crm_slownikzgod dictionary by consent code. Rows are not ordered, so one
                    // client's consents may be scattered through the list.
                    while (dr1.Read())
                    {
                        ZgodaKlienta zkCRM = new ZgodaKlienta();
                        zkCRM.KodZgody = dr1.GetString(0);     //KOD_ZGODY
                        zkCRM.Zgoda = dr1.GetString(1);       //TAK/NIE
                        zkCRM.DataUdzielenie = dr1.GetDateTime(2).ToString("dd.MM.yyyy");           
                        zkCRM.DataOdwolania = dr1.GetDateTime(3).ToString("dd.MM.yyyy");
                        zkCRM.NazwaZgody = dr1.GetString(4);
                        // Links the consent to a client, so callers can group consents by this id.
                        zkCRM.IdKlientaWDefbank = dr1.GetInt64(5);      //IDKLIENTAWDEFBANK - do którego konta sa przypisane zgody
                        //---
                        GZgodyKlienta.Add(zkCRM);
                    }
                    dr1.Close();
                    //---------
                    //---
                    fbCom1.Parameters.Clear();
                    //------
                }
                finally
                {
                    fbCon.Close();
                }

            }
            catch (Exception ex)
            {
                _log.LogInformation("Błąd pobrania Wszystki zgód Klientów CRM: " + ex.ToString());
                // As with accounts, a failure leaves both the repository and the local cache
                // untouched.
                return;
            }
            _userRepository.SetWszystkieZgodyKlientowCRM(GZgodyKlienta);        //ZAPISUJE w USLUDZE wszystkie zgody Klientów CRM
            // Unlike the account loader, the local field takes the freshly built list directly
            // instead of reading it back from the repository.
            _wszystkieZgodyKlientowCRM = GZgodyKlienta;     //zapis lokalny w kontrolerze

        }

        //------------Filtruje/wybiera na podstawie listy wszystkie jednostki banku
        public List<JednostkaBanku> WylistujJednostkiBanku(string Jednostki)
        {
            // Walks the comma-separated numbers in input order, trims each one, skips blanks, and
            // takes the first unit whose Nr_jednostki is exactly equal. For "01, 05,,01" the
            // result holds copies for 01, 05 and 01 again, while numbers not found in
            // GJednostkiBanku are dropped.
            List<JednostkaBanku> wybrane = new List<JednostkaBanku>();
            string[] s = Jednostki.Split(',');
            for (int i = 0; i < (s.Count()); i++)
            {
                if (!(s[i].Trim()).Equals(""))
                {
                    for (int j = 0; j < GJednostkiBanku.Count; j++)
                    {
                        if ((s[i].Trim()).Equals(GJednostkiBanku[j].Nr_jednostki))
                        {
                            // A new object carrying only the number and name is added, so changes
                            // to the result never reach GJednostkiBanku.
                            wybrane.Add(new JednostkaBanku { Nr_jednostki = GJednostkiBanku[j].Nr_jednostki, Nazwa_jednostki = GJednostkiBanku[j].Nazwa_jednostki });
                            break;
                        }
                    }
                }
            }
            return wybrane;
        }


        public WynikZapisania ZapiszParametrBazy(string NazwaParametru, string WartoscParametru)
        {
            // Starts as success. Only the catch below switches Odpowiedz to "!" and puts the
            // exception text in Wynik1, so callers check Odpowiedz instead of catching exceptions.
            WynikZapisania ZapisResult = new WynikZapisania();
            ZapisResult.Odpowiedz = "OK"; ZapisResult.Wynik1 = ""; ZapisResult.Wynik2 = "";

            try
            {
                FbConnection fbCon = new FbConnection(PolaczenieFB);
                fbCon.Open();
                try
                {
                    // Firebird's UPDATE OR INSERT ... MATCHING (Nazwa) updates the row with that
                    // name or inserts one, so a second write with the same name replaces the value
                    // instead of adding a row. The value is cast to a 4000-character UTF8 varchar.
                    FbCommand fbCom = new FbCommand("update or insert into Parametry (Nazwa, Wartosc) values (cast(@nazwa as varchar(200) character set utf8), cast(@wartosc as varchar(4000) character set utf8)) matching (Nazwa)", fbCon);
                    fbCom.Parameters.Add("@nazwa", FbDbType.Text).Value = NazwaParametru;
                    fbCom.Parameters.Add("@wartosc", FbDbType.Text).Value = WartoscParametru;
                    fbCom.ExecuteNonQuery();
                }
                finally
                {
                    fbCon.Close();
                }
            }
            catch (Exception ex)
            {
                ZapisResult.Odpowiedz = "!";
                ZapisResult.Wynik1 = ex.ToString();
                return ZapisResult;
            }

            return ZapisResult;
        }

        /// <summary>
        /// Same upsert, but into the blob column WartoscB without the 4000-character varchar cast.
        /// There is no catch, so errors from opening or executing reach the caller, while finally
        /// still closes the connection.
        /// </summary>
        public void ZapiszParametrBazyB(string NazwaParametru, string WartoscParametru)
        {
            FbConnection fbCon = new FbConnection(PolaczenieFB);
            fbCon.Open();
            try
            {
                FbCommand fbCom = new FbCommand("update or insert into Parametry (Nazwa, WartoscB) values (cast(@nazwa as varchar(200) character set utf8), cast(@wartosc as Blob character set utf8)) matching (Nazwa)", fbCon);
                fbCom.Parameters.Add("@nazwa", FbDbType.Text).Value = NazwaParametru;
                fbCom.Parameters.Add("@wartosc", FbDbType.Text).Value = WartoscParametru;
                fbCom.ExecuteNonQuery();
            }
            finally
            {
                fbCon.Close();
            }
        }

        /// <summary>
        /// Formats a 26-digit account number in groups. Spaces are removed first, then inserted
        /// from the right end backwards so earlier indexes stay valid, e.g.
        /// "12345678901234567890123456" becomes "12 3456 7890 1234 5678 9012 3456". Input
        /// containing a hyphen is returned as is, and any other length returns the original string
        /// with its spaces.
        /// </summary>
        public String WyswietlNRB(string Fnrb)
        {
            string str = Fnrb;
            if (str.IndexOf("-") < 0)
            {
                str = str.Replace(" ", "");
                if (str.Length != 26) return Fnrb;
                str = str.Insert(22, " ").Insert(18, " ").Insert(14, " ").Insert(10, " ").Insert(6, " ").Insert(2, " ");
            }
            return str;

        }

        /// <summary>
        /// Turns a pipe-separated list into lines joined by Environment.NewLine and skips blank
        /// segments. Segments are tested trimmed but added untrimmed, so "a|| b|" gives "a" and "
        /// b" on two lines.
        /// </summary>
        public string PodzielZPipe(string Caly)
        {
            string str = "";
            string[] s = Caly.Split('|');
            for (int i = 0; i < (s.Count()); i++)
            {
                if (!(s[i].Trim()).Equals(""))
                {
                    if (!(str.Equals(""))) str = str + System.Environment.NewLine;
                    str = str + s[i];
                }
            }
            return str;

        }

        /// <summary>
        /// Same as PodzielZPipe, but each segment goes through WyswietlNRB, so account numbers come
        /// out grouped, one per line.
        /// </summary>
        public string PodzielZPipeNRB(string Caly)
        {
            string str = "";
            string[] s = Caly.Split('|');
            for (int i = 0; i < (s.Count()); i++)
            {
                if (!(s[i].Trim()).Equals(""))
                {
                    if (!(str.Equals(""))) str = str + System.Environment.NewLine;
                    str = str + WyswietlNRB(s[i]);
                }
            }
            return str;

        }

        /// <summary>
        /// Returns the text before the first space, which drops a time part after a date. Split
        /// always yields at least one element, so input without a space is returned whole and an
        /// empty string stays empty.
        /// </summary>
        public string SamaData(string Caly)
        {
            string str = "";
            string[] s = Caly.Split(' ');
            if (s.Count() > 0) str = s[0];       //Data time
            return str;
        }


        /// <summary>
        /// Reads only Wartosc, not WartoscB. If several rows match, the last one read wins; with no
        /// row the result stays empty, and a NULL value also becomes an empty string through
        /// DBNull.ToString. Errors are not caught here.
        /// </summary>
        public string OdczytajParametrBazy(string NazwaParametru)
        {
            string wynik = "";

            FbConnection fbCon = new FbConnection(PolaczenieFB);
            fbCon.Open();
            try
            {
                FbCommand fbCom = new FbCommand("select cast(wartosc as varchar(4000) character set utf8) from Parametry where nazwa=@nazwa", fbCon);
                fbCom.Parameters.Add("@nazwa", FbDbType.Text).Value = NazwaParametru;
                FbDataReader dr = fbCom.ExecuteReader();
                while (dr.Read())
                {
                    wynik = dr.GetValue(0).ToString();
                }
            }
            finally
            {
                fbCon.Close();
            }
            return wynik;
        }

        #region adres_danych_MODUL

        // Pobranie danych aktualizacyjnych CRM
        [Authorize]
        [HttpGet("[action]/{data}")]
        public DaneAdministracyjneCRM DajDaneAdministracyjneCRM(string data)
        {
            // Only the CRM_Konta parameter is filled. Any exception is logged and the action
            // returns null, which ASP.NET Core's default formatters send as 204 No Content.
            DaneAdministracyjneCRM dac = new DaneAdministracyjneCRM();

            try
            {
                dac.Konta = OdczytajParametrBazy("CRM_Konta");
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                return null;
            }

            return dac;
        }

        //------
        //Pobranie listy jednostek banku
        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<PelnaJednostkaBanku> DajJednostkiBanku(string data)
        {
            // Like the other list endpoints, a failure returns null instead of a partial list.
            List<PelnaJednostkaBanku> jednostki = new List<PelnaJednostkaBanku>();

            try
            {
                FbConnection fbCon = new FbConnection(PolaczenieFB);
                fbCon.Open();
                try
                {
                    // Units with numerJednostki of zero or less are left out, and the rest are
                    // sorted by that number. Every column goes through GetValue().ToString(), so
                    // NULLs arrive as empty strings.
                    FbCommand fbCom = new FbCommand("select id, cast(Nazwa AS varchar(100) character SET UTF8) as N,numerJednostki, email, siec, cast(adres as varchar(200) character set utf8) as adres,cast(miejscowosc as varchar(50) character set utf8) as miejsc,cast(w_miejscowosc as varchar(50) character set utf8) as w_mi from JednostkiBanku where numerJednostki>0 order by numerJednostki asc", fbCon);
                    FbDataReader dr = fbCom.ExecuteReader();
                    while (dr.Read())
                    {
                        jednostki.Add(new PelnaJednostkaBanku
                        {
                            Id = dr.GetValue(0).ToString(),
                            Nazwa = dr.GetValue(1).ToString(),
                            NumerJednostki = dr.GetValue(2).ToString(),
                            Email = dr.GetValue(3).ToString(),
                            Siec = dr.GetValue(4).ToString(),
                            Adres = dr.GetValue(5).ToString(),
                            Miejscowosc = dr.GetValue(6).ToString(),
                            W_miejscowosci = dr.GetValue(7).ToString()
                        });
                    }
                }
                finally
                {
                    fbCon.Close();
                }

            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                return null;
            }

            return jednostki.AsEnumerable();
        }

        //Pobranie listy ról rejestru - użzywane w zakładce rejestr użytkowników
        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<Rejestry_Role> Rejestry_PobierzRole(string data)
        {
            List<Rejestry_Role> role = new List<Rejestry_Role>();

            try
            {
                FbConnection fbCon = new FbConnection(PolaczenieFB);
                fbCon.Open();
                try
                {
                    // Roles are listed in ID order, each as an id and a display name.
                    FbCommand fbCom = new FbCommand("select id, cast(Nazwa AS varchar(100) character SET UTF8)  from REJESTRY_ROLE order by ID asc", fbCon);
                    FbDataReader dr = fbCom.ExecuteReader();
                    while (dr.Read())
                    {
                        role.Add(new Rejestry_Role
                        {
                            Id = dr.GetString(0),
                            Text = dr.GetString(1)
                        });
                    }
                }
                finally
                {
                    fbCon.Close();
                }

            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                return null;
            }

            return role.AsEnumerable();
        }

        /// <summary>
        /// Runs on the caller's open connection and leaves it open. The role row is looked up by
        /// the SID claim: with no row the role stays 0, and with several rows the last one read
        /// wins. The SID, Administrator and CRM_4 claims must all be present, since their Value is
        /// read directly.
        /// </summary>
        public bool CzyAdministratorRejestrow(FbConnection fbCon)
        {
            bool Moze = false;
            FbCommand fbCom = new FbCommand("", fbCon);
            fbCom.CommandText = "select ID_ROLA from REJESTRY_UZYTKOWNICY where sid=@sid";
            fbCom.Parameters.Add("@sid", FbDbType.Text).Value = this.User.FindFirst("SID").Value;
            FbDataReader dr = fbCom.ExecuteReader();
            Int64 MojaRola = 0;
            while (dr.Read())
            {
                MojaRola = dr.GetInt64(0);
            }
            // Closing the reader before returning lets the caller run more commands on the same
            // connection.
            dr.Close();
            fbCom.Parameters.Clear();
            // Access is granted when the Administrator or CRM_4 claim is "1" or the stored role is
            // 3. The claims are checked after the query, so the database lookup runs even when the
            // claims alone would be enough.
            if ((this.User.FindFirst("Administrator").Value.Equals("1")) || (this.User.FindFirst("CRM_4").Value.Equals("1")) || (MojaRola.Equals(3)))
            {
                Moze = true;
            }
            return Moze;
        }

        /// <summary>
        /// Same lookup as CzyAdministratorRejestrow, but only a stored role of 2 counts and no
        /// claim grants it. A user who is an administrator by claim is therefore not a manager here
        /// unless their row also holds 2.
        /// </summary>
        public bool CzyKierownikRejestrow(FbConnection fbCon)
        {
            bool Moze = false;
            FbCommand fbCom = new FbCommand("", fbCon);
            fbCom.CommandText = "select ID_ROLA from REJESTRY_UZYTKOWNICY where sid=@sid";
            fbCom.Parameters.Add("@sid", FbDbType.Text).Value = this.User.FindFirst("SID").Value;
            FbDataReader dr = fbCom.ExecuteReader();
            Int64 MojaRola = 0;
            while (dr.Read())
            {
                MojaRola = dr.GetInt64(0);
            }
            dr.Close();
            fbCom.Parameters.Clear();
            if (MojaRola.Equals(2))
            {
                Moze = true;
            }
            return Moze;
        }

        //Pobranie listy jednostek wybranych w rejestrze - jednostki z polami tylko te które może edytować administrator lub wybrany pracownik - użzywane w zakładce rejestr  użytkowników
        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<Rejestry_JednostkaZespol> Rejestry_DajListeJednostek(string data)
        {
            List<Rejestry_JednostkaZespol> DozwoloneJednostki = new List<Rejestry_JednostkaZespol>();

            try
            {
                FbConnection fbCon = new FbConnection(PolaczenieFB);
                fbCon.Open();
                try
                {
                    FbCommand fbCom = new FbCommand("", fbCon);
                    // Administrators see every unit sorted by name. Everyone else sees only the
                    // units linked to their SID in REJESTRY_UZYT_JEDNOSTKI, and a user with no
                    // links gets an empty list.
                    bool Moze = CzyAdministratorRejestrow(fbCon);

                    if (Moze)
                        fbCom.CommandText = "select id, cast(Nazwa AS varchar(100) character SET UTF8) as N, cast(Kod AS varchar(10) character SET UTF8)  from REJESTRY_JEDNOSTKA_ZESPOL order by nazwa asc";
                    else
                    {
                        fbCom.CommandText = "select id, cast(Nazwa AS varchar(100) character SET UTF8) as N, cast(Kod AS varchar(10) character SET UTF8)  from REJESTRY_JEDNOSTKA_ZESPOL where id in (select ID_JEDNOSTKI from REJESTRY_UZYT_JEDNOSTKI where sid=@sid) order by nazwa asc";
                        // The parameter is added only in this branch because only this query text
                        // contains @sid.
                        fbCom.Parameters.Add("@sid", FbDbType.Text).Value = this.User.FindFirst("SID").Value;
                    }

                    FbDataReader dr = fbCom.ExecuteReader();
                    while (dr.Read())
                    {
                        DozwoloneJednostki.Add(new Rejestry_JednostkaZespol
                        {
                            Id = dr.GetString(0),
                            Text = dr.GetValue(1).ToString(),
                            Kod = dr.GetString(2)
                        });
                    }
                }
                finally
                {
                    fbCon.Close();
                }

            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                return null;
            }

            return DozwoloneJednostki.AsEnumerable();
        }



        /// <summary>
        /// Only registry administrators may delete, and the check runs on the same connection
        /// before the delete. Its early return still closes the connection through finally. The id
        /// route value is matched against sid, and deleting a SID that has no row still answers OK.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public WynikZapisania Rejestry_UsunPracownika(string id, string data)
        {
            WynikZapisania ZapisResult = new WynikZapisania();
            ZapisResult.Odpowiedz = "OK";

            try
            {
                FbConnection fbCon = new FbConnection(PolaczenieFB);
                fbCon.Open();
                try
                {
                    if (!CzyAdministratorRejestrow(fbCon))
                    {
                        ZapisResult.Odpowiedz = "!";
                        ZapisResult.Wynik1 = "Brak uprawnień administratora rejestrów";
                        return ZapisResult;
                    }
                    FbCommand fbCom = new FbCommand("delete from REJESTRY_UZYTKOWNICY where sid=@id", fbCon);
                    fbCom.Parameters.Add("@id", FbDbType.Text).Value = id;
                    fbCom.ExecuteNonQuery();
                }
                finally
                {
                    fbCon.Close();
                }
            }
            catch (Exception ex)
            {
                ZapisResult.Odpowiedz = "!";
                ZapisResult.Wynik1 = ex.ToString();
                _log.LogInformation(ex.ToString());
                return ZapisResult;
            }

            return ZapisResult;
        }

        //Metoda usuwa wybrany wniosek
        //wybrany wniosek jest wysyłany w polu GET
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public WynikZapisania Rejestry_UsunWniosek(string id, string data)
        {
            WynikZapisania ZapisResult = new WynikZapisania();
            ZapisResult.Odpowiedz = "OK";

            try
            {
                FbConnection fbCon = new FbConnection(PolaczenieFB);
                fbCon.Open();
                try
                {
                    // The delete text is built first and extended below, so non-administrators get
                    // the unit condition appended before execution. The string id is passed as a
                    // BigInt parameter.
                    FbCommand fbCom = new FbCommand("delete from REJESTRY_KREDYTY where id=@id", fbCon);
                    fbCom.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    bool administrator = CzyAdministratorRejestrow(fbCon);
                    if (!administrator)
                    {
                        //poza administratorem rejestrów tylko wnioski z jednostek pracownika, jak na liście wniosków
                        fbCom.CommandText += " and ID_JEDNOSTKA_ZESPOL in (select ID_JEDNOSTKI from REJESTRY_UZYT_JEDNOSTKI where sid=@sid)";
                        fbCom.Parameters.Add("@sid", FbDbType.Text).Value = this.User.FindFirst("SID").Value;
                    }
                    // For non-administrators, zero deleted rows means the request is refused,
                    // whether the id does not exist or belongs to a unit outside theirs. An
                    // administrator deleting a missing id still gets OK.
                    if (fbCom.ExecuteNonQuery() == 0 && !administrator)
                    {
                        ZapisResult.Odpowiedz = "!";
                        ZapisResult.Wynik1 = "Brak uprawnień do wniosku";
                    }
                }
                finally
                {
                    fbCon.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the permission check, is logged and returned
                // as "!" with its text in Wynik1.
                ZapisResult.Odpowiedz = "!";
                ZapisResult.Wynik1 = ex.ToString();
                _log.LogInformation(ex.ToString());
                return ZapisResult;
            }

            return ZapisResult;
        }



        #endregion
    }
}
