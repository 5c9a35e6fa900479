/*
 * Creates, updates and deletes the register's records in a Firebird database: types
 * (REJESTRY_TYPYKREDYTOW), units (REJESTRY_JEDNOSTKA_ZESPOL) and applications (REJESTRY_KREDYTY),
 * each with its own per-type number generator. Every endpoint opens its own connection and one
 * transaction, runs all its statements through a single reused FbCommand, and commits only at the
 * end. Any failure is caught, rolled back and reported in a WynikZapisania with Odpowiedz "!" and
 * the exception text in Wynik1. Otherwise Odpowiedz stays "OK" and Wynik1 carries a record id.
 * Generator names are built from a type's product code and pass through
 * SprawdzNazweGeneratoraRejestru before being spliced into SQL.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authentication.Cookies;
using System.Globalization;
using FirebirdSql.Data;
using System.Data;
using FirebirdSql.Data.FirebirdClient;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Options;
using DaldeZo.Wspolne;

namespace DaldeZo.Controllers
{
    public partial class ApiController : Controller
    {
        /// <summary>
        /// SQL parameters cannot stand for identifiers, so generator names are concatenated into
        /// DDL and GEN_ID calls; this check lets through only letters, digits, underscore and
        /// dollar, and throws ArgumentException otherwise, which every caller's catch turns into a
        /// rollback.
        /// </summary>
        private static void SprawdzNazweGeneratoraRejestru(string nazwa)
        {
            // The + requires at least one character, so an empty name fails too; a null name makes
            // Regex.IsMatch throw ArgumentNullException.
            if (!Regex.IsMatch(nazwa, "^[A-Za-z0-9_$]+$"))
            {
                throw new ArgumentException("Niepoprawna nazwa generatora: " + nazwa);
            }
        }

        /// <summary>
        /// Deletes a type together with all applications of that type and the type's number
        /// generator, all inside one transaction.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public WynikZapisania Rejestry_UsunTypWniosku(string id, string data)
        {
            // Starts as success; the catch blocks overwrite Odpowiedz and Wynik1 on failure.
            WynikZapisania Wynik = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            // The outer try catches failures of Open or BeginTransaction, where there is no
            // transaction to roll back yet; the inner try handles everything after it.
            try
            {
                String Zapytanie = "";

                FbConnection BazaFirebird = new FbConnection(PolaczenieFB);
                BazaFirebird.Open();

                var transaction = BazaFirebird.BeginTransaction();

                try
                {
                    FbCommand Polecenie = new FbCommand(Zapytanie, BazaFirebird);
                    Polecenie.Transaction = transaction;

                    // Applications referencing the type are deleted before the type row, so none
                    // is left pointing at a removed type id.
                    Zapytanie = "delete from REJESTRY_KREDYTY where ID_TYPYKREDYTOW=@id";
                    Polecenie.CommandText = Zapytanie;
                    Polecenie.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    Polecenie.ExecuteNonQuery();

                    string kod = "";
                    Polecenie.Parameters.Clear();
                    // The product code must be read before the type row is deleted, since it is
                    // the only source of the generator's name.
                    Polecenie.CommandText = "select kod_produktu from REJESTRY_TYPYKREDYTOW where id=@id";
                    Polecenie.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    FbDataReader dr = Polecenie.ExecuteReader();
                    while (dr.Read())
                    {
                        // Example: product code HIP gives gen_rej_HIP; the name is not upper-cased
                        // here, which matches unquoted identifiers since Firebird folds them to
                        // upper case.
                        kod = "gen_rej_" + dr.GetString(0);
                    }
                    dr.Close();
                    // When the type id has no row, kod stays empty and no generator is dropped;
                    // the deletes then simply affect no rows.
                    if (!kod.Equals(""))
                    {
                        SprawdzNazweGeneratoraRejestru(kod);
                        Polecenie.Parameters.Clear();
                        // DROP GENERATOR takes the name as an identifier, hence the concatenation
                        // guarded by the check above.
                        Polecenie.CommandText = "drop generator "+kod;
                        Polecenie.ExecuteNonQuery();
                    }

                    Polecenie.Parameters.Clear();
                    Zapytanie = "delete from REJESTRY_TYPYKREDYTOW where id=@id";
                    Polecenie.CommandText = Zapytanie;
                    Polecenie.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    Polecenie.Transaction = transaction;
                    Polecenie.ExecuteNonQuery();

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // Logs the exception, returns its full text to the caller, and rolls back so
                    // no delete or drop from this request persists.
                    _log.LogInformation(e.ToString());
                    Wynik.Odpowiedz = "!";
                    Wynik.Wynik1 = e.ToString();

                    transaction.Rollback();
                }
                finally { BazaFirebird.Close(); }
            }
            catch (Exception e) {
                // Reached only when the connection or transaction could not be started.
                _log.LogInformation(e.ToString());
                Wynik.Odpowiedz = "!";
                Wynik.Wynik1 = e.ToString();
            }

            return Wynik;
        }

        /// <summary>
        /// Saves a unit: Id "-1" means insert unless a unit with the same name exists, any other Id
        /// updates that row; Wynik1 returns the unit's id.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania Rejestry_DodajJednostkeBanku([FromBody]Rejestry_JednostkaZespol jednostka)
        {
            WynikZapisania Wynik = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {
                String Zapytanie = "";

                FbConnection BazaFirebird = new FbConnection(PolaczenieFB);
                BazaFirebird.Open();

                var transaction = BazaFirebird.BeginTransaction();

                try
                {
                    FbCommand Polecenie = new FbCommand(Zapytanie, BazaFirebird);
                    Polecenie.Transaction = transaction;

                    // Duplicate check for new units compares names case-insensitively by
                    // upper-casing both the column and the parameter, e.g. "Oddział" and "ODDZIAŁ"
                    // match.
                    if (jednostka.Id.Equals("-1"))
                    {
                        Zapytanie = "select id from REJESTRY_JEDNOSTKA_ZESPOL where UPPER(nazwa) = @nazwa ";
                        Polecenie.CommandText = Zapytanie;
                        Polecenie.Parameters.Add("@Nazwa", FbDbType.Text).Value = jednostka.Text.ToUpper();
                        FbDataReader dr = Polecenie.ExecuteReader();
                        while (dr.Read())
                        {
                            // On a match the existing id is returned as a success and nothing is
                            // inserted; the finally block still closes the connection.
                            Wynik.Wynik1 = dr.GetString(0);
                            return Wynik;
                        }
                        dr.Close();

                    }
                    // Clears the lookup parameter so the insert or update gets only its own
                    // parameters.
                    Polecenie.Parameters.Clear();
                    // Output parameter filled by the driver from the insert's RETURNING id clause;
                    // it is attached only in the insert branch.
                    FbParameter id = new FbParameter("id", FbDbType.BigInt)
                    {
                        Direction = ParameterDirection.Output
                    };

                    if (jednostka.Id.Equals("-1"))
                    {
                        // The casts make NAZWA and KOD be stored as UTF-8 strings of the column
                        // lengths, 100 and 10 characters.
                        Zapytanie = "insert into REJESTRY_JEDNOSTKA_ZESPOL (NAZWA,KOD) values (cast(@NAZWA as varchar(100) character set utf8), cast(@KOD as varchar(10) character set utf8) ) returning id";
                        Polecenie.Parameters.Add(id);
                    }
                    else
                    {
                        // idBazy is the existing row's id taken from the request.
                        Zapytanie = "update REJESTRY_JEDNOSTKA_ZESPOL set nazwa=cast(@NAZWA as varchar(100) character set utf8), kod=cast(@KOD as varchar(10) character set utf8) where id=@idBazy";
                        Polecenie.Parameters.Add("@idBazy", FbDbType.BigInt).Value = jednostka.Id;
                    }
                    Polecenie.CommandText = Zapytanie;
                    // Name and code parameters are shared by both the insert and the update
                    // statement.
                    Polecenie.Parameters.Add("@Nazwa", FbDbType.Text).Value = jednostka.Text;
                    Polecenie.Parameters.Add("@KOD", FbDbType.Text).Value = jednostka.Kod;
                    Polecenie.ExecuteNonQuery();

                    // For an insert the new id comes from the output parameter, for an update the
                    // caller's own id is echoed back.
                    if (jednostka.Id.Equals("-1"))
                    {
                        Wynik.Wynik1 = id.Value.ToString();
                    }
                    else
                    {
                        Wynik.Wynik1 = jednostka.Id;
                    }

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    _log.LogInformation(e.ToString());
                    Wynik.Odpowiedz = "!";
                    Wynik.Wynik1 = e.ToString();

                    transaction.Rollback();
                }
                finally { BazaFirebird.Close(); }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                Wynik.Odpowiedz = "!";
                Wynik.Wynik1 = ex.ToString();
            }
            return Wynik;
        }


        /// <summary>
        /// Saves a type like the unit endpoint above, then, when OstatniID is not -1, sets the
        /// type's number generator so the next application number follows OstatniID.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania Rejestry_DodajTypWniosku([FromBody]Rejestry_TypyKredytow typ)
        {
            WynikZapisania Wynik = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };

            try
            {
                String Zapytanie = "";

                FbConnection BazaFirebird = new FbConnection(PolaczenieFB);
                BazaFirebird.Open();

                var transaction = BazaFirebird.BeginTransaction();

                try
                {
                    FbCommand Polecenie = new FbCommand(Zapytanie, BazaFirebird);
                    Polecenie.Transaction = transaction;

                    // Same case-insensitive name lookup as for units; an existing type's id is
                    // returned and its generator is left untouched.
                    if (typ.Id.Equals("-1"))
                    {
                        Zapytanie = "select id from REJESTRY_TYPYKREDYTOW where UPPER(nazwa)=@nazwa";
                        Polecenie.CommandText = Zapytanie;
                        Polecenie.Parameters.Add("@Nazwa", FbDbType.Text).Value = typ.Text.ToUpper();
                        FbDataReader dr = Polecenie.ExecuteReader();
                        while (dr.Read())
                        {
                            Wynik.Wynik1 = dr.GetString(0);
                            return Wynik;
                        }
                        dr.Close();
                    }
                    Polecenie.Parameters.Clear();
                    FbParameter id = new FbParameter("id", FbDbType.BigInt)
                    {
                        Direction = ParameterDirection.Output
                    };

                    if (typ.Id.Equals("-1"))
                    {
                        Zapytanie = "insert into REJESTRY_TYPYKREDYTOW (NAZWA,KOD_PRODUKTU) values (cast(@NAZWA as varchar(100) character set utf8), cast(@KOD_PRODUKTU as varchar(10) character set utf8)) returning id";
                        Polecenie.Parameters.Add(id);
                    }
                    else
                    {
                        Zapytanie = "update REJESTRY_TYPYKREDYTOW set nazwa=cast(@NAZWA as varchar(100) character set utf8), KOD_PRODUKTU=cast(@KOD_PRODUKTU as varchar(10) character set utf8) where id=@idBazy";
                        Polecenie.Parameters.Add("@idBazy", FbDbType.BigInt).Value = typ.Id;
                    }
                    Polecenie.CommandText = Zapytanie;
                    Polecenie.Parameters.Add("@Nazwa", FbDbType.Text).Value = typ.Text;
                    // KodProduktu also determines the generator name, so changing it on update
                    // points the type at a different generator.
                    Polecenie.Parameters.Add("@KOD_PRODUKTU", FbDbType.Text).Value = typ.KodProduktu;
                    Polecenie.ExecuteNonQuery();

                    if (typ.Id.Equals("-1"))
                    {
                        Wynik.Wynik1 = id.Value.ToString();
                    }
                    else
                    {
                        Wynik.Wynik1 = typ.Id;
                    }

                    // OstatniID of -1 means leave numbering alone.
                    if (!typ.OstatniID.Equals(-1))
                    {
                        // Upper-cased so it can be compared with Equals, which is case-sensitive,
                        // against the names in the generator list; e.g. code hip gives
                        // GEN_REJ_HIP.
                        var generator = ("gen_rej_" + typ.KodProduktu).ToUpper();
                        SprawdzNazweGeneratoraRejestru(generator);
                        // The list is read on the same connection and transaction, so a generator
                        // created earlier in this transaction is visible to it.
                        List<Rejestry_Generatory> listaGen = DajListeGeneratorow(BazaFirebird, transaction);

                        Boolean znaleziony = false;

                        for (Int32 i = 0; i < listaGen.Count(); i++)
                        {
                            if (listaGen[i].Nazwa.Equals(generator))
                            {
                                znaleziony = true;

                                // Example: OstatniID 41 sets the generator to 41, so the next
                                // GEN_ID(...,1) in Rejestry_ZapiszWniosek yields 42.
                                Polecenie.CommandText = "set generator " + generator + " to " + typ.OstatniID;
                                Polecenie.Parameters.Clear();
                                Polecenie.ExecuteNonQuery();

                                break;
                            }
                        }

                        // No generator of that name exists yet, so it is created first and then
                        // set to the same starting value.
                        if (!znaleziony)
                        {
                            Polecenie.Parameters.Clear();
                            Polecenie.CommandText = "CREATE GENERATOR " + generator;
                            Polecenie.ExecuteNonQuery();

                            Polecenie.CommandText = "SET GENERATOR " + generator + " TO " + typ.OstatniID;
                            Polecenie.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    _log.LogInformation(e.ToString());
                    Wynik.Odpowiedz = "!";
                    Wynik.Wynik1 = e.ToString();

                    transaction.Rollback();
                }
                finally { BazaFirebird.Close(); }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                Wynik.Odpowiedz = "!";
                Wynik.Wynik1 = ex.ToString();
            }
            return Wynik;
        }

        /// <summary>
        /// Saves an application: first upserts the employee, then either inserts a new application
        /// with a freshly generated number or updates an existing one; for inserts Wynik1 is the
        /// new id and Wynik2 the generated number.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania Rejestry_ZapiszWniosek([FromBody]Rejestry_Wniosek wniosek)
        {
            WynikZapisania Wynik = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };


            // A body that cannot be bound arrives as null; this returns an error before any
            // connection is opened.
            if(wniosek == null)
            {
                Wynik.Odpowiedz = "!";
                Wynik.Wynik1 = "Coś poszło nie tak - otrzymany wiosek jest pusty !";
                return Wynik;
            }


            try
            {
                String Zapytanie = "";

                FbConnection BazaFirebird = new FbConnection(PolaczenieFB);
                BazaFirebird.Open();

                var transaction = BazaFirebird.BeginTransaction();

                try
                {
                    FbCommand Polecenie = new FbCommand("", BazaFirebird);
                    Polecenie.Transaction = transaction;
                    FbDataReader dr;

                    long gen = 0;
                    string nazwaNumeru = "";

                    // UPDATE OR INSERT ... MATCHING (sid) keeps one row per sid, refreshing the
                    // name on every save instead of adding duplicates.
                    Zapytanie = "update or insert into REJESTRY_UZYTKOWNICY (Nazwa,sid) values (cast(@Nazwa as varchar(50) character set utf8) ,@sid) matching (sid)";
                    Polecenie.CommandText = Zapytanie;
                    // Only the first element of Pracownik, TypKredytu, JednostkaZespol and
                    // StatusWniosku is used; an empty list throws here and the transaction is
                    // rolled back.
                    Polecenie.Parameters.Add("@Nazwa", FbDbType.Text).Value = wniosek.Pracownik[0].Text;
                    Polecenie.Parameters.Add("@sid", FbDbType.Text).Value = wniosek.Pracownik[0].Id;
                    Polecenie.Transaction = transaction;
                    Polecenie.ExecuteNonQuery();

                    Polecenie.Parameters.Clear();
                    FbParameter id = new FbParameter("id", FbDbType.BigInt)
                    {
                        Direction = ParameterDirection.Output
                    };
                    // Id -1 marks a new application; only then is a number generated and
                    // NADANY_NUMER written.
                    if (wniosek.Id.Equals(-1))
                    {
                        var generator = ("gen_rej_" + wniosek.TypKredytu[0].KodProduktu).ToUpper();
                        SprawdzNazweGeneratoraRejestru(generator);
                        // GEN_ID(g, 1) increments the generator and returns the new value;
                        // generator increments are not undone by a Firebird rollback, so a failed
                        // save still consumes a number.
                        Polecenie.CommandText = "SELECT GEN_ID( " + generator + ", 1 ) FROM RDB$DATABASE";
                        dr = Polecenie.ExecuteReader();
                        while (dr.Read())
                        {
                            gen = dr.GetInt64(0);
                        }
                        dr.Close();
                        string rok = DateTime.Now.Year.ToString();
                        // Example: generator value 42, product code HIP and unit code abc give
                        // "42/HIP/ABC/" followed by the current year from the server clock.
                        nazwaNumeru = gen.ToString() + "/" + wniosek.TypKredytu[0].KodProduktu + "/" + wniosek.JednostkaZespol[0].Kod.ToUpper() + "/" + rok;

                        Zapytanie = " INSERT INTO REJESTRY_KREDYTY(ID_TYPYKREDYTOW, DATAZALOZENIA, KLIENT, MODULO, CZY_ZAWARTA_UMOWA, DATA_UMOWY, ID_JEDNOSTKA_ZESPOL, SID_UZYTKOWNIKA, UWAGI,Kwota,NADANY_NUMER,ARCHIWIZACJA)  VALUES (@ID_TYPYKREDYTOW, @DATAZALOZENIA, cast(@KLIENT as varchar(1000) character set utf8), @MODULO, @CZY_ZAWARTA_UMOWA, @DATA_UMOWY, @ID_JEDNOSTKA_ZESPOL, @GUID_UZYTKOWNIKA, cast(@UWAGI as Blob character set utf8), @kwota, @NADANY_NUMER, @ARCHIWIZACJA ) returning id";
                        Polecenie.Parameters.Add(id);

                        Polecenie.Parameters.Add("@NADANY_NUMER", FbDbType.Text).Value = nazwaNumeru;
                    }
                    else
                    {
                        // The update never touches NADANY_NUMER, so a number stays fixed once it
                        // has been assigned.
                        Zapytanie = "update REJESTRY_KREDYTY set ID_TYPYKREDYTOW=@ID_TYPYKREDYTOW,DATAZALOZENIA=@DATAZALOZENIA,KLIENT=cast(@KLIENT as varchar(1000) character set utf8),MODULO=@MODULO,CZY_ZAWARTA_UMOWA=@CZY_ZAWARTA_UMOWA,DATA_UMOWY=@DATA_UMOWY, ID_JEDNOSTKA_ZESPOL=@ID_JEDNOSTKA_ZESPOL,SID_UZYTKOWNIKA=@GUID_UZYTKOWNIKA,UWAGI=cast(@UWAGI as Blob character set utf8), kwota=@kwota, ARCHIWIZACJA=@ARCHIWIZACJA where id=@idWniosku";
                        Polecenie.Parameters.Add("@idWniosku", FbDbType.BigInt).Value = wniosek.Id;
                    }
                    Polecenie.CommandText = Zapytanie;
                    Polecenie.Parameters.Add("@kwota", FbDbType.Double).Value = wniosek.KwotaKredytu;
                    // The status's Id is stored in CZY_ZAWARTA_UMOWA.
                    Polecenie.Parameters.Add("@CZY_ZAWARTA_UMOWA", FbDbType.BigInt).Value = wniosek.StatusWniosku[0].Id;
                    Polecenie.Parameters.Add("@ID_TYPYKREDYTOW", FbDbType.BigInt).Value = wniosek.TypKredytu[0].Id;
                    // The date must be exactly day.month.four-digit year with two-digit day and
                    // month; any other format throws FormatException and aborts the save.
                    Polecenie.Parameters.Add("@DATAZALOZENIA", FbDbType.Date).Value = DateTime.ParseExact(wniosek.DataZalozeniaS, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                    Polecenie.Parameters.Add("@KLIENT", FbDbType.Text).Value = wniosek.Klient;
                    Polecenie.Parameters.Add("@ARCHIWIZACJA", FbDbType.BigInt).Value = (wniosek.Archiwizacja) ? 1 : 0 ; 

                    // An empty Modulo is stored as -1 rather than left empty.
                    if (!wniosek.Modulo.Equals(""))
                    {
                        Polecenie.Parameters.Add("@MODULO", FbDbType.BigInt).Value = wniosek.Modulo;
                    }
                    else
                    {
                        Polecenie.Parameters.Add("@MODULO", FbDbType.BigInt).Value = "-1";
                    }

                    // An empty contract date is stored as NULL; a non-empty one must follow the
                    // same dd.MM.yyyy format.
                    if (!wniosek.DataUmowyS.Equals(""))
                    {
                        Polecenie.Parameters.Add("@DATA_UMOWY", FbDbType.Date).Value = DateTime.ParseExact(wniosek.DataUmowyS, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        Polecenie.Parameters.Add("@DATA_UMOWY", FbDbType.Date).Value = null;
                    } 
                       

                    Polecenie.Parameters.Add("@ID_JEDNOSTKA_ZESPOL", FbDbType.BigInt).Value = wniosek.JednostkaZespol[0].Id;
                    Polecenie.Parameters.Add("@GUID_UZYTKOWNIKA", FbDbType.Text).Value = wniosek.Pracownik[0].Id;
                    Polecenie.Parameters.Add("@UWAGI", FbDbType.Text).Value = wniosek.Uwagi;
                    Polecenie.Transaction = transaction;
                    Polecenie.ExecuteNonQuery();

                    // Only inserts report the new id and number; an update leaves Wynik1 and
                    // Wynik2 empty.
                    if (wniosek.Id.Equals(-1))
                    {
                        Wynik.Wynik1 = id.Value.ToString();
                        Wynik.Wynik2 = nazwaNumeru;
                    }

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    _log.LogInformation(e.ToString());
                    Wynik.Odpowiedz = "!";
                    Wynik.Wynik1 = e.ToString();

                    transaction.Rollback();
                }
                finally { BazaFirebird.Close(); }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                Wynik.Odpowiedz = "!";
                Wynik.Wynik1 = ex.ToString();
            }
            return Wynik;
        }
    }
}
