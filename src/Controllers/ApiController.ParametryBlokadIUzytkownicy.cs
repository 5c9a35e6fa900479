/*
 * Exposes authorized HTTP endpoints on the shared API controller that read and write a Firebird
 * database over the connection string PolaczenieFB. The endpoints save the settings for generating
 * the blocking file, list that file's generation logs, list system users with their permission
 * flags, and report the state of a queued task. Others copy account-template groups, confirm a
 * contract representative and queue a CRM task. Tasks are rows in Wyciagi_Zadania: the save
 * methods insert or update them and return the new id, and DajImportKlienta reads a row's status
 * back by id. Every write endpoint returns WynikZapisania, with Odpowiedz "OK" on success and "!"
 * on failure, in which case Wynik1 carries the exception text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using FirebirdSql.Data.FirebirdClient;
using DaldeZo.Repositories;
using DaldeZo.Wspolne;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using System.Globalization;

namespace DaldeZo.Controllers
{
    public partial class ApiController:Controller
    {
        /// <summary>
        /// Saves every blocking-file setting as its own database parameter. When TypPrzyZapisie is
        /// 1 it also queues a task and returns that task's id in Wynik1.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZapiszParametryGeneracjiBlokadStir([FromBody] ParametryGeneracjiPlikuBlokad dane)
        {
            // Starts as success; only the catch below switches Odpowiedz to "!".
            WynikZapisania wynik = new WynikZapisania()
            {
                Odpowiedz = "OK",
                Wynik1 = "",
                Wynik2 = ""
            };

            try
            {
                // Parameters are written one call at a time in this order. If a later call throws,
                // the values already written are not undone here, and the method returns "!" with
                // some settings already changed.
                ZapiszParametrBazy("ParBlokSTIR20_AutomatycznaGeneracja", BoolToStr(dane.AutomatycznaGeneracjaPliku));
                ZapiszParametrBazy("ParBlokSTIR20_Godzina", dane.GodzinaGeneracji);
                ZapiszParametrBazy("ParBlokSTIR20_WysliDoAsseco", BoolToStr(dane.WylijDoAsseco));
                ZapiszParametrBazy("ParBlokSTIR20_IPAsseco", dane.AdresIPAsseco);
                ZapiszParametrBazy("ParBlokSTIR20_UzytAsseco", dane.UzytkownikAsseco);
                // Both passwords go through ZakodujHaslo before they are stored.
                // DajUzytkownikowSystemu reverses user passwords with OdkodujHaslo, so a new
                // secret setting should use the same pair.
                ZapiszParametrBazy("ParBlokSTIR20_HasloAsseco", _userRepository.ZakodujHaslo(dane.HasloAsseco));
                ZapiszParametrBazy("ParBlokSTIR20_HasloDoCertyfikatu", _userRepository.ZakodujHaslo(dane.HasloDoCertyfikatu));
                // The certificate goes through ZapiszParametrBazyB, not ZapiszParametrBazy, which
                // is used for the text values.
                ZapiszParametrBazyB("ParBlokSTIR20_Certyfikat", dane.CertyfikatAsseco);
                ZapiszParametrBazy("ParBlokSTIR20_WysliDoDefbank", BoolToStr(dane.WyslijDoDefbank));
                ZapiszParametrBazy("ParBlokSTIR20_IPDefbank", dane.AdresIPDefbank);
                ZapiszParametrBazy("ParBlokSTIR20_UzytkownikDefbank", dane.UzytkownikDefbank);
                ZapiszParametrBazy("ParBlokSTIR20_HasloDefbank", _userRepository.ZakodujHaslo(dane.HasloDefbank));
                ZapiszParametrBazy("ParBlokSTIR20_KatalogDefbank", dane.KatalogDefbank);
                // The flag is converted inline to "1" or "0" instead of through BoolToStr, which
                // the other flags use.
                ZapiszParametrBazy("ParBlokSTIR20_Stir30", dane.Stir30 ? "1" : "0");

                // Only TypPrzyZapisie equal to 1 queues a task. Any other value saves the settings
                // and returns "OK" with an empty Wynik1.
                if(dane.TypPrzyZapisie==1)
                {
                    FbConnection cb = new FbConnection(PolaczenieFB);
                    cb.Open();

                    try
                    {
                        // RETURNING id delivers the generated key through the output parameter
                        // named "id" added below. The casts make Firebird store the text as UTF8.
                        string qs = "insert into Wyciagi_Zadania (TypZadania,Opis,OpisZadania) values (@TypZadania,cast(@Opis as varchar(500) character set UTF8),cast(@OpisZadania as varchar(500) character set utf8) ) returning id";
                        

                        FbCommand insertCommand = new FbCommand(qs, cb);
                        insertCommand.Parameters.Add("@TypZadania", FbDbType.Integer).Value = "373";
                        insertCommand.Parameters.Add("@Opis", FbDbType.Text).Value = "Czekam na uruchomienie";
                        insertCommand.Parameters.Add("@OpisZadania", FbDbType.Text).Value = "";
                        // The two checks run in order, so the second one can overwrite the first
                        // text. With both flags set the combined message wins; with neither set
                        // OpisZadania stays empty.
                        if (dane.WylijDoAsseco)
                        {
                            insertCommand.Parameters["@OpisZadania"].Value = "Sprawdź połączenie z serwerem SFTP Asseco";
                        }
                        if (dane.WyslijDoDefbank)
                        {
                            insertCommand.Parameters["@OpisZadania"].Value = dane.WylijDoAsseco ? "Sprawdź połączenie z serwerem SFTP Asseco i z serwerem defBank" : "Sprawdź połączenie z serwerem defBank";
                        }
                        FbParameter parametrId = new FbParameter("id", FbDbType.BigInt)
                        {
                            Direction = System.Data.ParameterDirection.Output
                        };
                        insertCommand.Parameters.Add(parametrId);
                        insertCommand.ExecuteNonQuery();

                        
                        // The new task id goes back to the client, which can pass it to
                        // DajImportKlienta to follow the task's status.
                        wynik.Wynik1 = parametrId.Value.ToString();

                        _log.LogInformation("Nadany ID: " + parametrId.Value.ToString() );
                        
                    }
                    finally
                    {
                        // Runs even when the insert throws, so the connection is closed before the
                        // outer catch builds the "!" result.
                        cb.Close();
                    }
                }
            }
            catch(Exception e)
            {
                _log.LogInformation(e.ToString());
                wynik.Odpowiedz = "!";
                wynik.Wynik1= e.ToString();
            }
            return wynik;
        }


        /// <summary>
        /// Returns log rows from STIR20_Logi, newest id first, from sDataOd onward. sDataDo either
        /// bounds the range or is the literal "nil", which means no upper bound. Returns null when
        /// the query fails.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{data}/{sDataOd}/{sDataDo}")]
        public IEnumerable<LogGeneracjiPlikuBlokad> PobierzLogiGeneracjiPlikuBlokad(string data,string sDataOd,string sDataDo)
        {
            List<LogGeneracjiPlikuBlokad> Lista = new List<LogGeneracjiPlikuBlokad>();

            
            // Parsed before the try block, so a value not in yyyy-MM-dd form throws out of the
            // method instead of producing the null result below.
            DateTime dataOD = DateTime.ParseExact(sDataOd, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            // This default is never bound to the query. It is replaced, and used, only when
            // sDataDo is a real date.
            DateTime dataDo = DateTime.Now;
            string qsLOGI = "select ID, Data, cast(Opis AS BLOB character SET UTF8) as O, NazwaPliku from STIR20_Logi where data>=@dataOd";


            try
            {
                FbConnection cb = new FbConnection(PolaczenieFB);
                cb.Open();

                try
                {
                    
                    // The filter and the parameter below are added under the same "nil" test. They
                    // must stay paired, or the SQL will name @dataDo without a bound value, or
                    // bind a value the SQL never uses.
                    if (!sDataDo.Equals("nil"))
                    {
                        qsLOGI = qsLOGI + " and data<@dataDo ";
                        dataDo = DateTime.ParseExact(sDataDo, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        // The end date is made exclusive by moving it one day forward. For a
                        // sDataDo of day D the filter becomes data < D+1, so rows written on day D
                        // are still included.
                        dataDo = dataDo.AddDays(1);
                    }
                    qsLOGI = qsLOGI + " order by id desc";
                    FbCommand selectCommand = new FbCommand(qsLOGI, cb);

                    selectCommand.Parameters.Add("@dataOd", FbDbType.Date).Value = dataOD;
                    if (!sDataDo.Equals("nil"))
                    {
                        selectCommand.Parameters.Add("@dataDo", FbDbType.Date).Value = dataDo;
                    }


                    // Columns are read by position, matching the select list: ID, Data, the UTF8
                    // Opis as O, NazwaPliku. Every value is turned into a string, with the date in
                    // the server's current culture format.
                    FbDataReader dr = selectCommand.ExecuteReader();

                    while (dr.Read())
                    {
                        Lista.Add(new LogGeneracjiPlikuBlokad()
                        {
                            ID = dr.GetValue(0).ToString(),
                            DataZapisu = dr.GetValue(1).ToString(),
                            Opis = dr.GetValue(2).ToString(),
                            NazwaPliku = dr.GetValue(3).ToString()
                        });
                    }
                    
                }
                finally
                {
                    cb.Close();
                }
            }
            catch (Exception e)
            {
                _log.LogInformation(e.ToString());
                // Callers get null rather than an empty list on failure. An empty list means the
                // query ran and matched nothing.
                return null;
            }


            return Lista.AsEnumerable();
        }


        /// <summary>
        /// Returns every user with profile, permission flags and assigned bank units. Passwords are
        /// filled only when the calling user's Administrator claim is "1". Returns null on any
        /// failure.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<UzytkownikSystemu> DajUzytkownikowSystemu(string data)
        {
            List<UzytkownikSystemu> Lista = new List<UzytkownikSystemu>();
            try
            {
                FbConnection cb = new FbConnection(PolaczenieFB);
                cb.Open();
                // A missing Administrator claim makes .Value throw. The outer catch then returns
                // null instead of a list.
                bool administrator = this.User.FindFirst("Administrator").Value.Equals("1"); //hasła odkodowane tylko dla administratora

                try
                {
                    // GJednostkiBanku is shared state on the controller. On every call it is
                    // emptied and refilled with all units numbered above zero, before the user
                    // rows are read.
                    GJednostkiBanku.Clear();

                    string qsJednostkiBanku = "select NumerJednostki, cast(Nazwa AS varchar(100) character SET UTF8) as NW from JednostkiBanku where NumerJednostki>0";

                    FbCommand JednostkiBanku = new FbCommand(qsJednostkiBanku, cb);

                    FbDataReader drJ = JednostkiBanku.ExecuteReader();

                    while (drJ.Read())
                    {
                        GJednostkiBanku.Add(new JednostkaBanku()
                        {
                            Nr_jednostki = drJ.GetValue(0).ToString(),
                            Nazwa_jednostki = drJ.GetValue(1).ToString()
                        });

                    }

                    // The column order of this select fixes the numeric indexes used when the rows
                    // are mapped below. For example, haslo is index 26 and jednostkiBanku is index
                    // 7. A new column appended at the end keeps the existing indexes valid; one
                    // inserted in the middle shifts them all.
                    string qs = "select id,  cast(login as varchar(50) character set utf8) as login, " +
                        " cast(imie AS varchar(100) character SET UTF8) as imie, cast(nazwisko AS varchar(100) character SET UTF8) as nazwisko, " +
                        " administrator, WIDZIPRACOWNIKOW ,  cast(STANOWISKO as varchar(50) character set utf8) as stanowisko, " +
                        " jednostkiBanku,ks,ks_1,ks_2,ow,ow_1,ow_2,ow_3,a,a_1,a_2,a_3,u,u_1,u_2,u_3,u_4,u_5,u_6, haslo,"+
                        " autoryzacjaAD, bs, bs_1, bs_2, bs_3, rs, rs_1, rs_2, rs_3, crm, crm_a, crm_1, crm_2, crm_3, crm_4, crm_5"+
                        " from uzytkownicy order by id desc";
                    FbCommand selectCommand = new FbCommand(qs, cb);

                    FbDataReader dr = selectCommand.ExecuteReader();

                    while (dr.Read())
                    {
                        // Each flag column counts as true only when its text is exactly "1". Any
                        // other value, including NULL, gives false.
                        Lista.Add(new UzytkownikSystemu()
                        {
                            Id = dr.GetValue(0).ToString(),
                            Login = dr.GetValue(1).ToString(),
                            Imie= dr.GetValue(2).ToString(),
                            Nazwisko = dr.GetValue(3).ToString(),
                            ImieInazwisko = (dr.GetValue(2).ToString() +" " +dr.GetValue(3).ToString()).Trim(),
                            Administrator= dr.GetValue(4).ToString().Equals("1"),
                            WidziPracownikow = dr.GetValue(5).ToString().Equals("1"),
                            Stanowisko = dr.GetValue(6).ToString(),
                            Haslo = administrator ? _userRepository.OdkodujHaslo(dr.GetValue(26).ToString()) : "",
                            PowtorzHaslo = administrator ? _userRepository.OdkodujHaslo(dr.GetValue(26).ToString()) : "",
                            Ks = dr.GetValue(8).ToString().Equals("1"),
                            Ks_1 = dr.GetValue(9).ToString().Equals("1"),
                            Ks_2 = dr.GetValue(10).ToString().Equals("1"),
                            Ow = dr.GetValue(11).ToString().Equals("1"),
                            Ow_1 = dr.GetValue(12).ToString().Equals("1"),
                            Ow_2 = dr.GetValue(13).ToString().Equals("1"),
                            Ow_3 = dr.GetValue(14).ToString().Equals("1"),
                            A = dr.GetValue(15).ToString().Equals("1"),
                            A_1 = dr.GetValue(16).ToString().Equals("1"),
                            A_2 = dr.GetValue(17).ToString().Equals("1"),
                            A_3 = dr.GetValue(18).ToString().Equals("1"),
                            U = dr.GetValue(19).ToString().Equals("1"),
                            U_1 = dr.GetValue(20).ToString().Equals("1"),
                            U_2 = dr.GetValue(21).ToString().Equals("1"),
                            U_3 = dr.GetValue(22).ToString().Equals("1"),
                            U_4 = dr.GetValue(23).ToString().Equals("1"),
                            U_5 = dr.GetValue(24).ToString().Equals("1"),
                            U_6 = dr.GetValue(25).ToString().Equals("1"),
                            JednostkiBanku = WylistujJednostkiBanku(dr.GetValue(7).ToString()),
                            AutoryzacjaAD = dr.GetValue(27).ToString().Equals("1"),
                            Bs = dr.GetValue(28).ToString().Equals("1"),
                            Bs_1 = dr.GetValue(29).ToString().Equals("1"),
                            Bs_2 = dr.GetValue(30).ToString().Equals("1"),
                            Bs_3 = dr.GetValue(31).ToString().Equals("1"),
                            Rs= dr.GetValue(32).ToString().Equals("1"),
                            Rs_1 = dr.GetValue(33).ToString().Equals("1"),
                            Rs_2 = dr.GetValue(34).ToString().Equals("1"),
                            Rs_3 = dr.GetValue(35).ToString().Equals("1"),
                            Crm = dr.GetValue(36).ToString().Equals("1"),
                            Crm_a  = dr.GetValue(37).ToString().Equals("1"),
                            Crm_1 = dr.GetValue(38).ToString().Equals("1"),
                            Crm_2 = dr.GetValue(39).ToString().Equals("1"),
                            Crm_3 = dr.GetValue(40).ToString().Equals("1"),
                            Crm_4 = dr.GetValue(41).ToString().Equals("1"),
                            Crm_5 = dr.GetValue(42).ToString().Equals("1"),
                        });
                    }

                        
                }
                finally
                {
                    // Closes the connection after both readers, also when mapping a row throws.
                    cb.Close();
                }
            }
            catch (Exception e)
            {
                _log.LogInformation(e.ToString());
                return null;
            }


            return Lista.AsEnumerable();
        }


        /// <summary>
        /// Reports the state of the Wyciagi_zadania task with the given id by mapping its status to
        /// Odpowiedz. Status 100 gives "OK" with the itmp4 result in Wynik1. A status above 100
        /// gives "!" with the description. Any lower status leaves "Czekaj", so the client waits
        /// and asks again.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public WynikZapisania DajImportKlienta(string id,string data)
        {
            WynikZapisania wynik = new WynikZapisania()
            {
                Odpowiedz = "Czekaj",
                Wynik1 = "",
                Wynik2 = ""
            };

            string status = "";
            string opis = "";
            string wyniki_do_dzialu = "";

            try
            {
                using FbConnection cb = new FbConnection(PolaczenieFB);
                cb.Open();

                string qs = "select status, cast(opis as varchar(500) character set UTF8),itmp4 from Wyciagi_zadania where id=@id";
                
                FbCommand selectCommand = new FbCommand(qs, cb);
                selectCommand.Parameters.Add("@id", FbDbType.BigInt).Value = id;

                FbDataReader dr = selectCommand.ExecuteReader();

                // If several rows matched, the last one read would win. If none matched, status
                // stays empty.
                while (dr.Read())
                {
                    status = dr.GetValue(0).ToString();
                    opis = dr.GetValue(1).ToString();
                    wyniki_do_dzialu = dr.GetValue(2).ToString();
                }

                cb.Close();

                wynik.Wynik2 = opis;

                // Status 150 returns at once with the description as the error text. Its result is
                // the same as the general check for statuses above 100 further down.
                if (status == "150")
                {
                    wynik.Odpowiedz = "!";
                    wynik.Wynik1 = opis;
                    return wynik;
                }
                if (status == "100")
                {
                    wynik.Odpowiedz = "OK";
                    wynik.Wynik1 = wyniki_do_dzialu;
                    wynik.Wynik2 = opis;
                }
                // With no matching row, status is empty and Int32.Parse throws, so the catch
                // returns "!" with the exception text. Status 100 does not pass this check, so the
                // "OK" set just above stands.
                if (Int32.Parse(status) > 100)
                {
                    wynik.Odpowiedz = "!";
                    wynik.Wynik1 = opis;
                }
            }
            catch (Exception e)
            {
                _log.LogInformation(e.ToString());
                wynik.Odpowiedz = "!";
                wynik.Wynik1 = e.ToString();
                return wynik;
            }
            return wynik;
        }


        /// <summary>
        /// Copies the account templates of group IdGrupyKtoraKopiujemy. Typ "1" copies them into a
        /// newly created group named NazwaNowejGrupy. Typ "2" merges them into existing group
        /// IdIstniejacego. Wynik1 returns the target group id; any other Typ only reads and returns
        /// "OK" with an empty Wynik1.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania KopiujGrupeKont([FromBody] KopiowanieKonta dane)
        {
            WynikZapisania wynik = new WynikZapisania()
            {
                Odpowiedz = "OK",
                Wynik1 = "",
                Wynik2 = ""
            };
            // All source templates are loaded into this list before any write, so the inserts
            // below never read the table they are changing.
            List<GrupaKontD> Lista = new List<GrupaKontD>();
            try
            {
                FbConnection cb = new FbConnection(PolaczenieFB);
                cb.Open();

                try
                {
                    // Rows come newest id first and are written in that order. In the copy, the
                    // newest source template therefore gets the lowest new id.
                    string qs = "select id, idN, cast(szablon_konta as varchar(50) character set utf8) as nazwa from konta_grupyD "+
                        "where idN=@id order by id desc";

                    FbCommand selectCommand = new FbCommand(qs, cb);
                    selectCommand.Parameters.Add("@id", FbDbType.BigInt).Value = dane.IdGrupyKtoraKopiujemy;

                    FbDataReader dr = selectCommand.ExecuteReader();

                    while (dr.Read())
                    {
                        Lista.Add(new GrupaKontD()
                        {
                            Id= dr.GetValue(0).ToString(),
                            IdN = dr.GetValue(1).ToString(),
                            SzablonKonta = dr.GetValue(2).ToString()
                        });
                    }
                    

                    if(dane.Typ.Equals("1"))
                    {
                        string noweId = "";
                        // Creates the new group header first, because its returned id is the idn
                        // every copied template row needs.
                        string qsGrupaK = "insert into konta_grupyN (nazwa) values (cast(@nazwa as varchar(50) character set UTF8)) returning id";


                        FbCommand insertCommandGK = new FbCommand(qsGrupaK, cb);
                        insertCommandGK.Parameters.Add("@nazwa", FbDbType.Text).Value = dane.NazwaNowejGrupy;
                        FbParameter parametrId = new FbParameter("id", FbDbType.BigInt)
                        {
                            Direction = System.Data.ParameterDirection.Output
                        };
                        insertCommandGK.Parameters.Add(parametrId);
                        insertCommandGK.ExecuteNonQuery();

                        noweId = parametrId.Value.ToString(); 

                        // Each template is inserted in its own statement with no transaction
                        // around the loop. A failure partway leaves the new group with only some
                        // templates, and the method returns "!".
                        foreach(GrupaKontD item in Lista)
                        {
                            string qsGrupaD = "insert into konta_grupyd (szablon_konta,idn) values (cast(@nazwa as varchar(50) character set UTF8),@idn) returning id";

                            FbCommand insertCommandGD = new FbCommand(qsGrupaD, cb);
                            insertCommandGD.Parameters.Add("@nazwa", FbDbType.Text).Value = item.SzablonKonta;
                            insertCommandGD.Parameters.Add("@idn", FbDbType.BigInt).Value = noweId;

                            insertCommandGD.ExecuteNonQuery();
                        }


                        
                        wynik.Odpowiedz = "OK";
                        wynik.Wynik1 = noweId;

                    }


                    if(dane.Typ.Equals("2"))
                    {
                        foreach (GrupaKontD item in Lista)
                        {
                            // UPDATE OR INSERT matched on (szablon_konta, idn) means a template
                            // the target group already holds is not duplicated. Repeating the
                            // merge with the same source adds no extra rows.
                            string qsGrupaD = "update or insert into konta_grupyd (szablon_konta,idn) values (cast(@nazwa as varchar(50) character set UTF8),@idn) matching (szablon_konta,idn)";

                            FbCommand insertCommandGD = new FbCommand(qsGrupaD, cb);
                            insertCommandGD.Parameters.Add("@nazwa", FbDbType.Text).Value = item.SzablonKonta;
                            insertCommandGD.Parameters.Add("@idn", FbDbType.BigInt).Value = dane.IdIstniejacego;

                            insertCommandGD.ExecuteNonQuery();
                        }



                        wynik.Odpowiedz = "OK";
                        wynik.Wynik1 = dane.IdIstniejacego;
                    }


                }
                finally
                {
                    // Closes the connection on both the success and the failure path, before the
                    // outer catch runs.
                    cb.Close();
                }
            }
            catch (Exception e)
            {
                _log.LogInformation(e.ToString());
                wynik.Odpowiedz = "!";
                wynik.Wynik1 = e.ToString();
                return wynik;
            }
            return wynik;
        }

        /// <summary>
        /// Marks a client and/or an account as contract representative, sets the given task's
        /// status to 10, and completes its type-1005 subtasks. Each update runs as a separate
        /// statement.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZatwierdzReprezentantaUmowy([FromBody] ZatwierdzKlientaUmowy dane)
        {
            WynikZapisania wynik = new WynikZapisania()
            {
                Odpowiedz = "OK",
                Wynik1 = "",
                Wynik2 = ""
            };
            try
            {
                FbConnection cb = new FbConnection(PolaczenieFB);
                cb.Open();

                try
                {
                    // An id of "0" means nothing to mark, so that update is skipped. A null id
                    // makes Equals throw, and the method returns "!".
                    if (!dane.IdKlienta.Equals("0"))
                    {
                        string qsF = "update klienci_inni set reprezentant_umowy=1 where id=@id";
                        FbCommand updateCommand = new FbCommand(qsF, cb);
                        updateCommand.Parameters.Add("@id", FbDbType.BigInt).Value = dane.IdKlienta;
                        updateCommand.ExecuteNonQuery();
                    }
                    if (!dane.IdKonta.Equals("0"))
                    {
                        string qsF = "update konta_inni set reprezentant_umowy=1 where id=@id";
                        FbCommand updateCommand = new FbCommand(qsF, cb);
                        updateCommand.Parameters.Add("@id", FbDbType.BigInt).Value = dane.IdKonta;
                        updateCommand.ExecuteNonQuery();
                    }


                    // The parent task's status is set whichever of the two ids above were "0".
                    string qsF1 = "update wyciagi_zadania set status=10 where id=@id";
                    FbCommand updateCommand1 = new FbCommand(qsF1, cb);
                    updateCommand1.Parameters.Add("@id", FbDbType.BigInt).Value = dane.IdZadania;
                    updateCommand1.ExecuteNonQuery();


                    // Only child tasks of type 1005 linked through IDZadaniaNadrzednego are
                    // closed. They get status 100, which DajImportKlienta reports as "OK", plus a
                    // fixed description and the current time.
                    string qsFz = "update wyciagi_zadania set status=100, Opis=cast(@Opis as varchar(500) character set utf8), DATAWYKONANIA=@dataWykonania where TypZadania=1005 and IDZadaniaNadrzednego=@id";
                    FbCommand updateCommandz = new FbCommand(qsFz, cb);
                    updateCommandz.Parameters.Add("@Opis", FbDbType.Text).Value = "Reprezentant Umowy został wybrany";
                    updateCommandz.Parameters.Add("@id", FbDbType.BigInt).Value = dane.IdZadania;
                    updateCommandz.Parameters.Add("@dataWykonania", FbDbType.TimeStamp).Value = DateTime.Now;
                    updateCommandz.ExecuteNonQuery();
                }
                finally
                {
                    cb.Close();
                }
            }
            catch (Exception e)
            {
                _log.LogInformation(e.ToString());
                wynik.Odpowiedz = "!";
                wynik.Wynik1 = e.ToString();
                return wynik;
            }
            return wynik;
        }


        /// <summary>
        /// Queues a CRM task in Wyciagi_Zadania, starting in the "waiting to run" state. Wynik1
        /// returns the new task id, and Wynik2 repeats the stored description.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZapiszZadanieCRM([FromBody] ZadanieCRM zadanie)
        {
            WynikZapisania wynik = new WynikZapisania()
            {
                Odpowiedz = "OK",
                Wynik1 = "",
                Wynik2 = ""
            };
            string zwrotId = "";

            try
            {
                FbConnection cb = new FbConnection(PolaczenieFB);
                cb.Open();

                try
                {
                    string qs = "insert into Wyciagi_Zadania (TypZadania,iTmp1,Opis,stmp1,OpisZadania,Modul) "+
                        "values  (@TypZadania,@iTmp1,cast(@Opis as varchar(500) character set UTF8),@stmp1, "+
                        "cast(@OpisZadania as varchar(500) character set utf8),@modul ) returning id";


                    FbCommand insertCommand = new FbCommand(qs, cb);
                    // Only Typ "1" adds the @TypZadania, @stmp1 and @OpisZadania parameters. For
                    // any other Typ the insert runs without values for them and ends in the inner
                    // catch, which returns "!".
                    if (zadanie.Typ.Equals("1"))
                    {
                        insertCommand.Parameters.Add("@TypZadania", FbDbType.BigInt).Value = 21;
                        insertCommand.Parameters.Add("@stmp1", FbDbType.Text).Value = "";
                        insertCommand.Parameters.Add("@OpisZadania", FbDbType.Text).Value = "Pobierz Klientów CRM";
                    }

                    insertCommand.Parameters.Add("@modul", FbDbType.BigInt).Value = zadanie.Modul;
                    // iTmp1 always starts at 0 and Modul is taken directly from the request.
                    insertCommand.Parameters.Add("@iTmp1", FbDbType.BigInt).Value = 0;
                    insertCommand.Parameters.Add("@Opis", FbDbType.Text).Value = "Czekam na uruchomienie zadania";

                    FbParameter parametrId = new FbParameter("id", FbDbType.BigInt)
                        {
                            Direction = System.Data.ParameterDirection.Output
                        };
                        insertCommand.Parameters.Add(parametrId);
                        insertCommand.ExecuteNonQuery();

                    // The id comes from the RETURNING clause through the output parameter. It is
                    // the id DajImportKlienta accepts for tracking the task.
                    zwrotId = parametrId.Value.ToString();
                    wynik.Odpowiedz = "OK";
                    wynik.Wynik1 = zwrotId;
                    wynik.Wynik2 = "Czekam na uruchomienie zadania";
                    // On success the connection is closed here, inside the inner try. There is no
                    // finally block, so each path closes it itself.
                    cb.Close();
                }
                catch (Exception e)
                {
                    // Catches failures after the connection is open, closes it, and returns at
                    // once. The outer catch below therefore handles only failures to create or
                    // open the connection.
                    _log.LogInformation(e.ToString());
                    wynik.Odpowiedz = "!";
                    wynik.Wynik1 = e.ToString();

                    cb.Close();

                    return wynik;
                }
            }
            catch (Exception e)
            {
                _log.LogInformation(e.ToString());
                wynik.Odpowiedz = "!";
                wynik.Wynik1 = e.ToString();
                return wynik;
            }
            return wynik;
        }

    }

    
}
