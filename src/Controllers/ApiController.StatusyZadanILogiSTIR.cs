/*
 * Serves the read-only actions that report on queued tasks, and on the file exchange and logs kept
 * in a second database. The task-status actions read Wyciagi_Zadania by the id that the queuing
 * actions return. They answer with a WynikZapisania whose Odpowiedz stays "Czekaj" until a row is
 * found. DajGeneracjeWyciagu goes further and follows a finished task to the file it produced. The
 * CRM, log and file-transfer lists use PolaczenieFB_STIR, take their dates as route text and treat
 * "nil" as "no upper limit". Every action opens and closes its own connection, and the list
 * actions return null when they catch an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using FirebirdSql.Data.FirebirdClient;
using System.Security.Cryptography;
using DaldeZo.Wspolne;
using System.Security.Claims;
using DaldeZo.Repositories;
using Microsoft.Extensions.Logging;

namespace DaldeZo.Controllers
{
    public partial class ApiController : Controller
    {
        /// <summary>
        /// Lists the PAD files generated for one task, newest first. The raw DataGeneracji text is
        /// passed through SamaData before it is returned.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public IEnumerable<ListaPAD> PobierzPADDlaZadania(string id, string data) {
            List<ListaPAD> oListaPAD = new List<ListaPAD>();

            try {
                // The inner finally closes the connection even when the query fails. The outer
                // catch then logs the error and returns null.
                FbConnection fc = new FbConnection(PolaczenieFB);
                fc.Open();
                try {
                    FbCommand cmd = new FbCommand("select id, cast(SamaNazwaPliku as varchar(200) character set utf8), DataGeneracji " +
                        " from PAD_Pliki " +
                        " where IDZadania=@id order by DataGeneracji desc", fc);
                    cmd.Parameters.Add("@id", FbDbType.BigInt).Value = id;

                    FbDataReader r = cmd.ExecuteReader();
                    while (r.Read()) {

                        oListaPAD.Add(new ListaPAD {
                            Id = r.GetValue(0).ToString(),
                            NazwaPliku = r.GetValue(1).ToString(),
                            DataGeneracji = SamaData(r.GetValue(2).ToString())
                        });
                    }
                } finally {
                    fc.Close();
                }
            } catch (Exception ex) {
                _log.LogInformation(ex.ToString());
                return null;
            }

            return oListaPAD.AsEnumerable();
        }

        /// <summary>
        /// Lists the accounts attached to one parent task. Each account number is passed through
        /// WyswietlNRB, and every account starts unselected.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public IEnumerable<KontaUmowy> DajKontaUmowy(string id, string data) {
            List<KontaUmowy> oKontaUmowy = new List<KontaUmowy>();

            try {
                FbConnection fc = new FbConnection(PolaczenieFB);
                fc.Open();
                try {
                    FbCommand cmd = new FbCommand("select id, nrb, cast(OpisKonta as varchar(200) character set utf8) from konta_inni " +
                        " where idzadanianadrzednego=@id", fc);
                    cmd.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    
                    FbDataReader r = cmd.ExecuteReader();
                    while (r.Read()) {
                        oKontaUmowy.Add(new KontaUmowy {
                            Id = r.GetValue(0).ToString(),
                            Nrb = WyswietlNRB(r.GetValue(1).ToString()),
                            OpisKonta = r.GetValue(2).ToString(),
                            Zaznaczony = false
                        });
                    }
                } finally {
                    fc.Close();
                }

            } catch (Exception ex) {
                _log.LogInformation(ex.ToString());
                return null;
            }

            return oKontaUmowy.AsEnumerable();
        }


        /// <summary>
        /// Polls any queued task. Odpowiedz takes the status column, Wynik1 the description and
        /// Wynik2 the itmp2 value. When no row has this id, the initial "Czekaj" comes back
        /// unchanged. An exception yields "!" with its text in Wynik1.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public WynikZapisania DajStatusDowolnegoZadania(string id, string data) {
            WynikZapisania wynik = new WynikZapisania {
                Odpowiedz = "Czekaj",
                Wynik1 = "",
                Wynik2 = ""
            };

            try {
                FbConnection fc = new FbConnection(PolaczenieFB);
                fc.Open();
                try {
                    FbCommand cmd = new FbCommand("select status, " +
                        "cast(opis as varchar(500) character set UTF8), " +
                        "itmp2" +
                        " " +
                        "from Wyciagi_zadania " +
                        "where id=@id", fc);
                    cmd.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    
                    FbDataReader r = cmd.ExecuteReader();
                    while (r.Read()) {
                        wynik.Odpowiedz = r.GetValue(0).ToString();
                        wynik.Wynik1 = r.GetValue(1).ToString();
                        wynik.Wynik2 = r.GetValue(2).ToString();
                    }                   
                } finally {
                    fc.Close();
                }
            } catch (Exception ex) {
                wynik.Odpowiedz = "!";
                wynik.Wynik1 = ex.ToString();                
            }

            return wynik;

        }

        /// <summary>
        /// Runs the same query and mapping as DajStatusDowolnegoZadania but has no catch, so a
        /// database error propagates out of the action instead of becoming a "!" answer. The using
        /// declaration disposes the connection when the method ends, in addition to the explicit
        /// Close.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public WynikZapisania DajStatusGeneracjiUmowy(string id, string data) {
            WynikZapisania wynik = new WynikZapisania {
                Odpowiedz = "Czekaj",
                Wynik1 = "",
                Wynik2 = ""
            };

            using FbConnection fc = new FbConnection(PolaczenieFB);
            fc.Open();
            FbCommand cmd = new FbCommand("select status, " +
                    "cast(opis as varchar(500) character set UTF8), " +
                    "itmp2" +
                    " " +
                    "from Wyciagi_zadania " +
                    "where id=@id", fc);
                cmd.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                
                FbDataReader r = cmd.ExecuteReader();
                while (r.Read()) {
                    wynik.Odpowiedz = r.GetValue(0).ToString();
                    wynik.Wynik1 = r.GetValue(1).ToString();
                    wynik.Wynik2 = r.GetValue(2).ToString();
                }
            fc.Close();
            
            return wynik;

        }

        /// <summary>
        /// Polls a task and, once it has finished, finds the file it generated. Status 150 returns
        /// "!" with the task's description. Status 100 follows this task's
        /// SPRAWDZIDZADANIANADRZEDNEGO to the WYCIAGI_WYCIAGI row with that parent, and from there
        /// to its entries in wyciagi_wygenerowane. The first entry found returns "OK", with the
        /// file name in Wynik1 and its ID in Wynik2. Any other status returns "Czekaj".
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public WynikZapisania DajGeneracjeWyciagu(string id, string data) {
            WynikZapisania wynik = new WynikZapisania {
                Odpowiedz = "Czekaj",
                Wynik1 = "",
                Wynik2 = ""
            };


            string status = "";
            string opis = "";

            using FbConnection fc = new FbConnection(PolaczenieFB);
            fc.Open();
            FbCommand cmd = new FbCommand("select status, " +
                    "cast(opis as varchar(500) character set UTF8) " +                    
                    "from Wyciagi_zadania " +
                    "where id=@id", fc);
                cmd.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                
                FbDataReader r = cmd.ExecuteReader();
                while (r.Read()) {
                    status = r.GetValue(0).ToString();
                    opis = r.GetValue(1).ToString();                 
                }
            // The connection closes after the status read and is reopened only for status 100, so
            // every other status costs a single query.
            fc.Close();

            if (status=="150") {
                wynik.Odpowiedz = "!";
                wynik.Wynik1 = opis;

                return wynik;
            }

            if (status=="100") {
                fc.Open();
                // The nested subqueries compare with =, so each of them must yield at most one
                // row.
                FbCommand cmd2 = new FbCommand("select cast(plik as varchar(100) character set UTF8) as p, ID from wyciagi_wygenerowane where IDZadaniaWyciagow=(select ID from WYCIAGI_WYCIAGI where IDZadaniaNadrzednego=(select SPRAWDZIDZADANIANADRZEDNEGO from wyciagi_zadania where id=@id))", fc);
                    cmd2.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    
                    FbDataReader r2 = cmd2.ExecuteReader();
                    // Only the first row matters, because the method returns from inside the loop.
                    while (r2.Read()) {
                        wynik.Odpowiedz = "OK";
                        wynik.Wynik1 = r2.GetValue(0).ToString();
                        wynik.Wynik2 = r2.GetValue(1).ToString();
                        fc.Close();
                        return wynik;
                    }

                //nie znaleziono pliku PDF o podanej nazwie
                FbCommand cmd3 = new FbCommand("select cast(opis as varchar(500) character set UTF8) as o, status from wyciagi_zadania where id=(select SPRAWDZIDZADANIANADRZEDNEGO from wyciagi_zadania where id=@id)", fc);
                    // The answer becomes "!" with the description of the parent task that
                    // SPRAWDZIDZADANIANADRZEDNEGO points to. If that task cannot be read either,
                    // the initial "Czekaj" is returned.
                    cmd3.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    
                    FbDataReader r3 = cmd3.ExecuteReader();
                    while (r3.Read()) {
                        wynik.Odpowiedz = "!";
                        wynik.Wynik1 = r3.GetValue(0).ToString();
                        fc.Close();
                        return wynik;
                    }
                    fc.Close();

            }
            return wynik;
        }



        //akcje dla admina, pobieranie listy uzytkownikow AD itp
        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<UzytkownikAD> DajUzytkownikowAD(string data) {
            // The directory user list comes entirely from _userRepository.DajListeUzytkownikowAD.
            // This action only turns a failure into a logged null.
            List<UzytkownikAD> oLista;

            try {

                oLista = _userRepository.DajListeUzytkownikowAD();
            } catch (Exception e) { 
                _log.LogInformation(e.ToString());
                return null;
            }
            return oLista.AsEnumerable();
        }
        

        //operacje dla CRM

        //pobiera liste zadan klienta
        [Authorize]
        [HttpGet("[action]/{typ}/{zamkniete}/{sDataOd}/{sDataDo}/{data}")]
        public IEnumerable<ZadanieKlientaCRM> ZadaniaCRMPracownika(string typ, string zamkniete, string sDataOd, string sDataDo) {
            // Lists the CRM tasks issued from sDataOd onward, newest first, from the second
            // database. When typ is "1" and the Administrator claim equals "1", only tasks with
            // zamkniete=0 are listed.
            List<ZadanieKlientaCRM> oLista = new List<ZadanieKlientaCRM>();

            // Dates arrive as yyyy-MM-dd text, and ParseExact with the invariant culture accepts
            // only that exact shape.
            DateTime dataOd = DateTime.ParseExact(sDataOd, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            DateTime dataDo = DateTime.Now;

            string sqlSelect = "select ID,IDKLIENTAWDEFBANK,DATAWYSTAWIENIA, cast(OPISPROBLEMU as varchar(3000) character set utf8),ZAMKNIETE,DATAZAMKNIECIA "+
                " from CRM_ZADANIA where DATAWYSTAWIENIA>=@dataOd";
                if (typ.Equals("1") && this.User.FindFirst("Administrator").Value.Equals("1")) { //rodzaj != moje zadania i jestesmy administratorem
                    sqlSelect=sqlSelect+" and zamkniete=0";
                };
                // The literal "nil" means no upper bound. Otherwise the end date moves one day
                // forward and is compared with <, so the whole end day is included: an end of day
                // D becomes D+1, and a task issued late on D still passes.
                if (!sDataDo.Equals("nil")) {
                    sqlSelect+=" and DATAWYSTAWIENIA<@dataDo";
                    dataDo = DateTime.ParseExact(sDataDo, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture).AddDays(1);
                };

                sqlSelect+=" order by DATAWYSTAWIENIA desc";

            try {
                FbConnection fc = new FbConnection(PolaczenieFB_STIR);
                fc.Open();
                try {
                    FbCommand cmd = new FbCommand(sqlSelect, fc);
                    cmd.Parameters.Add("@dataOd", FbDbType.Date).Value = dataOd;
                    // @dataDo is added only when the SQL text received the matching condition,
                    // which keeps the text and the parameters in step.
                    if (!sDataDo.Equals("nil")) {
                        cmd.Parameters.Add("@dataDo", FbDbType.Date).Value = dataDo;
                    }
                    FbDataReader r = cmd.ExecuteReader();
                    while (r.Read()) {
                        // Integer flags become booleans by comparing them with 1, and both dates
                        // are formatted as dd.MM.yyyy.
                        oLista.Add(new ZadanieKlientaCRM {
                            Id = r.GetInt64(0),
                            IdKlientaWdefbank = r.GetInt64(1),
                            DataDodania = r.GetDateTime(2).ToString("dd.MM.yyyy"),
                            OpisZadania = r.GetString(3),
                            Zamkniete = r.GetInt64(4).Equals(1),
                            DataZamkniecia = r.GetDateTime(5).ToString("dd.MM.yyyy")
                        });
                    }
                } finally {
                    fc.Close();
                }
            } catch (Exception e) { 
                _log.LogInformation(e.ToString());
                return null;
            }
            return oLista.AsEnumerable();
        }



        [Authorize]
        [HttpGet("[action]/{data}/{sDataOd}/{sDataDo}")]
        public IEnumerable<LogSTIR> PobierzLogiStir(string data, string sDataOd, string sDataDo) {
            // Returns log entries from logi_wysylki in the second database, written from sDataOd
            // onward and newest first. The "nil" rule and the next-day end rule are the same as in
            // ZadaniaCRMPracownika. CzyBlad becomes Blad by comparing its text with "1".
            List<LogSTIR> oLista = new List<LogSTIR>();

            DateTime dataOd = DateTime.ParseExact(sDataOd, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            DateTime dataDo = DateTime.Now;

            string sqlSelect = "select ID, DataZapisu, cast(Opis AS varchar(3000) character SET UTF8) as O, CzyBlad from logi_wysylki where dataZapisu>=@dataOd";

            try {
                FbConnection fc = new FbConnection(PolaczenieFB_STIR);
                fc.Open();
                try {
                    if (!sDataDo.Equals("nil")) {
                        sqlSelect+=" and dataZapisu<@dataDo ";
                        dataDo = DateTime.ParseExact(sDataDo, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        dataDo = dataDo.AddDays(1);
                    };

                    sqlSelect+=" order by DataZapisu desc";
                    FbCommand cmd = new FbCommand(sqlSelect, fc);
                    cmd.Parameters.Add("@dataOd", FbDbType.Date).Value = dataOd;
                    if (!sDataDo.Equals("nil")) {
                        cmd.Parameters.Add("@dataDo", FbDbType.Date).Value = dataDo;
                    }

                    FbDataReader r = cmd.ExecuteReader();
                    while (r.Read()) {
                        oLista.Add(new LogSTIR {
                            ID = r.GetValue(0).ToString(),
                            DataZapisu = r.GetValue(1).ToString(),
                            Opis = r.GetValue(2).ToString(),
                            Blad = r.GetValue(3).ToString().Equals("1")
                        });
                    }
                } finally {
                    fc.Close();
                }
            } catch (Exception e) { 
                _log.LogInformation(e.ToString());
                return null;
            }
            return oLista.AsEnumerable();
        }
       
       
        //wysylka i odbior plikow z/przez STIR
        [Authorize]
        [HttpGet("[action]/{typ}/{data}/{sDataOd}/{sDataDo}")]
        public IEnumerable<PlikSTIR> PobierzPlikiStir(string typ, string data, string sDataOd, string sDataDo) {
            // Lists sent files from wyslane_pliki in the second database, ordered by sending date
            // with the newest first, then by sent file name within one date. Unlike the other list
            // actions, dates here use the dd.MM.yyyy format.
            List<PlikSTIR> oLista = new List<PlikSTIR>();

            DateTime dataOd = DateTime.ParseExact(sDataOd, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
            DateTime dataDo = DateTime.Now;

            string sqlSelect = "select cast(NAZWAWYSLANEGOPLIKU AS varchar(100) character SET UTF8), DATAWYLANIA, cast(NAZWAODEBRANEGOPLIKU AS varchar(100) character SET UTF8), DATAODEBRANIA, SKWYSYLANY, SKODEBRANY, SKWLASNAWYSLANY, SKWLASNAODEBRANY, saBledy from wyslane_pliki where DATAWYLANIA>=@dataOd";

            try {
                FbConnection fc = new FbConnection(PolaczenieFB_STIR);
                fc.Open();
                try {
                    if (!sDataDo.Equals("nil")) {
                        sqlSelect+=" and DATAWYLANIA<@dataDo ";
                        dataDo = DateTime.ParseExact(sDataDo, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        dataDo = dataDo.AddDays(1);
                    };
                    // Any typ other than "0" limits the list to rows whose received-file name is
                    // still empty.
                    if (typ!="0") {
                        sqlSelect+=" and NAZWAODEBRANEGOPLIKU='' "; //pliki czekajace na odbior;
                    };

                    sqlSelect+=" order by DATAWYLANIA desc, NAZWAWYSLANEGOPLIKU asc";
                    FbCommand cmd = new FbCommand(sqlSelect, fc);
                    cmd.Parameters.Add("@dataOd", FbDbType.Date).Value = dataOd;
                    if (!sDataDo.Equals("nil")) {
                        cmd.Parameters.Add("@dataDo", FbDbType.Date).Value = dataDo;
                    }

                    FbDataReader r = cmd.ExecuteReader();
                    while (r.Read()) {
                        // The receive date is first read as text. Empty text is returned as an
                        // empty string. Otherwise the same column is read again as a date and
                        // formatted down to the second.
                        string sdop=r.GetString(3);
                        if (!sdop.Equals("")) {
                            sdop=r.GetDateTime(3).ToString("dd.MM.yyyy HH:mm:ss");
                        } else {
                            sdop="";
                        }
                        oLista.Add(new PlikSTIR {
                            NazwaWyslanegoPliku = r.GetValue(0).ToString(),
                            DataWyslanegoPliku = r.GetDateTime(1).ToString("dd.MM.yyyy HH:mm:ss"),
                            NazwaOderbanegoPliku = r.GetValue(2).ToString(),
                            DataOderbanegoPliku = sdop,
                            SkWysylana = r.GetString(4),
                            SkOdebrana = r.GetString(5),
                            SkWysylanaWyliczona = r.GetString(6),
                            SkOdebranaWyliczona = r.GetString(7),
                            SaBledy = r.GetInt64(8).Equals(1)
                        });
                    }
                } finally {
                    fc.Close();
                }
            } catch (Exception e) { 
                _log.LogInformation(e.ToString());
                return null;
            }
            return oLista.AsEnumerable();
        }


        //blokady
        [Authorize]
        [HttpGet("[action]/{data}")]
        public ParametryGeneracjiPlikuBlokad PobierzParametryBlokadSTIR() {
            // Builds the file-generation settings from the rows of parametry whose names start
            // with ParBlokSTIR20_. Every field starts empty or false, so a parameter missing from
            // the table keeps its default. Each row is tested against every known name with
            // IndexOf, so a row sets whichever fields have names that occur inside its own name.
            ParametryGeneracjiPlikuBlokad oParametryGeneracjiBlokSTIR = new ParametryGeneracjiPlikuBlokad {
                AutomatycznaGeneracjaPliku = false,
                GodzinaGeneracji = "",
                WylijDoAsseco = false,
                AdresIPAsseco = "",
                UzytkownikAsseco = "",
                HasloAsseco = "",
                CertyfikatAsseco = "",
                HasloDoCertyfikatu = "",
                WyslijDoDefbank = false,
                AdresIPDefbank = "",
                UzytkownikDefbank = "",
                HasloDefbank = "",
                KatalogDefbank = "",
                Stir30 = false
            };

            // In LIKE the underscore matches any single character, so the pattern also admits
            // names with some other character in that position. Only rows whose names contain one
            // of the exact strings tested below change a field.
            string sqlSelect = "select nazwa, wartosc, wartoscB from parametry where nazwa like 'ParBlokSTIR20_%' ";
            bool administrator = this.User.FindFirst("Administrator").Value.Equals("1"); //hasła serwerów odkodowane tylko dla administratora
            try {
                FbConnection fc = new FbConnection(PolaczenieFB);
                fc.Open();
                try {
                    FbCommand cmd = new FbCommand(sqlSelect, fc);
                    FbDataReader r = cmd.ExecuteReader();
                    while (r.Read()) {
                        if (r.GetValue(0).ToString().IndexOf("ParBlokSTIR20_AutomatycznaGeneracja")>=0) {
                            oParametryGeneracjiBlokSTIR.AutomatycznaGeneracjaPliku=r.GetValue(1).ToString().Equals("1");
                        }
                        if (r.GetValue(0).ToString().IndexOf("ParBlokSTIR20_Godzina")>=0) {
                            oParametryGeneracjiBlokSTIR.GodzinaGeneracji=r.GetValue(1).ToString();
                        }
                        if (r.GetValue(0).ToString().IndexOf("ParBlokSTIR20_WysliDoAsseco")>=0) {
                            oParametryGeneracjiBlokSTIR.WylijDoAsseco=r.GetValue(1).ToString().Equals("1");
                        }
                        if (r.GetValue(0).ToString().IndexOf("ParBlokSTIR20_IPAsseco")>=0) {
                            oParametryGeneracjiBlokSTIR.AdresIPAsseco=r.GetValue(1).ToString();
                        }
                        if (r.GetValue(0).ToString().IndexOf("ParBlokSTIR20_UzytAsseco")>=0) {
                            oParametryGeneracjiBlokSTIR.UzytkownikAsseco=r.GetValue(1).ToString();
                        }
                        if (r.GetValue(0).ToString().IndexOf("ParBlokSTIR20_HasloAsseco")>=0) {
                            oParametryGeneracjiBlokSTIR.HasloAsseco=administrator ? _userRepository.OdkodujHaslo(r.GetValue(1).ToString()) : "";
                        }
                        if (r.GetValue(0).ToString().IndexOf("ParBlokSTIR20_Certyfikat")>=0) {
                            // The certificate is the only value taken from wartoscB rather than
                            // wartosc.
                            oParametryGeneracjiBlokSTIR.CertyfikatAsseco=r.GetValue(2).ToString();
                        }
                        if (r.GetValue(0).ToString().IndexOf("ParBlokSTIR20_HasloDoCertyfikatu")>=0) {
                            oParametryGeneracjiBlokSTIR.HasloDoCertyfikatu=administrator ? _userRepository.OdkodujHaslo(r.GetValue(1).ToString()) : "";
                        }
                        // This check runs after every row, so a null from OdkodujHaslo never
                        // reaches the caller in this field.
                        if (oParametryGeneracjiBlokSTIR.HasloDoCertyfikatu==null) {
                            oParametryGeneracjiBlokSTIR.HasloDoCertyfikatu="";
                        }
                        if (r.GetValue(0).ToString().IndexOf("ParBlokSTIR20_WysliDoDefbank")>=0) {
                            oParametryGeneracjiBlokSTIR.WyslijDoDefbank=r.GetValue(1).ToString().Equals("1");
                        }
                        if (r.GetValue(0).ToString().IndexOf("ParBlokSTIR20_IPDefbank")>=0) {
                            oParametryGeneracjiBlokSTIR.AdresIPDefbank=r.GetValue(1).ToString();
                        }
                        if (r.GetValue(0).ToString().IndexOf("ParBlokSTIR20_UzytkownikDefbank")>=0) {
                            oParametryGeneracjiBlokSTIR.UzytkownikDefbank=r.GetValue(1).ToString();
                        }
                        if (r.GetValue(0).ToString().IndexOf("ParBlokSTIR20_HasloDefbank")>=0) {
                            oParametryGeneracjiBlokSTIR.HasloDefbank=administrator ? _userRepository.OdkodujHaslo(r.GetValue(1).ToString()) : "";
                        }
                        if (r.GetValue(0).ToString().IndexOf("ParBlokSTIR20_KatalogDefbank")>=0) {
                            oParametryGeneracjiBlokSTIR.KatalogDefbank=r.GetValue(1).ToString();
                        }
                        if (r.GetValue(0).ToString().IndexOf("ParBlokSTIR20_Stir30")>=0) {
                            oParametryGeneracjiBlokSTIR.Stir30=r.GetValue(1).ToString().Equals("1");
                        }
                    }
                } finally {
                    fc.Close();
                }
            } catch (Exception e) {
                _log.LogInformation(e.ToString());
                return null;
            }
            return oParametryGeneracjiBlokSTIR;
        }
        


        //pozostale komunikaty
        public string BoolToStr(bool b) {
            // Produces the "1"/"0" text form, the same form the flag comparisons in this
            // controller read back.
            if (b) return "1"; else return "0";
        }
    }
}
