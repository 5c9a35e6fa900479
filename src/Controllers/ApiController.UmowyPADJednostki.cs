/*
 * Serves a partial API controller. It reads contract templates with their questions from a
 * Firebird database, queues background tasks by inserting rows into Wyciagi_Zadania, saves email
 * parameters, and inserts or updates bank unit records. Each database endpoint opens its own
 * connection from PolaczenieFB and closes it in a finally block before any catch runs. Failures
 * are logged. The template read then returns null, while the other endpoints return a
 * WynikZapisania with Odpowiedz "!" and the exception text in Wynik1. Task-queuing endpoints
 * record the caller's Login claim and return the new row id, read from the "returning id" output
 * parameter, in Wynik1.
 */
using System;
using System.Collections.Generic;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using DaldeZo.Wspolne;
using System.Linq;

using FirebirdSql.Data.FirebirdClient;

using System.Text;
using System.Data;
using System.Runtime;


using Novell.Directory.Ldap;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace DaldeZo.Controllers
{
    public partial class ApiController : Controller
    {
        /// <summary>
        /// Builds one DefinicjaUmowy per accepted template with Typ=2. Each holds the template's
        /// questions where pomin=0, ordered by IDWyswietlania and then by ID. Each question's
        /// default answer text is expanded into a list of selectable choices.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{grupa}/{data}")]
        public IEnumerable<DefinicjaUmowy> PobierzUmowy(string grupa, string data)
        {
            // Running counter shared by every question of every template, so choice Ids are unique
            // across the whole response rather than per question. For example, a first question
            // with three choice lines gets Ids 1 to 3, and a second with two lines gets 4 and 5.
            int pomocnicza = 0;

            List<DefinicjaUmowy> wynik = new List<DefinicjaUmowy>();
            try
            {
                FbConnection c = new FbConnection(PolaczenieFB);
                c.Open();
                try
                {
                    // POBIERANIE WZORNIKÓW
                    FbCommand w1 = new FbCommand("select id, cast(NazwaWzornika AS varchar(100) character SET UTF8) as NW, GrupaDokumentu from wyciagi_wzornikiN where Typ=2 and zaakceptowany=1", c);
                    // The template reader stays open while each template's question query runs on
                    // the same connection. As a result, questions are fetched row by row inside
                    // this loop rather than in one joined query.
                    FbDataReader r1 = w1.ExecuteReader();
                    while (r1.Read())
                    {
                        //POBIERANIE PYTAŃ
                        FbCommand w2 = new FbCommand("select IDPozycji, TypPytania, cast(PytanieTakNie_Tresc as varchar(1500) character set utf8) as p1, PytanieTakNie_tak_Idpisma,pytanieTakNie_nie_idPisma,domyslna_odpowiedz_takNie,cast(domyslna_odpowiedz_tresc as varchar(1500) character set utf8) as p2, IleLiniTresci, cast(PytanieTakNie_tak_Tresc as varchar(1500) character set utf8) ,cast(pytanieTakNie_nie_Tresc as varchar(1500) character set utf8) from wyciagi_umowy_pytania where idWzornika=@idWzornika and pomin=0 order by IDWyswietlania asc, ID asc", c);
                        // The template id from column 0 is bound as its string form to a BigInt
                        // parameter.
                        w2.Parameters.Add("@idWzornika", FbDbType.BigInt).Value = r1.GetValue(0).ToString();
                        FbDataReader r2 = w2.ExecuteReader();
                        List<PytanieUmowy> zbiorPytan = new List<PytanieUmowy>();
                        while (r2.Read())
                        {
                            // Column 6 is the default answer text. Each of its lines becomes one
                            // choice below.
                            string tekst = r2.GetValue(6).ToString();

                            // Stripping carriage returns before splitting on newline makes CRLF
                            // and LF text yield the same lines, with no trailing carriage return
                            // left on a choice.
                            tekst = tekst.Replace("\r", "");

                            // An empty text, including a NULL column read as an empty string,
                            // still splits into one empty element. Every question therefore gets
                            // at least one choice, with empty Text and TrescDoUmowy.
                            string[] tabWyboryOdpowiedzi = tekst.Split('\n');

                            List<PytanieUmowyWybor> zbiorWyborow = new List<PytanieUmowyWybor>();
                            for (int i1=0; i1<tabWyboryOdpowiedzi.Count(); i1++)
                            {
                                pomocnicza++;
                                // A line in the form "answer|contract text" yields both parts, and
                                // any further '|' segments are ignored. Parts are not trimmed, so
                                // "Tak | zgoda" gives Text "Tak " and TrescDoUmowy " zgoda". A
                                // line without '|', such as "Nie", uses "Nie" for both.
                                string[] czesci = tabWyboryOdpowiedzi[i1].Split('|');

                                // prawidłowy format to wartość odpowiedzi | Treść do umowy

                                string tekstNaZewnatrz = "";
                                string TrescDoUmowy = "";

                                if (czesci.Length > 1)
                                {
                                    tekstNaZewnatrz = czesci[0];
                                    TrescDoUmowy = czesci[1];
                                }
                                else
                                {
                                    tekstNaZewnatrz = czesci[0];
                                    TrescDoUmowy = czesci[0];
                                }

                                zbiorWyborow.Add(new PytanieUmowyWybor
                                {
                                    Id = pomocnicza.ToString(),
                                    Text = tekstNaZewnatrz,
                                    TrescDoUmowy = TrescDoUmowy
                                    
                                });
                                

                            }

                            // DomyslnaOdpowiedz_Tresc keeps the raw column text, carriage returns
                            // included, while WyboryOdpowiedzi holds the parsed lines. The two
                            // fields can therefore differ in line endings.
                            zbiorPytan.Add(new PytanieUmowy
                            {
                                IdWzornika = r1.GetValue(0).ToString(),
                                IdPozycji = r2.GetValue(0).ToString(),
                                TypPytania = r2.GetValue(1).ToString(),
                                PytanieTakNie_Tresc = r2.GetValue(2).ToString(),
                                PytanieTakNie_Tak_IDPisma = r2.GetValue(3).ToString(),
                                PytanieTakNie_Nie_IDPisma = r2.GetValue(4).ToString(),
                                DomyslnaOdpowiedz_TakNie = r2.GetValue(5).ToString(),
                                DomyslnaOdpowiedz_Tresc = r2.GetValue(6).ToString(),

                                WyboryOdpowiedzi = zbiorWyborow,

                                IleLiniiOdpowiedzi = r2.GetValue(7).ToString(),

                                PytanieTakNie_Tak_TrescS = r2.GetString(8),
                                PytanieTakNie_Nie_TrescS = r2.GetString(9)


                            });
                        }

                        // TypUmowy comes from the GrupaDokumentu column, read as a 64-bit integer.
                        // The question list is attached only after every question row of this
                        // template has been read.
                        wynik.Add(new DefinicjaUmowy
                        {
                            Id = r1.GetValue(0).ToString(),
                            Nazwa = r1.GetValue(1).ToString(),
                            TypUmowy = r1.GetInt64(2),
                            ListaPytan = zbiorPytan
                        });
                    }
                }
                finally
                {
                    // Runs on success and failure alike, so the connection is closed before the
                    // outer catch logs the exception.
                    c.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one inside the nested question reads, discards what was
                // already built. The caller gets null rather than a partial list.
                _log.LogInformation(ex.ToString());
                return null;
            }

            return wynik.AsEnumerable();
        }

        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ListaPADKonta([FromBody] PobierzPAD dane)
        {
            // Starts as a success reply. Only the catch block below changes Odpowiedz, and Wynik1
            // is filled with the new task id on success.
            WynikZapisania wynik = new WynikZapisania
            {
                Odpowiedz = "OK",
                Wynik1 = "",
                Wynik2 = ""
            };
            try
            {
                FbConnection c = new FbConnection(PolaczenieFB);
                c.Open();
                try
                {
                    // Queues a task by inserting one row. The database assigns the id, and the
                    // "returning id" clause feeds it into the output parameter p added below.
                    FbCommand w = new FbCommand("insert into Wyciagi_Zadania (TypZadania,Opis,OpisZadania,stmp,KtoWpisal,stmp1) values (@TypZadania,cast(@Opis as varchar(500) character set UTF8),cast(@OpisZadania as varchar(500) character set utf8), cast(@stmp as varchar(100) character set utf8),cast(@KtoWpisal as varchar(50) character set utf8),@stmp1 ) returning id", c);
                    // The task type is a fixed value passed as a string to an Integer parameter.
                    w.Parameters.Add("@TypZadania", FbDbType.Integer).Value = "352";
                    w.Parameters.Add("@Opis", FbDbType.Text).Value = "Czekam na uruchomienie";
                    // Human-readable description listing the account and both dates in
                    // day.month.year order. For example, DzienOd 1, MiesiacOd 2 and RokOd R appear
                    // as "1.2.R".
                    w.Parameters.Add("@OpisZadania", FbDbType.Text).Value = "Pobierz listę PAD dla konta: " + dane.Konto + " od " + dane.DzienOd + "." + dane.MiesiacOd + "." + dane.RokOd + " do " + dane.DzienDo + "." + dane.MiesiacDo + "." + dane.RokDo;

                    // The same seven values are pipe-joined in the fixed order
                    // Konto|DzienOd|MiesiacOd|RokOd|DzienDo|MiesiacDo|RokDo, giving a form that
                    // splits back by position. The SQL casts it to varchar(100).
                    w.Parameters.Add("@stmp", FbDbType.Text).Value = dane.Konto + "|" + dane.DzienOd + "|" + dane.MiesiacOd + "|" + dane.RokOd + "|" + dane.DzienDo + "|" + dane.MiesiacDo + "|" + dane.RokDo;
                    // FindFirst returns null when the Login claim is absent. Reading .Value then
                    // throws, and the catch below reports "!".
                    w.Parameters.Add("@KtoWpisal", FbDbType.Text).Value = User.FindFirst("Login").Value;
                    // The client address object is bound to a Text parameter and stored in stmp1.
                    w.Parameters.Add("@stmp1", FbDbType.Text).Value = HttpContext.Connection.RemoteIpAddress;

                    FbParameter p = new FbParameter("id", FbDbType.BigInt) { Direction = ParameterDirection.Output };
                    w.Parameters.Add(p);
                    w.ExecuteNonQuery();

                    // The output parameter holds the id returned by the insert only after
                    // ExecuteNonQuery has run.
                    wynik.Wynik1 = p.Value.ToString();

                    _log.LogInformation("Nadany ID: " + p.Value.ToString());
                }
                finally
                {
                    c.Close();
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                wynik.Odpowiedz = "!";
                // The full exception text, including the stack trace, is sent back to the caller
                // in Wynik1.
                wynik.Wynik1 = ex.ToString();
            }
            return wynik;
        }

        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public WynikZapisania WyslijAssecoNT(string id)
        {
            WynikZapisania wynik = new WynikZapisania
            {
                Odpowiedz = "OK",
                Wynik1 = "",
                Wynik2 = ""
            };
            try
            {
                FbConnection c = new FbConnection(PolaczenieFB);
                c.Open();
                try
                {
                    FbCommand w = new FbCommand("insert into Wyciagi_Zadania (TypZadania,Opis,OpisZadania,stmp,KtoWpisal,stmp1,IDZADANIANADRZEDNEGO) values (@TypZadania,cast(@Opis as varchar(500) character set UTF8),cast(@OpisZadania as varchar(500) character set utf8), cast(@stmp as varchar(100) character set utf8),cast(@KtoWpisal as varchar(50) character set utf8),@stmp1, @IDZADANIANADRZEDNEGO ) returning id", c);
                    w.Parameters.Add("@TypZadania", FbDbType.Integer).Value = "1012";
                    w.Parameters.Add("@Opis", FbDbType.Text).Value = "Czekam na uruchomienie";
                    w.Parameters.Add("@OpisZadania", FbDbType.Text).Value = "Wyślij plik na SFTP Asseco ";

                    w.Parameters.Add("@stmp", FbDbType.Text).Value = "";

                    w.Parameters.Add("@KtoWpisal", FbDbType.Text).Value = User.FindFirst("Login").Value;
                    w.Parameters.Add("@stmp1", FbDbType.Text).Value = HttpContext.Connection.RemoteIpAddress;
                    // The id route value is bound as a BigInt and becomes the link to the parent
                    // task row.
                    w.Parameters.Add("@IDZADANIANADRZEDNEGO", FbDbType.BigInt).Value = id;

                    FbParameter p = new FbParameter("id", FbDbType.BigInt) { Direction = ParameterDirection.Output };
                    w.Parameters.Add(p);
                    w.ExecuteNonQuery();

                    wynik.Wynik1 = p.Value.ToString();

                    _log.LogInformation("Nadany ID: " + p.Value.ToString());
                }
                finally
                {
                    c.Close();
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                wynik.Odpowiedz = "!";
                wynik.Wynik1 = ex.ToString();
            }
            return wynik;
        }

        /// <summary>
        /// Stores the email title, body and signing flag as three named database parameters.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZapiszParametryEmailKS([FromBody] ParametryEmailKS dane)
        {
            WynikZapisania wynik = new WynikZapisania();
            wynik.Odpowiedz = "OK";
            wynik.Wynik1 = "";
            wynik.Wynik2 = "";
            try
            {
                
                // Each value is written by its own ZapiszParametrBazy call. If a later call
                // throws, this method does nothing to undo the earlier writes, yet it still
                // reports "!".
                ZapiszParametrBazy("EmailKSTytul", dane.Tytul);
                ZapiszParametrBazy("EmailKSTresc", dane.Tresc);
                // The boolean is stored as the text "1" or "0", so readers of EmailKSPodpisujCert
                // must compare strings.
                if (dane.PodpisujCertyfikatem)
                {
                    ZapiszParametrBazy("EmailKSPodpisujCert", "1");
                }
                else
                {
                    ZapiszParametrBazy("EmailKSPodpisujCert", "0");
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
        /// Joins the units' Nr_jednostki values with commas and no trailing separator. Units 5, 12
        /// and 7 give "5,12,7", a single unit gives "5", and an empty list gives "". Values are not
        /// escaped, so a comma inside one would be indistinguishable from a separator.
        /// </summary>
        public string DajListeJednostekZPrzecinkami(List<JednostkaBanku> lancuch)
        {
            string wynik = "";
            for (int i = 0; i < lancuch.Count(); i++)
            {
                if (i != 0)
                {
                    wynik += ",";
                }
                wynik += lancuch[i].Nr_jednostki;
            }
            return wynik;
        }

        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ImportujJednostkiBanku()
        {
            WynikZapisania wynik = new WynikZapisania();
            wynik.Odpowiedz = "OK";
            wynik.Wynik1 = "";
            wynik.Wynik2 = "";
            try
            {
                FbConnection c = new FbConnection(PolaczenieFB);
                c.Open();
                try
                {
                    // Minimal task row with only the type, status text, description and author.
                    // The stmp and stmp1 columns are not set here, and the endpoint takes no
                    // request body.
                    FbCommand w = new FbCommand("insert into Wyciagi_Zadania (TypZadania,Opis,OpisZadania,KtoWpisal) values (@TypZadania,cast(@Opis as varchar(500) character set UTF8),cast(@OpisZadania as varchar(500) character set utf8), cast(@KtoWpisal as varchar(50) character set utf8) ) returning id", c);
                    w.Parameters.Add("@TypZadania", FbDbType.Integer).Value = "99";
                    w.Parameters.Add("@Opis", FbDbType.Text).Value = "Czekam na uruchomienie";
                    w.Parameters.Add("@OpisZadania", FbDbType.Text).Value = "Pobierz Jednostki Banku";
                    w.Parameters.Add("@KtoWpisal", FbDbType.Text).Value = User.FindFirst("Login").Value;

                    // Same output-parameter pattern as the other inserts: after execution, p
                    // carries the id produced by "returning id".
                    FbParameter p = new FbParameter("id", FbDbType.BigInt);
                    p.Direction = ParameterDirection.Output;
                    w.Parameters.Add(p);
                    w.ExecuteNonQuery();


                    wynik.Wynik1 = p.Value.ToString();
                }
                finally
                {
                    c.Close();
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

        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZapiszPelnaJednostkeBanku([FromBody] PelnaJednostkaBanku dane)
        {
            WynikZapisania wynik = new WynikZapisania();
            wynik.Odpowiedz = "OK";
            wynik.Wynik1 = "";
            wynik.Wynik2 = "";
            try
            {
                FbConnection c = new FbConnection(PolaczenieFB);
                c.Open();
                try
                {
                    // An Id of "0" means a new unit, so it is inserted and its new id is returned
                    // in Wynik1. Any other Id updates that row and leaves Wynik1 empty. A null Id
                    // throws here and is reported as "!".
                    if (dane.Id.Equals("0"))
                    {
                        FbCommand w = new FbCommand("insert into JednostkiBanku (nazwa, numerJednostki, email, siec, adres,  miejscowosc, w_miejscowosc) values ( cast(@nazwa as varchar(100) character set utf8), @numerJednostki, @email, @siec,  cast(@adres as varchar(200) character set utf8),  cast(@miejsc as varchar(50) character set utf8), cast(@w_miejsc as varchar(50) character set utf8)) returning id", c);

                        w.Parameters.Add("@nazwa", FbDbType.Text).Value = dane.Nazwa;
                        // The unit number is bound as a SmallInt, so it must fit the 16-bit range
                        // for the database to accept it.
                        w.Parameters.Add("@numerJednostki", FbDbType.SmallInt).Value = dane.NumerJednostki;
                        w.Parameters.Add("@email", FbDbType.Text).Value = dane.Email;
                        w.Parameters.Add("@siec", FbDbType.Text).Value = dane.Siec;
                        w.Parameters.Add("@adres", FbDbType.Text).Value = dane.Adres;
                        w.Parameters.Add("@miejsc", FbDbType.Text).Value = dane.Miejscowosc;
                        w.Parameters.Add("@w_miejsc", FbDbType.Text).Value = dane.W_miejscowosci;

                        FbParameter p = new FbParameter("id", FbDbType.BigInt);
                        p.Direction = ParameterDirection.Output;
                        w.Parameters.Add(p);
                        w.ExecuteNonQuery();

                        wynik.Wynik1 = p.Value.ToString();
                    }
                    // This check is the exact negation of the one above, so exactly one of the two
                    // branches runs for any non-null Id.
                    if (!dane.Id.Equals("0"))
                    {
                        // Updates all seven fields of the row matching Id. The affected-row count
                        // is ignored, so an Id with no matching row changes nothing and still
                        // returns "OK".
                        FbCommand w = new FbCommand("update JednostkiBanku set nazwa=cast(@nazwa as varchar(100) character set utf8), numerJednostki=@numerJednostki, email=@email, siec=@siec, adres=cast(@adres as varchar(200) character set utf8), miejscowosc=cast(@miejsc as varchar(50) character set utf8),  w_miejscowosc=cast(@w_miejsc as varchar(50) character set utf8) where id=@id", c);

                        w.Parameters.Add("@nazwa", FbDbType.Text).Value = dane.Nazwa;
                        w.Parameters.Add("@numerJednostki", FbDbType.SmallInt).Value = dane.NumerJednostki;
                        w.Parameters.Add("@email", FbDbType.Text).Value = dane.Email;
                        w.Parameters.Add("@siec", FbDbType.Text).Value = dane.Siec;
                        w.Parameters.Add("@adres", FbDbType.Text).Value = dane.Adres;
                        w.Parameters.Add("@miejsc", FbDbType.Text).Value = dane.Miejscowosc;
                        w.Parameters.Add("@w_miejsc", FbDbType.Text).Value = dane.W_miejscowosci;
                        // The string Id is bound to a BigInt parameter to match the row by its
                        // numeric key.
                        w.Parameters.Add("@id", FbDbType.BigInt).Value = dane.Id;

                        w.ExecuteNonQuery();
                    }
                }
                finally
                {
                    c.Close();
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
    }
}
