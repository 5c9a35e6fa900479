/*
 * Serves the register and STIR endpoints of the API controller, all backed by Firebird. The
 * register part has three pieces: it reads the loan-application register with optional date
 * filters and unit-based visibility, it saves a register user together with their unit assignments
 * in one transaction, and it has two helpers that write and read the 40 answer slots of a contract
 * questionnaire. The STIR part has read-only endpoints that return a bank's risk history, client
 * risk ratings and blocking events. Each endpoint opens its own connection and closes it in a
 * finally block. When an endpoint fails, it logs the exception and returns null, or for the save,
 * the "!" response. The two answer helpers instead run on a connection and transaction that the
 * caller opens, commits and closes. They store answers in one row per (IDZadania, IDWzornika), in
 * numbered column pairs ODPOWIEDZ1 to ODPOWIEDZ40.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using DaldeZo.Wspolne;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Http;

using Novell.Directory.Ldap;
using System.Security;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.Controllers;
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using System.Data;

namespace DaldeZo.Controllers
{
    public partial class ApiController : Controller
    {
        /// <summary>
        /// Returns the applications that match the filter, newest first. Users who are not register
        /// administrators see only rows from units assigned to their SID. Any error returns null
        /// rather than a partial list.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public Rejestry_OdczytaneWnioski Rejestry_PobierzWnioski([FromBody]Rejestry_FiltrWnioskow filtr)
        {
            // Filled in as rows are read. It is returned only when the query and all row mapping
            // succeed.
            Rejestry_OdczytaneWnioski wynik = new Rejestry_OdczytaneWnioski();
            try
            {
                //Pobranie wniosków

                string Tekst = "";
                // The connection is closed in the finally block on every path, including the early
                // return null in the inner catch.
                FbConnection c = new FbConnection(PolaczenieFB);
                c.Open();

                FbCommand wiersz = new FbCommand("", c);
                try
                {
                    // Only the administrator flag changes the query, at the visibility clause
                    // below.
                    bool CzyAdministratorRejestrow = this.CzyAdministratorRejestrow(c);
                    bool CzyKierownikRejestrow = this.CzyKierownikRejestrow(c);

                    wiersz.Parameters.Clear();
                    // The column order here fixes the reader indexes used in the loop: 0 id, 1
                    // credit type id, 2 creation date, 3 client, 4 modulo, 5 status id, 6 contract
                    // date, 7 unit id, 8 user SID, 9 remarks, 10 to 12 and 14 the joined names, 13
                    // amount, 15 NADANY_NUMER, 16 ARCHIWIZACJA. The left joins keep applications
                    // whose lookup row is missing.
                    Tekst = "select r.id, r.id_typykredytow, r.datazalozenia, cast(r.klient as varchar(1000) character set utf8)," +
                        "r.modulo, r.czy_zawarta_umowa, r.data_umowy, r.id_jednostka_zespol, r.sid_uzytkownika," +
                        "cast(r.uwagi as blob character set utf8), cast(rk.nazwa as varchar(200) character set utf8)," +
                        "cast(rjz.nazwa as varchar(100) character set utf8), cast(ru.nazwa as varchar(50) character set utf8), r.kwota, cast(s.nazwa as varchar(100) character set utf8)," +
                        " NADANY_NUMER, ARCHIWIZACJA " +
                        "from rejestry_kredyty r left join rejestry_typykredytow rk on rk.id = r.id_typykredytow " +
                        "left join rejestry_jednostka_zespol rjz on rjz.id = r.id_jednostka_zespol " +
                        "left join rejestry_uzytkownicy ru on ru.sid = r.sid_uzytkownika " +
                        "left join REJESTRY_STATUSY_ZAWARCIA s on s.id=r.czy_zawarta_umowa " +
                        "where 1=1 ";

                    //Filtrowanie
                    if (!filtr.DataZalozeniaOdS.Equals(""))
                    {
                        // Each date must be exactly dd.MM.yyyy. Any other text makes ParseExact
                        // throw, and the catch then returns null.
                        Tekst += " and r.datazalozenia >= @DataZalozeniaOd ";
                        wiersz.Parameters.Add("@DataZalozeniaOd", FbDbType.Date).Value = DateTime.ParseExact(filtr.DataZalozeniaOdS, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        // OpisFiltru collects a readable summary of the active filters. Later
                        // clauses are joined with " i ".
                        wynik.OpisFiltru = "Data założenia >= " + filtr.DataZalozeniaOdS;
                    }
                    if (!filtr.DataZalozeniaDoS.Equals(""))
                    {
                        Tekst += " and r.datazalozenia < @DataZalozeniaDo ";
                        // The upper bound is made inclusive by moving it one day on and using a
                        // strict "<". A To date of day D becomes < D+1, so every row dated D still
                        // matches.
                        wiersz.Parameters.Add("@DataZalozeniaDo", FbDbType.Date).Value = DateTime.ParseExact(filtr.DataZalozeniaDoS, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture).AddDays(1);
                        if (!wynik.OpisFiltru.Equals(""))
                        {
                            wynik.OpisFiltru += " i ";
                        }
                         wynik.OpisFiltru += "Data założenia <= " + filtr.DataZalozeniaDoS;
                    }

                    if (!filtr.DataUmowyOdS.Equals(""))
                    {
                        Tekst += " and r.data_Umowy >= @DataUmowyOd ";
                        wiersz.Parameters.Add("@DataUmowyOd", FbDbType.Date).Value = DateTime.ParseExact(filtr.DataUmowyOdS, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        // The same joining rule as above: " i " is added only when an earlier
                        // clause already wrote to the description.
                        if (!string.IsNullOrEmpty(wynik.OpisFiltru))
                        {
                            wynik.OpisFiltru += " i ";
                        }
                        wynik.OpisFiltru += "Data Umowy >= " + filtr.DataUmowyOdS;
                    }
                    if (!filtr.DataUmowyDoS.Equals(""))
                    {
                        Tekst += " and r.data_Umowy < @DataUmowyDo ";
                        // Same inclusive upper bound as the creation date: To day D is sent as D+1
                        // and compared with "<".
                        wiersz.Parameters.Add("@DataUmowyDo", FbDbType.Date).Value = DateTime.ParseExact(filtr.DataUmowyDoS, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture).AddDays(1);
                        if (!wynik.OpisFiltru.Equals(""))
                        {
                            wynik.OpisFiltru += " i ";
                        }
                        wynik.OpisFiltru += "Data Umowy <= " + filtr.DataUmowyDoS;
                    }
                    // The unit restriction uses a subquery on REJESTRY_UZYT_JEDNOSTKI, the same
                    // table that Rejestry_ZapiszPracownika rewrites, so a user's visible units are
                    // the ones last saved there.
                    if (!CzyAdministratorRejestrow)
                    {
                        Tekst += " and (ID_JEDNOSTKA_ZESPOL in (select ID_JEDNOSTKI from REJESTRY_UZYT_JEDNOSTKI where sid=@sid)) ";
                        // The SID comes from the caller's claims. If the claim is absent,
                        // FindFirst returns null, the .Value access throws, and the request
                        // returns null.
                        wiersz.Parameters.Add("@sid", FbDbType.Text).Value = this.User.FindFirst("SID").Value;
                    }

                    // Rows with the same creation date are ordered by id descending, so the order
                    // is stable.
                    Tekst += " order by r.datazalozenia desc, r.id desc";

                    wiersz.CommandText = Tekst;
                    FbDataReader czytelnik = wiersz.ExecuteReader();
                   
                    while (czytelnik.Read())
                    {
                        // Each lookup pairs an id column with its joined name column, for example
                        // column 8 with column 12 for the user.
                        Rejestry_Pracownik Pracownik = new Rejestry_Pracownik() { Id = czytelnik.GetString(8), Text = czytelnik.GetString(12) };
                        Rejestry_JednostkaZespol JednostkaZespol = new Rejestry_JednostkaZespol() { Id = czytelnik.GetString(7), Text = czytelnik.GetString(11) };
                        Rejestry_TypyKredytow TypyKredytow = new Rejestry_TypyKredytow() { Id = czytelnik.GetString(1), Text = czytelnik.GetString(10) };
                        Rejestry_StatusWniosku StatusWniosku = new Rejestry_StatusWniosku() { Id = czytelnik.GetString(5), Text = czytelnik.GetString(14) };
                        // The creation date is sent back as dd.MM.yyyy, the same format the filter
                        // accepts.
                        Rejestry_Wniosek wiersz2 = new Rejestry_Wniosek() { Id = czytelnik.GetInt64(0), Klient = czytelnik.GetString(3), DataZalozeniaS = czytelnik.GetDateTime(2).ToString("dd.MM.yyyy") }; 
                        // When column 6 reads as an empty string, DataUmowyS stays empty.
                        // Otherwise it is formatted dd.MM.yyyy.
                        wiersz2.DataUmowyS = string.IsNullOrEmpty(czytelnik.GetString(6)) ? "" : czytelnik.GetDateTime(6).ToString("dd.MM.yyyy");
                        wiersz2.Uwagi = czytelnik.GetString(9);
                        wiersz2.KwotaKredytu = czytelnik.GetDouble(13);
                        wiersz2.Pracownik = new List<Rejestry_Pracownik>();
                        wiersz2.JednostkaZespol = new List<Rejestry_JednostkaZespol>();
                        wiersz2.TypKredytu = new List<Rejestry_TypyKredytow>();

                        // A stored modulo of -1 is shown as an empty string. Any other value is
                        // sent as its text.
                        wiersz2.Modulo = czytelnik.GetInt64(4).Equals(-1) ? "" : czytelnik.GetString(4);

                        wiersz2.StatusWniosku = new List<Rejestry_StatusWniosku>();
                        wiersz2.NadanyNumer = czytelnik.GetString(15);
                        // Only the value 1 counts as archived. Any other number gives false.
                        wiersz2.Archiwizacja = czytelnik.GetInt64(16).Equals(1);

                        // Each related value is wrapped in a one-element list, which is the shape
                        // the Rejestry_Wniosek properties take.
                        wiersz2.Pracownik.Add(Pracownik);
                        wiersz2.JednostkaZespol.Add(JednostkaZespol);
                        wiersz2.TypKredytu.Add(TypyKredytow);
                        wiersz2.StatusWniosku.Add(StatusWniosku);
                        wynik.Wnioski.Add(wiersz2);
                    }
                }
                catch (Exception Ex)
                {
                    // Errors during the query or row mapping are logged, and the caller gets null
                    // instead of the rows read so far.
                    _log.LogInformation(Ex.ToString());
                    return null;
                }
                finally
                {
                    c.Close();
                }
            }
            catch (Exception Ex)
            {
                // Reached when the connection cannot be created or opened.
                _log.LogInformation(Ex.ToString());
                return null;
            }
            return wynik;
        }

        /// <summary>
        /// Saves a register user by SID and replaces their whole set of unit assignments, in one
        /// transaction. The caller gets "OK" with the user's row id in Wynik1, or "!" with the
        /// exception text.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania Rejestry_ZapiszPracownika([FromBody]Rejestry_Pracownik uzytkownikAD)
        {
            // These defaults describe success. The catch blocks overwrite Odpowiedz and Wynik1 on
            // failure.
            WynikZapisania wynik = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {
                //Zapisanie uzytkownika

                string Tekst = "";
                FbConnection c = new FbConnection(PolaczenieFB);
                c.Open();
                // All three steps share this transaction: the user upsert, the delete and the
                // re-inserts. A failure in any of them rolls back all of them.
                FbTransaction transakcja = c.BeginTransaction();
                try
                {

                    FbCommand wiersz = new FbCommand(Tekst, c);
                    // Matching on sid keeps one user row per SID: an existing row is updated and a
                    // new SID is inserted. In both cases the row id comes back through the output
                    // parameter.
                    Tekst = "update or insert into REJESTRY_UZYTKOWNICY (Nazwa, SID, ID_ROLA) values " +
                        " ( cast(@Nazwa AS varchar(50) character SET UTF8),@sid,@ID_ROLA) " +
                        " matching (sid) returning id";
                   
                    wiersz.CommandText = Tekst;
                    wiersz.Parameters.Add("@Nazwa", FbDbType.Text).Value = uzytkownikAD.Text;
                    wiersz.Parameters.Add("@sid", FbDbType.Text).Value = uzytkownikAD.Id;
                    wiersz.Parameters.Add("@ID_ROLA", FbDbType.SmallInt).Value = uzytkownikAD.Id_Rola;

                    // The output parameter receives the returned id after the first
                    // ExecuteNonQuery.
                    FbParameter Id = new FbParameter("id", FbDbType.BigInt) { Direction = ParameterDirection.Output };
                    wiersz.Parameters.Add(Id);


                    // The same command object runs the delete and the inserts below, so it keeps
                    // this transaction for them.
                    wiersz.Transaction = transakcja;
                    wiersz.ExecuteNonQuery();


                    //usuwanie przypisania do jednostek 
                    Tekst = "delete from REJESTRY_UZYT_JEDNOSTKI where SID=@SID";
                    // Clearing all assignments first makes the incoming list the complete new set.
                    // An empty list leaves the user with no units.
                    wiersz.CommandText = Tekst;
                    wiersz.Parameters.Clear();
                    wiersz.Parameters.Add("@SID", FbDbType.Text).Value = uzytkownikAD.Id;
                    wiersz.ExecuteNonQuery();

                    // The Id parameter object still holds the value returned by the upsert, even
                    // though Parameters.Clear removed it from the command.
                    wynik.Wynik1 = Id.Value.ToString();
                    string id2 = Id.Value.ToString();

                    // A null JednostkiPracownika throws here, which rolls back the upsert and the
                    // delete.
                    for (int i = 0; i < uzytkownikAD.JednostkiPracownika.Count; i++)
                    {
                        wiersz.Parameters.Clear();
                        // Matching on (SID, ID_JEDNOSTKI) means a unit listed twice produces a
                        // single row.
                        Tekst = "update or insert into REJESTRY_UZYT_JEDNOSTKI (SID, ID_JEDNOSTKI) values (@SID, @ID_JEDNOSTKI) matching (SID, ID_JEDNOSTKI)";
                        wiersz.CommandText = Tekst;
                        wiersz.Parameters.Add("@SID", FbDbType.Text).Value = uzytkownikAD.Id;
                        wiersz.Parameters.Add("@ID_JEDNOSTKI", FbDbType.BigInt).Value = uzytkownikAD.JednostkiPracownika[i].Id;

                        wiersz.ExecuteNonQuery();
                    }
                    // The commit is reached only after every insert succeeds.
                    transakcja.Commit();
                }
                catch (Exception Ex)
                {
                    _log.LogInformation(Ex.ToString());
                    // On failure, Wynik1 carries the full exception text to the client instead of
                    // the id.
                    wynik.Odpowiedz = "!";
                    wynik.Wynik1 = Ex.ToString();
                    transakcja.Rollback();
                }
                finally
                {
                    c.Close();
                }


            }
            catch (Exception Ex)
            {
                // Reached when opening the connection or starting the transaction fails. No
                // transaction exists yet, so there is nothing to roll back.
                _log.LogInformation(Ex.ToString());
                wynik.Odpowiedz = "!";
                wynik.Wynik1 = Ex.ToString();
            }
            return wynik;
        }

        //zapis odpowiedzi z umowy
        public bool ZapiszOdpowiedzUmowy(string idZadania, string idWzornika, List<Odpowiedz> ListaOdpowiedzi,FbConnection c, FbTransaction transakcja)
        {

            FbCommand wiersz = new FbCommand("", c);

            // The list must hold at least 40 entries. A shorter list throws
            // ArgumentOutOfRangeException.
            for (int i = 0; i < 40; i++)
            {
                // The id "-1" marks a slot with nothing to store. OdczytajOdpowiedzUmowy gives
                // that id to question types other than 1, 2 and 4.
                if (!ListaOdpowiedzi[i].IdPozycji.Equals("-1"))
                {
                    int numerPozycji;
                    // Only text that parses as an int reaches the column names built below.
                    // Entries that do not parse are skipped.
                    if (!int.TryParse(ListaOdpowiedzi[i].IdPozycji, out numerPozycji))
                    {
                        continue;
                    }

                    wiersz.Parameters.Clear();
                    // The position number picks the columns. For example, IdPozycji "12" writes
                    // ODPOWIEDZ12_TAKNIE and ODPOWIEDZ12_TRESC. UPDATE OR INSERT changes only
                    // these two columns of an existing row.
                    wiersz.CommandText = "update or insert into WYCIAGI_UMOWY_ODPOWIEDZI (IDZadania,IDWzornika,ODPOWIEDZ" + numerPozycji.ToString() + "_TAKNIE, Odpowiedz"
                        + numerPozycji.ToString() + "_TRESC ) values (@idZadania,@IDWzornika,@odpowiedz_TakNie, cast(@odpowiedz_tresc as varchar(1500) character set utf8) ) " +
                        "matching (IDZadania,IDWzornika)";
                    // The ids arrive as strings and are bound as BigInt parameters.
                    wiersz.Parameters.Add("@idZadania", FbDbType.BigInt).Value = idZadania;
                    wiersz.Parameters.Add("@IDWzornika", FbDbType.BigInt).Value = idWzornika;

                    // The yes/no answer is stored as 1 or 0.
                    if (ListaOdpowiedzi[i].WartoscB)
                    {  wiersz.Parameters.Add("@odpowiedz_TakNie", FbDbType.Integer).Value = 1; }
                    else
                    {  wiersz.Parameters.Add("@odpowiedz_TakNie", FbDbType.Integer).Value = 0; }

                    wiersz.Parameters.Add("@odpowiedz_tresc", FbDbType.Text).Value = ListaOdpowiedzi[i].WartoscS;

                    // The transaction must be attached before execution so the write belongs to
                    // the caller's unit of work.
                    wiersz.Transaction = transakcja;
                    wiersz.ExecuteNonQuery();
                }
            }
            // Whenever the method finishes without throwing, it returns true.
            return true;
        }

        //odczyt odpowiedzi z umowy
        public bool OdczytajOdpowiedzUmowy(string idZadania, string idWzornika, List<Odpowiedz> ListaOdpowiedzi, FbConnection c, FbTransaction transakcja)
        {
            // The scratch array is indexed by position minus one. Positions with no stored row
            // keep false and "".
            List<Odpowiedz> wyniki = new List<Odpowiedz>();
            for (int i = 0; i < 40; i++)
            {
                wyniki.Add(new Odpowiedz() { IdPozycji = "-1", WartoscB = false, WartoscS = "" });
            }



            FbCommand wiersz = new FbCommand("", c);


            // Four queries fetch ten column pairs each. Batch i covers positions i*10+1 to
            // i*10+10.
            for (int i = 0; i< 4; i++)
            {
                wiersz.Parameters.Clear();

                wiersz.CommandText = "select ";
                for (int z = 1; z<11; z++)
                {
                    // A comma goes before every pair except the first of each batch.
                    if ((z>1)||(i<0))
                        wiersz.CommandText += ",";
                    // For example, i=2 and z=3 gives position 23: ODPOWIEDZ23_TAKNIE and a cast
                    // alias ODPOWIEDZ23_TRESC.
                    wiersz.CommandText += "ODPOWIEDZ" + (z + i * 10).ToString() + "_TAKNIE, cast(ODPOWIEDZ" + (z + i * 10).ToString() + "_TRESC as varchar(1500) character set utf8 ) as ODPOWIEDZ" + (z + i * 10).ToString() + "_TRESC";
                }
                wiersz.CommandText += " from WYCIAGI_UMOWY_ODPOWIEDZI where IDZadania=@IDZadania and IDWzornika=@IDWzornika";

                wiersz.Parameters.Add("@IDZadania", FbDbType.BigInt).Value = idZadania;
                wiersz.Parameters.Add("@IDWzornika", FbDbType.BigInt).Value = idWzornika;

                wiersz.Transaction = transakcja;
                FbDataReader czytelnik = wiersz.ExecuteReader();
                string Nazwa = "";
                string Nazwa2 = "";

                while (czytelnik.Read())
                {
                
                    for (int z = 0;z< czytelnik.FieldCount; z++)
                    {
                        // The position is recovered from each column's name rather than from its
                        // index.
                        Nazwa = czytelnik.GetName(z);
                        if (Nazwa.IndexOf("TAKNIE")>0)
                        {
                            // The two characters after the nine-letter prefix ODPOWIEDZ hold the
                            // position. ODPOWIEDZ7_TAKNIE gives "7_", which becomes 7 once the
                            // underscore is removed. ODPOWIEDZ23_TRESC gives 23.
                            Nazwa2 = Nazwa.Substring(9, 2);
                            Nazwa2 = Nazwa2.Replace("_", "");
                           

                            // Only a stored 1 counts as yes.
                            wyniki[int.Parse(Nazwa2) - 1].WartoscB =  czytelnik.GetInt16(z).Equals(1);
                        }

                        if (Nazwa.IndexOf("TRESC") > 0)
                        {
                            Nazwa2 = Nazwa.Substring(9, 2);
                            Nazwa2 = Nazwa2.Replace("_", "");



                            wyniki[int.Parse(Nazwa2) - 1].WartoscS = czytelnik.GetString(z);
                        }

                    }
                }
                // The reader is closed before the next batch reuses the same command.
                czytelnik.Close();
            }


            // These slots are appended to the caller's list. The loop below writes from index 0.
            for (int i = 0; i < 40; i++)
            {
                ListaOdpowiedzi.Add(new Odpowiedz() { IdPozycji = "-1", WartoscB = false, WartoscS = "" });
            }

            //z bazy odczytuje listę pytań i ustala odpowiedzi
            FbCommand wierszPytania = new FbCommand("select IDPozycji, PYTANIETAKNIE_TRESC, TypPytania  from wyciagi_umowy_pytania where idWzornika=@idWzornika and pomin=0 order by IDWyswietlania asc, ID asc", c);

            // Only questions not marked pomin=0 are excluded... the query keeps rows with pomin=0,
            // ordered by IDWyswietlania and then ID. That order decides which slot each question
            // gets.
            wierszPytania.Parameters.Add("@idWzornika", FbDbType.BigInt).Value = idWzornika;

            wierszPytania.Transaction = transakcja;
            FbDataReader czytelnikPytania = wierszPytania.ExecuteReader();
            int a = 0;
            while (czytelnikPytania.Read())
            {
                // Only question types 1, 2 and 4 keep their position id. Other types get "-1", so
                // ZapiszOdpowiedzUmowy skips them when saving.
                if (czytelnikPytania.GetInt64(2).Equals(1) || czytelnikPytania.GetInt64(2).Equals(2) || czytelnikPytania.GetInt64(2).Equals(4))
                {
                    ListaOdpowiedzi[a].IdPozycji = czytelnikPytania.GetString(0);
                }
                else
                {
                    ListaOdpowiedzi[a].IdPozycji = "-1";
                }
                // IDPozycji is used as a 1-based index into the 40 read answers, so it must be
                // between 1 and 40. The answer values are copied even for "-1" slots.
                ListaOdpowiedzi[a].WartoscB = wyniki[czytelnikPytania.GetInt32(0) - 1].WartoscB;
                ListaOdpowiedzi[a].WartoscS = wyniki[czytelnikPytania.GetInt32(0) - 1].WartoscS;

                // a counts the questions read, so more than 40 questions would run past the
                // appended slots.
                a++;
            }
            czytelnikPytania.Close();
            return true;
        }

        //pobiera historię STIR konkretnego banku po identyfikatorze
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public IEnumerable<STIRHistoria> PobierzHistorieSTIR(String id, String data)
        {
            List<STIRHistoria> historiaB = new List<STIRHistoria>();
            try 
            {
                // This uses the STIR connection string, not the register one.
                FbConnection cSTIR = new FbConnection(PolaczenieFB_STIR);
                cSTIR.Open();
                try
                {
                    FbCommand wierszSTIR = new FbCommand("select idBanku, pkt_ryzyka, cast(czyn_ryzyka as varchar(1000) character set utf8) as cr, data from stir_oceny_wyniki where idBanku=@idBanku order by data desc", cSTIR);
                    wierszSTIR.Parameters.Add("@idBanku", FbDbType.VarChar).Value = id;
                   
                    FbDataReader czytelnikSTIR = wierszSTIR.ExecuteReader();
                    while (czytelnikSTIR.Read())
                    {
                        // Column 3 is the date, column 1 the risk points and column 2 the risk
                        // factors. Each value is read with GetValue().ToString(), so a NULL
                        // becomes an empty string before SamaData or PodzielZPipe receive it.
                        historiaB.Add(new STIRHistoria() {Data = SamaData(czytelnikSTIR.GetValue(3).ToString()), Pkt_ryzyka = czytelnikSTIR.GetValue(1).ToString(), Czyn_ryzyka = PodzielZPipe( czytelnikSTIR.GetValue(2).ToString()) });
                    }

                }
                finally
                {
                    cSTIR.Close();
                }    
            }
            catch (Exception Ex)
            {
                // On error the caller gets null. A bank with no rows gets an empty list.
                _log.LogInformation(Ex.ToString());
                return null;
            }

            return historiaB.AsEnumerable();
        }

        // pobiera klientów STIR
        [Authorize]
        [HttpGet("[action]/{data}")]
        public IEnumerable<STIRKlienci> PobierzKlientowSTIR( String data)
        {
            List<STIRKlienci> klienciLista = new List<STIRKlienci>();
            try
            {
                FbConnection cSTIR = new FbConnection(PolaczenieFB_STIR);
                cSTIR.Open();
                try
                {

                    // The cast aliases and column order give the indexes used below: 0 bank id
                    // through 10 date.
                    FbCommand wierszSTIR = new FbCommand("select idBanku, regon, nip, pesel, cast(nazwa AS varchar(300) character SET UTF8) as n, pkt_ryzyka, kat_ryzyka, cast(czyn_ryzyka as varchar(1000) character set utf8) as cr, cast(waga_czyn as varchar(1000) character set utf8) as wc,rachunki, data from stir_oceny_klienci order by id asc", cSTIR);
                    
                    FbDataReader czytelnikSTIR = wierszSTIR.ExecuteReader();
                    while (czytelnikSTIR.Read())
                    {
                        // A NULL column becomes an empty string through DBNull.ToString(). Risk
                        // factors and weights go through PodzielZPipe, accounts through
                        // PodzielZPipeNRB, and the date through SamaData.
                        klienciLista.Add(new STIRKlienci() { Idbanku = czytelnikSTIR.GetValue(0).ToString(), Regon = czytelnikSTIR.GetValue(1).ToString(), Nip = czytelnikSTIR.GetValue(2).ToString(), Pesel = czytelnikSTIR.GetValue(3).ToString(),
                                                             Nazwa = czytelnikSTIR.GetValue(4).ToString(), Pkt_ryzyka = czytelnikSTIR.GetValue(5).ToString(), Kat_ryzyka = czytelnikSTIR.GetValue(6).ToString(), Czyn_ryzyka = PodzielZPipe( czytelnikSTIR.GetValue(7).ToString()),
                                                             Waga_czyn = PodzielZPipe(czytelnikSTIR.GetValue(8).ToString()), Rachunki = PodzielZPipeNRB(czytelnikSTIR.GetValue(9).ToString()), Data = SamaData(czytelnikSTIR.GetValue(10).ToString()) 
                        });
                    }
                }
                finally
                {
                    cSTIR.Close();
                }

            }
            catch (Exception Ex)
            {
                // On error the caller gets null. An empty table gets an empty list.
                _log.LogInformation(Ex.ToString());
                return null;
            }

            return klienciLista.AsEnumerable();
        }


            // pobiera zdarzenia blokady STIR
            [Authorize]
            [HttpGet("[action]/{id}/{data}")]
            public IEnumerable<ZdarzenieBlokady> PobierzZdarzeniaBlokady(String id, String data)
        {
            List<ZdarzenieBlokady> historiaB = new List<ZdarzenieBlokady>();
            try
            {
                // These events are read through the register connection string.
                FbConnection cSTIR = new FbConnection(PolaczenieFB);

                cSTIR.Open();
                try
                {
                    FbCommand wierszSTIR = new FbCommand("select id, TypOperacji, IDBlokady, NumerPisma, DataStartuBlokady, DataWplyniecia, DataZalozeniaBlokady, " +
                                                          " RodzajBlokady, KwotaBlokady, CzasObowiazywaniaBlokady, DataStopBlokady, cast(Opis AS varchar(1000) character SET UTF8) as o, KtoWprowadzil, DataZalozenia, StatusValriNix from stir_blokady_dane where idBlokady=@id", cSTIR);
                    // The id string is bound as a BigInt, matching IDBlokady.
                    wierszSTIR.Parameters.Add("@id", FbDbType.BigInt).Value = id;

                    FbDataReader czytelnikSTIR = wierszSTIR.ExecuteReader();
                    while (czytelnikSTIR.Read())
                    {
                        List<KontoBlokady> kontaL = new List<KontoBlokady>();

                        // A second command and reader run for each event row while the outer
                        // reader is still open on the same connection.
                        FbCommand wierszSTIR2 = new FbCommand("select id, NumerRachunku from stir_blokady_konta where IDBlokady=@id", cSTIR);
                        // The account query is also filtered by the requested id, so every event
                        // row gets accounts read for that same IDBlokady.
                        wierszSTIR2.Parameters.Add("@id", FbDbType.BigInt).Value = id;

                        FbDataReader czytelnikSTIR2 = wierszSTIR2.ExecuteReader();
                        while (czytelnikSTIR2.Read())
                        {
                            kontaL.Add(new KontoBlokady() { Id = czytelnikSTIR2.GetValue(0).ToString(), Konto = czytelnikSTIR2.GetValue(1).ToString() });
                        }

                        // Every field is turned into text with GetValue().ToString(), so NULL
                        // dates and amounts arrive as empty strings.
                        historiaB.Add(new ZdarzenieBlokady()
                        {
                            Id = czytelnikSTIR.GetValue(0).ToString(),
                            TypOperacji = czytelnikSTIR.GetValue(1).ToString(),
                            IDBlokady = czytelnikSTIR.GetValue(2).ToString(),
                            NumerPisma = czytelnikSTIR.GetValue(3).ToString(),
                            DataStartuBlokady = czytelnikSTIR.GetValue(4).ToString(),
                            DataWplyniecia = czytelnikSTIR.GetValue(5).ToString(),
                            DataZalozeniaBlokady = czytelnikSTIR.GetValue(6).ToString(),
                            RodzajBlokady = czytelnikSTIR.GetValue(7).ToString(),
                            KwotaBlokady = czytelnikSTIR.GetValue(8).ToString(),
                            CzasObowiazywaniaBlokady = czytelnikSTIR.GetValue(9).ToString(),
                            DataStopBlokady = czytelnikSTIR.GetValue(10).ToString(),
                            Opis = czytelnikSTIR.GetValue(11).ToString(),
                            KtoWpisal = czytelnikSTIR.GetValue(12).ToString(),
                            DataZalozenia = czytelnikSTIR.GetValue(13).ToString(),
                            ListaKont = kontaL
                        });
                    }

                }
                finally
                {
                    cSTIR.Close();
                }

            }
            catch (Exception Ex)
            {
                // On error the caller gets null. An id with no events gets an empty list.
                _log.LogInformation(Ex.ToString());
                return null;
            }

            return historiaB.AsEnumerable();
        }
    }
}
