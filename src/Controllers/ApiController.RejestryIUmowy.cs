/*
 * Provides the HTTP actions for the registry and contract features, working directly on the
 * database named by PolaczenieFB. Each action opens its own connection, runs parameterised SQL and
 * maps the rows into the shared result types. Read actions return null on any exception. Write
 * actions return a WynikZapisania whose Odpowiedz is "OK", or "!" with the exception text in
 * Wynik1. Contract generation and client refresh do not do the work themselves: they insert a
 * Wyciagi_Zadania row and hand back its id, which the task-status actions in the other controller
 * file then poll. Actions with several dependent steps run them inside one transaction, so the
 * steps commit together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Novell.Directory.Ldap;
using DaldeZo.Wspolne;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Extensions.FileProviders;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Authentication;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using Microsoft.Extensions.Logging;



namespace DaldeZo.Controllers
{
    public partial class ApiController : Controller
    {
        /// <summary>
        /// Removes the manager link between one user and one unit. The user is given by SID and
        /// turned into REJESTRY_UZYTKOWNICY.id inside the delete itself, so an unknown SID matches
        /// no row. The affected-row count is never checked, so deleting a link that does not exist
        /// still answers "OK". Only an exception changes Odpowiedz to "!".
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{idUzytkownika}/{idJednostki}/{data}")]
        public WynikZapisania Rejestry_UsunKierownikaZJednostki(string idUzytkownika, string idJednostki, string data)
        {
            WynikZapisania rezultat = new WynikZapisania();
            rezultat.Odpowiedz = "OK";
            try
            {
                using (FbConnection c = new FbConnection(PolaczenieFB))
                {
                    c.Open();
                    FbCommand command = new FbCommand("delete from REJESTRY_KIEROWNICY where ID_PRACOWNIKA=(select id from REJESTRY_UZYTKOWNICY where sid=@ID_PRACOWNIKA) and ID_JEDNOSTKIZESPOLU=@ID_JEDNOSTKIZESPOLU",c);
                    command.Parameters.Add("@ID_PRACOWNIKA", FbDbType.Text).Value= idUzytkownika;
                    command.Parameters.Add("@ID_JEDNOSTKIZESPOLU", FbDbType.BigInt).Value = idJednostki;
                    command.ExecuteNonQuery();
                }
            }
            catch(Exception ex)
            {
                // The full exception text, stack trace included, is returned to the caller in
                // Wynik1 as well as written to the log.
                rezultat.Odpowiedz = "!";
                rezultat.Wynik1 = ex.ToString();
                _log.LogInformation(ex.ToString());           
                return rezultat;
            }
            return rezultat;
        }
        /// <summary>
        /// Lists the registry users the caller may see, each with the units it belongs to. What is
        /// visible depends on the caller's role. A plain user sees only their own row. A manager
        /// sees every user who shares at least one unit with them. A registry administrator sees
        /// everyone. Returns null if anything fails.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<Rejestry_Pracownik> Rejestry_Pracownicy(string data)
        {
            List<Rejestry_Pracownik> lista = new List<Rejestry_Pracownik>();
            try
            {
                using (FbConnection c = new FbConnection(PolaczenieFB))
                {
                    c.Open();
                    string polecenie = "";
                    List<Rejestry_JednostkiPracownika> jednostkiPracownika = new List<Rejestry_JednostkiPracownika>();

                    FbCommand command = new FbCommand("", c);
                    // Both role checks run on the connection that is already open, before any
                    // query. If both are true, the administrator query wins because it is assigned
                    // last below.
                    bool administrator = CzyAdministratorRejestrow(c);
                    bool kierownik = CzyKierownikRejestrow(c);

                    // All user-to-unit assignments are loaded once, with no filter, and matched to
                    // users in memory further down.
                    polecenie = "select j.SID, j.ID_JEDNOSTKI, cast(n.nazwa as varchar(100) character set utf8) from REJESTRY_UZYT_JEDNOSTKI j left join REJESTRY_JEDNOSTKA_ZESPOL n on n.id=j.ID_JEDNOSTKI ";
                    command.CommandText = polecenie;
                    FbDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        jednostkiPracownika.Add(new Rejestry_JednostkiPracownika { Id = reader.GetString(1), Text = reader.GetString(2), Sid = reader.GetString(0) });
                    }
                    reader.Close();
                    command.Parameters.Clear();
                    // Default query, used when the caller has neither role: only the row whose SID
                    // equals the caller's SID claim.
                    command.CommandText = "select u.id, cast(u.Nazwa AS varchar(50) character SET UTF8), cast(u.Sid AS varchar(50) character SET UTF8), r.id, cast(r.nazwa as varchar(100) character set utf8) from REJESTRY_UZYTKOWNICY u left join REJESTRY_ROLE r on u.ID_ROLA=r.id where u.sid = @sid order by u.nazwa asc";
                    command.Parameters.Add("@sid", FbDbType.Text).Value = User.FindFirst("SID").Value;

                    if (kierownik)
                    {
                        command.Parameters.Clear();
                        // Manager query: every user whose SID appears in a unit that the caller's
                        // SID is also assigned to. The parameters are cleared first because the
                        // default query already added @sid.
                        command.CommandText = "select u.id, cast(u.Nazwa AS varchar(50) character SET UTF8), cast(u.Sid AS varchar(50) character SET UTF8), r.id, cast(r.nazwa as varchar(100) character set utf8) from REJESTRY_UZYTKOWNICY u left join REJESTRY_ROLE r on u.ID_ROLA=r.id where u.sid in (select SID from REJESTRY_UZYT_JEDNOSTKI where id_jednostki in (select ID_JEDNOSTKI from REJESTRY_UZYT_JEDNOSTKI where sid=@sid))order by u.nazwa asc";
                        command.Parameters.Add("@sid", FbDbType.Text).Value = User.FindFirst("SID").Value;
                    }
                    if (administrator)
                    {
                        command.Parameters.Clear();
                        // The administrator query takes no parameter, so the parameter list is
                        // cleared and left empty.
                        command.CommandText = "select u.id, cast(u.Nazwa AS varchar(50) character SET UTF8), cast(u.Sid AS varchar(50) character SET UTF8), r.id, cast(r.nazwa as varchar(100) character set utf8) from REJESTRY_UZYTKOWNICY u left join REJESTRY_ROLE r on u.ID_ROLA=r.id order by u.nazwa asc";
                    }
                    reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // Id carries the user's SID, not the numeric u.id. The role columns come
                        // from a left join and are read with GetValue().ToString(), so a user
                        // without a role gets empty strings instead of an exception. Units are
                        // chosen by comparing each assignment's Sid with this row's SID, so a user
                        // with no assignment gets an empty list.
                        lista.Add(new Rejestry_Pracownik {
                            Id = reader.GetString(2),
                            Text = reader.GetValue(1).ToString(),
                            Id_Rola = reader.GetValue(3).ToString(),
                            Nazwa_Rola = reader.GetValue(4).ToString(),
                            JednostkiPracownika=jednostkiPracownika.FindAll(j => j.Sid == reader.GetString(2))
                        });

                    }                   
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                return null;
            }



            return lista.AsEnumerable();
        }
        /// <summary>
        /// Reads every non-system sequence in the database together with its current value, using
        /// the caller's connection and transaction. The execute block walks rdb$generators and, for
        /// each name, runs gen_id(name, 0), which reads the value without advancing it. Names come
        /// back as padded char(31), so they are trimmed and uppercased to make them comparable with
        /// names built in code.
        /// </summary>
        public List<Rejestry_Generatory> DajListeGeneratorow(FbConnection c, FbTransaction transakcja)
        {
            List<Rejestry_Generatory> lista = new List<Rejestry_Generatory>();

            string polecenie = "execute block returns(" +
                "    out_name char(31), " +
                "   out_value bigint) as begin" +
                "    for select rdb$generator_name from rdb$generators where rdb$system_flag is distinct from 1 into out_name do " +
                "                                begin " +
                "                                    execute statement 'select gen_id(' || out_name || ', 0) from rdb$database' into out_value;" +
                "                       suspend;" +
                "                       end" +
                "                    end";
            FbCommand command = new FbCommand(polecenie,c);
            command.Transaction = transakcja;
            FbDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                lista.Add(new Rejestry_Generatory { Nazwa= reader.GetString(0).ToUpper().Trim(),OstatniID=reader.GetInt64(1)});
            }
            return lista;
        }
        /// <summary>
        /// Lists credit types, each with the last value of the sequence that belongs to it. The
        /// sequence is found by name: "gen_rej_" plus the product code, uppercased, compared with
        /// the names from DajListeGeneratorow. For a product code AB the lookup name is GEN_REJ_AB.
        /// When no such sequence exists, OstatniID stays 0.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<Rejestry_TypyKredytow> Rejestry_TypyKredytow(string data)
        {
            List<Rejestry_TypyKredytow> lista = new List<Rejestry_TypyKredytow>();
            try
            {
                using (FbConnection c = new FbConnection(PolaczenieFB))
                {
                    c.Open();
                    FbTransaction transakcja = c.BeginTransaction();

                    List<Rejestry_Generatory> generatory = DajListeGeneratorow(c, transakcja);
                    FbCommand command = new FbCommand("select id, cast(Nazwa AS varchar(200) character SET UTF8), cast(KOD_PRODUKTU as varchar(10) character set utf8)from REJESTRY_TYPYKREDYTOW order by nazwa asc", c);
                    command.Transaction = transakcja;
                    FbDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        long id_tmp=0;
                        string nazwa = "gen_rej_"+reader.GetString(2);
                        nazwa = nazwa.ToUpper();
                        // Linear search for each type: the first matching name wins and the loop
                        // stops there.
                        for(int i = 0; i < generatory.Count(); i++)
                        {
                            if (generatory[i].Nazwa.Equals(nazwa))
                            {
                                id_tmp = generatory[i].OstatniID;
                                break;
                            }                                
                        }
                        lista.Add(new Rejestry_TypyKredytow { Id = reader.GetString(0), Text = reader.GetString(1), KodProduktu = reader.GetString(2),OstatniID= id_tmp });
                    }
                    transakcja.Commit();
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                return null;
            }



            return lista.AsEnumerable();
        }
        /// <summary>
        /// Returns every application status from REJESTRY_STATUSY_ZAWARCIA ordered by id, or null
        /// on failure.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<Rejestry_StatusWniosku> Rejestry_DajStatusyWnioskow(string data)
        {
            List<Rejestry_StatusWniosku> lista = new List<Rejestry_StatusWniosku>();
            try
            {
                using (FbConnection c = new FbConnection(PolaczenieFB))
                {
                    c.Open();
                    FbTransaction transakcja = c.BeginTransaction();
                    FbCommand command = new FbCommand("select id, cast(Nazwa AS varchar(100) character SET UTF8) from REJESTRY_STATUSY_ZAWARCIA order by id asc", c);
                    command.Transaction = transakcja;
                    FbDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        lista.Add(new Rejestry_StatusWniosku { Id = reader.GetString(0), Text = reader.GetString(1) });
                    }
                    transakcja.Commit();
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                return null;
            }



            return lista.AsEnumerable();
        }

        /// <summary>
        /// Rebuilds the parameters of a queued contract from its task row so they can be shown
        /// again. The task row supplies the main template id (iTmp1) and the Mnk value (stmp).
        /// OdczytajOdpowiedzUmowy then fills in the answers for that template. Every other template
        /// with answers stored under the same task becomes an entry in DodatkoweWzorniki, carrying
        /// its own answers. This is the read side of what WygenerujUmowe writes.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public ParametryGenerowanejUmowy PobierzWygenerowanaUmowe(string id,string data)
        {
            ParametryGenerowanejUmowy rezultat = new ParametryGenerowanejUmowy();
            rezultat.DodatkoweWzorniki = new List<DodatkowyWzornikiDoUmowy>();

            try
            {
                // Makes the legacy code-page encodings available to the whole process, not only to
                // this request.
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                using (FbConnection c = new FbConnection(PolaczenieFB))
                {
                    c.Open();
                    FbTransaction transakcja = c.BeginTransaction();
                    FbCommand command = new FbCommand("select iTmp1,stmp from wyciagi_zadania where id=@id", c);
                    command.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    command.Transaction = transakcja;
                    FbDataReader reader = command.ExecuteReader();
                    // If no task row has this id, IdWzornika and Mnk keep their initial values,
                    // and the answer lookup below runs with them.
                    while(reader.Read())
                    {                      
                        rezultat.IdWzornika =reader.GetInt64(0).ToString();
                        rezultat.Mnk = reader.GetString(1);
                    }
                    OdczytajOdpowiedzUmowy(id, rezultat.IdWzornika, rezultat.ListaOdpowiedzi, c, transakcja);

                    reader.Close();
                    command.Parameters.Clear();
                    // Answers stored under any other template of the same task mark the additional
                    // templates. The main template is left out by the IDWzornika!= condition.
                    command.CommandText= "select IDWzornika from WYCIAGI_UMOWY_ODPOWIEDZI where IDZadania=@IDZadania and IDWzornika!=@IDWzornika";
                    command.Parameters.Add("@IDZadania", FbDbType.BigInt).Value = id;
                    command.Parameters.Add("@IDWzornika", FbDbType.BigInt).Value = rezultat.IdWzornika;
                    command.Transaction = transakcja;
                    reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        DodatkowyWzornikiDoUmowy dod_wzo = new DodatkowyWzornikiDoUmowy();
                        dod_wzo.ListaOdpowiedzi = new List<Odpowiedz>();
                        dod_wzo.IdWzornika = reader.GetString(0);
                        OdczytajOdpowiedzUmowy(id, dod_wzo.IdWzornika, dod_wzo.ListaOdpowiedzi, c, transakcja);
                        rezultat.DodatkoweWzorniki.Add(dod_wzo);
                    }

                    transakcja.Commit();
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                return null;
            }
            return rezultat;
        }
        /// <summary>
        /// Queues contract generation. It inserts a Wyciagi_Zadania row of type 351 that points at
        /// the chosen template and Mnk, then stores the user's answers for the main template and
        /// for every additional one. All the inserts share one transaction, which commits only
        /// after the last answer set is saved, so a failure in any of them leaves nothing
        /// committed. Wynik1 carries the new task id on success and the exception text on failure.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania WygenerujUmowe([FromBody]ParametryGenerowanejUmowy dane)
        {
            WynikZapisania rezultat = new WynikZapisania { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            string id = "";
            try
            {
                using (FbConnection c = new FbConnection(PolaczenieFB))
                {
                    c.Open();
                    FbTransaction transakcja = c.BeginTransaction();
                    FbCommand command = new FbCommand("insert into Wyciagi_Zadania (TypZadania,iTmp1,Opis,OpisZadania,stmp,KtoWpisal,stmp1) values (@TypZadania,@itmp,cast(@Opis as varchar(500) character set UTF8),cast(@OpisZadania as varchar(500) character set utf8), cast(@stmp as varchar(100) character set utf8),cast(@KtoWpisal as varchar(50) character set utf8),@stmp1 ) returning id", c);
                    command.Parameters.Add("@TypZadania", FbDbType.Integer).Value = "351";
                    command.Parameters.Add("@itmp", FbDbType.BigInt).Value = dane.IdWzornika;
                    command.Parameters.Add("@Opis", FbDbType.Text).Value = "Czekam na uruchomienie";
                    command.Parameters.Add("@OpisZadania", FbDbType.Text).Value = "Wygeneruj Umowę: " + dane.Nazwa+" dla MNR: "+dane.Mnk; 
                    command.Parameters.Add("@stmp", FbDbType.Text).Value = dane.Mnk;
                    // KtoWpisal records the Login claim and stmp1 the client's remote address, so
                    // every queued task shows who requested it and from where.
                    command.Parameters.Add("@KtoWpisal", FbDbType.Text).Value = User.FindFirst("Login").Value;
                    command.Parameters.Add("@stmp1", FbDbType.Text).Value = HttpContext.Connection.RemoteIpAddress;
                    // The insert ends with "returning id". The driver puts that value into this
                    // output parameter, which is read back after ExecuteNonQuery.
                    FbParameter parametr_id = new FbParameter("id", FbDbType.BigInt);
                    parametr_id.Direction = System.Data.ParameterDirection.Output;
                    command.Parameters.Add(parametr_id);
                    command.Transaction = transakcja;
                    command.ExecuteNonQuery();
                    id = parametr_id.Value.ToString();
                    rezultat.Wynik1 = id;

                    // Answers can only be written after the insert, because they are keyed by the
                    // new task id.
                    ZapiszOdpowiedzUmowy(id, dane.IdWzornika, dane.ListaOdpowiedzi, c, transakcja);
                    // dodatkowe wzorniki
                    for (int i=0;i< dane.DodatkoweWzorniki.Count();i++)
                    {
                        ZapiszOdpowiedzUmowy(id, dane.DodatkoweWzorniki[i].IdWzornika, dane.DodatkoweWzorniki[i].ListaOdpowiedzi, c, transakcja);
                    }

                    transakcja.Commit();
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                rezultat.Odpowiedz = "!";
                rezultat.Wynik1 = ex.ToString();
            }
            return rezultat;
        }

        /// <summary>
        /// Queues a task of type 3003 that carries the client identifier both in its description
        /// and in stmp. iTmp1 is 0 because no template is involved. The action changes no client
        /// data itself; it only returns the new task id in Wynik1, ready for polling.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania AktualizujKlientaCRM([FromBody]AktualizujKlientaCRMDane dane)
        {
            WynikZapisania rezultat = new WynikZapisania { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            string id = "";

            try
            {
                using (FbConnection c = new FbConnection(PolaczenieFB))
                {
                    c.Open();
                    FbTransaction transakcja = c.BeginTransaction();
                    FbCommand command = new FbCommand("insert into Wyciagi_Zadania (TypZadania,iTmp1,Opis,OpisZadania,stmp,KtoWpisal,stmp1) values (@TypZadania,@itmp,cast(@Opis as varchar(500) character set UTF8),cast(@OpisZadania as varchar(500) character set utf8), cast(@stmp as varchar(100) character set utf8),cast(@KtoWpisal as varchar(50) character set utf8),@stmp1 ) returning id", c);
                    command.Parameters.Add("@TypZadania", FbDbType.Integer).Value = "3003";
                    command.Parameters.Add("@itmp", FbDbType.BigInt).Value = 0;
                    command.Parameters.Add("@Opis", FbDbType.Text).Value = "Czekam na uruchomienie zadania";
                    command.Parameters.Add("@OpisZadania", FbDbType.Text).Value = "Pobierz dane Klienta o IDKlientaWdefBank: "+dane.Identyfikator;
                    command.Parameters.Add("@stmp", FbDbType.Text).Value = dane.Identyfikator;
                    command.Parameters.Add("@KtoWpisal", FbDbType.Text).Value = User.FindFirst("Login").Value;
                    command.Parameters.Add("@stmp1", FbDbType.Text).Value = HttpContext.Connection.RemoteIpAddress;
                    FbParameter parametr_id = new FbParameter("id", FbDbType.BigInt);
                    parametr_id.Direction = System.Data.ParameterDirection.Output;
                    command.Parameters.Add(parametr_id);
                    command.Transaction = transakcja;
                    command.ExecuteNonQuery();
                    id = parametr_id.Value.ToString();
                    rezultat.Wynik1 = id;
                    transakcja.Commit();
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                rezultat.Odpowiedz = "!";
                rezultat.Wynik1 = ex.ToString();
            }
            return rezultat;
        }

        /// <summary>
        /// Deletes a unit together with every user assignment to it, and only registry
        /// administrators may do so. The permission check runs before the transaction starts, so a
        /// refused call touches nothing and returns "!" with a message. The assignments are removed
        /// first and the unit second, inside one transaction. Either both deletions commit, or the
        /// inner catch rolls both back.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public WynikZapisania Rejestry_UsunJednostkeBanku(string id, string data)
        {
            WynikZapisania rezultat = new WynikZapisania { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            string polecenie = "";

            try
            {
                using (FbConnection c = new FbConnection(PolaczenieFB))
                {
                    c.Open();
                    if (!CzyAdministratorRejestrow(c))
                    {
                        rezultat.Odpowiedz = "!";
                        rezultat.Wynik1 = "Brak uprawnień administratora rejestrów";
                        return rezultat;
                    }
                    FbTransaction transakcja = c.BeginTransaction();
                    try
                    {
                        //usuwamy wszystkie uprawnienia pracowników do tej jednostki
                        FbCommand command = new FbCommand(polecenie, c);
                        command.Transaction = transakcja;
                        command.CommandText = "delete from REJESTRY_UZYT_JEDNOSTKI where ID_JEDNOSTKI = @id";
                        command.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();

                        polecenie = "delete from REJESTRY_JEDNOSTKA_ZESPOL where id=@id";
                        command.CommandText = polecenie;
                        command.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                        command.ExecuteNonQuery();

                        transakcja.Commit();


                    }
                    catch (Exception ex)
                    {
                        _log.LogInformation(ex.ToString());
                        rezultat.Odpowiedz = "!";
                        rezultat.Wynik1 = ex.ToString();
                        // The rollback keeps the assignments in place when deleting the unit
                        // itself fails.
                        transakcja.Rollback();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when opening the connection or the permission check throws, which
                // happens before any transaction exists.
                _log.LogInformation(ex.ToString());
                rezultat.Odpowiedz = "!";
                rezultat.Wynik1 = ex.ToString();
            }
            return rezultat;
        }
    }
}
