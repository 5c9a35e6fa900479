/*
 * Creates or updates one row of the Firebird table uzytkownicy from the UzytkownikSystemu sent in
 * the request body. An Id equal to the string "0" selects an insert, and any other Id selects an
 * update of that row. Both paths first run a count query that rejects a login already held by
 * another row. They then bind every field as a named parameter, encoding the password through
 * _userRepository and turning JednostkiBanku into one value through DajListeJednostekZPrzecinkami.
 * One connection opened from PolaczenieFB serves all commands. The caller always gets a
 * WynikZapisania, either "OK" or "!" with a message, because every exception is caught and
 * reported in the result.
 */
using System;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using DaldeZo.Wspolne;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Novell.Directory.Ldap;

namespace DaldeZo.Controllers
{
    public partial class ApiController : Controller
    {

        /// <summary>
        /// Only authenticated callers reach this action, and the [action] token makes the method
        /// name part of the POST route.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZapiszUzytkownikaSystemu([FromBody] UzytkownikSystemu dane)
        {
            // The result starts as success. Each failure path overwrites Odpowiedz with "!" and
            // puts a message in Wynik1. Wynik2 is never assigned later, so it is empty in every
            // response.
            var wynik = new WynikZapisania {Odpowiedz = "OK", Wynik1 = "", Wynik2 = ""};
            // Every error lands in the single catch at the end, including a null body or a null Id
            // or Login, which throw on member access. The client therefore always receives a
            // WynikZapisania rather than an unhandled exception.
            try
            {

                // The using block closes the connection on every exit, including the early returns
                // for a duplicate login and the exception path.
                using (var conn = new FbConnection(PolaczenieFB))
                {

                    // The connection must be open before any FbCommand below is executed on it.
                    conn.Open();
                    // Id is a string compared exactly and ordinally, so only "0" creates a user.
                    // Values such as "00" or " 0" go to the update branch and are treated as a row
                    // id there.
                    if (dane.Id.Equals("0"))
                    {
                        // This is the duplicate check for a new user. Casting the parameter to
                        // utf8 varchar(50) gives it the same character set and length as the login
                        // comparison, so non-ASCII logins compare as text.
                        var command =
                            new FbCommand(
                                "select count(*) as ilosc from uzytkownicy where login=cast(@login as varchar(50) character set utf8)",
                                conn);
                        // The login is upper-cased before the lookup, and the insert stores it the
                        // same way. For example, "abc" and "Abc" are both searched and stored as
                        // "ABC", so two logins that differ only in case collide here.
                        command.Parameters.Add("@login", FbDbType.VarChar).Value = dane.Login.ToUpperInvariant();
                        // A count(*) query always returns exactly one row, so the loop body runs
                        // once.
                        var reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            // The count is compared as text. For example, one existing row gives
                            // "1", which is not "0", so the request is rejected. A count of 0
                            // falls through to the insert.
                            if (!reader.GetValue(0).ToString().Equals("0"))
                            {
                                // This marks the failure, and Wynik1 carries the message with the
                                // login exactly as sent, not upper-cased.
                                wynik.Odpowiedz = "!";
                                wynik.Wynik1 = "Istnieje już użytkownik: " + dane.Login;
                                // Returning here leaves through the using block, so the connection
                                // is closed and no row has been written.
                                return wynik;
                            }
                        }

                        
                        // The column list and the values list are matched by position, so adding a
                        // column means adding it to both lists and adding a parameter. TylkoWWW is
                        // always inserted as the literal 1, and RETURNING ID hands the generated
                        // key back through the output parameter added at the end of this branch.
                        var insertComman = new FbCommand(
                            "insert into uzytkownicy (imie, nazwisko, login, haslo, administrator," +
                            "DataZalozenia, dataWaznosci, JednostkiBanku, WidziPracownikow, " +
                            "KS, ks_1, ks_2, ow, ow_1, ow_2, ow_3, a, a_1, a_2, a_3, u, u_1, u_2, u_3, u_4, u_5, u_6," +
                            "stanowisko," +
                            "TylkoWWW,AutoryzacjaAD,bs,bs_1,bs_2,bs_3,rs,rs_1,rs_2,rs_3," +
                            "crm,crm_a,crm_1,crm_2,crm_3,crm_4,crm_5)" +
                            "values" +
                            "(cast(@imie as varchar(100) character set utf8)," +
                            "cast(@nazwisko as varchar(100) character set utf8)," +
                            "cast(@login as varchar(50) character set utf8), @haslo, @administrator," +
                            "@DataZalozenia, @dataWaznosci, @JednostkiBanku, @WidziPracownikow, @KS, @ks_1, @ks_2, @ow, @ow_1, @ow_2, @ow_3, @a, @a_1, @a_2, @a_3, @u, @u_1, @u_2, @u_3, @u_4, @u_5, @u_6," +
                            "cast(@stanowisko as varchar(50) character set utf8)," +
                            "1,@aad,@bs,@bs_1,@bs_2,@bs_3,@rs,@rs_1,@rs_2,@rs_3," +
                            "@crm,@crm_a,@crm_1,@crm_2,@crm_3,@crm_4,@crm_5)" +
                            "returning ID",


                            conn);
                        // First and last name are passed as received. The utf8 casts in the SQL
                        // limit them to 100 characters, and a longer value makes the statement
                        // fail and ends in the catch block.
                        insertComman.Parameters.Add("@imie", FbDbType.VarChar).Value = dane.Imie;
                        insertComman.Parameters.Add("@nazwisko", FbDbType.VarChar).Value = dane.Nazwisko;
                        // The login is stored in the same upper-cased form that the duplicate
                        // check searched for. Using any other form would let case variants slip
                        // past that check.
                        insertComman.Parameters.Add("@login", FbDbType.VarChar).Value =
                            dane.Login.ToUpperInvariant();
                        // Only the value returned by ZakodujHaslo is written to haslo, and the
                        // password as sent in the request is not stored.
                        insertComman.Parameters.Add("@haslo", FbDbType.VarChar).Value =
                            _userRepository.ZakodujHaslo(dane.Haslo);
                        // Boolean columns receive 1 or 0 derived from the C# bool. The same
                        // if/else pattern repeats for every flag below, and each parameter name
                        // matches a placeholder in the insert text.
                        if (dane.Administrator)
                        {
                            insertComman.Parameters.Add("@administrator", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@administrator", FbDbType.Boolean).Value = 0;
                        }

                        // The creation time is the server's local clock, and validity is set 30
                        // days ahead. For example, a save at 10:00 on day N stores an expiry of
                        // 10:00 on day N+30.
                        DateTime dNowa = DateTime.Now;
                        DateTime dKoncowa = dNowa.AddDays(30);

                        // DataZalozenia and dataWaznosci are bound as timestamps, so the time of
                        // day is stored with the date.
                        insertComman.Parameters.Add("@DataZalozenia", FbDbType.TimeStamp).Value =
                            dNowa;
                        insertComman.Parameters.Add("@dataWaznosci", FbDbType.TimeStamp).Value =
                            dKoncowa;
                        // The helper's result goes into JednostkiBanku without a cast in the SQL,
                        // so its length is limited only by the column definition.
                        insertComman.Parameters.Add("@JednostkiBanku", FbDbType.VarChar).Value =
                            DajListeJednostekZPrzecinkami(dane.JednostkiBanku);

                        // This sets the WidziPracownikow column from the request flag, using the
                        // same 1/0 convention as the other flags.
                        if (dane.WidziPracownikow)
                        {
                            insertComman.Parameters.Add("@WIDZIPRACOWNIKOW", FbDbType.Boolean).Value =
                                1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@WIDZIPRACOWNIKOW", FbDbType.Boolean).Value =
                                0;
                        }

                        // Stanowisko is cast to utf8 varchar(50) in the SQL, so a longer value
                        // fails and ends in the catch block.
                        insertComman.Parameters.Add("@stanowisko", FbDbType.VarChar).Value =
                            dane.Stanowisko;
                        // The KS, ks_1 and ks_2 flags map one-to-one to columns of the same names.
                        if (dane.Ks)
                        {
                            insertComman.Parameters.Add("@KS", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@KS", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Ks_1)
                        {
                            insertComman.Parameters.Add("@ks_1", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@ks_1", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Ks_2)
                        {
                            insertComman.Parameters.Add("@ks_2", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@ks_2", FbDbType.Boolean).Value = 0;
                        }

                        // The ow group fills four columns, ow and ow_1 to ow_3.
                        if (dane.Ow)
                        {
                            insertComman.Parameters.Add("@ow", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@ow", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Ow_1)
                        {
                            insertComman.Parameters.Add("@ow_1", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@ow_1", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Ow_2)
                        {
                            insertComman.Parameters.Add("@ow_2", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@ow_2", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Ow_3)
                        {
                            insertComman.Parameters.Add("@ow_3", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@ow_3", FbDbType.Boolean).Value = 0;
                        }

                        // The a group fills four columns, a and a_1 to a_3.
                        if (dane.A)
                        {
                            insertComman.Parameters.Add("@a", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@a", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.A_1)
                        {
                            insertComman.Parameters.Add("@a_1", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@a_1", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.A_2)
                        {
                            insertComman.Parameters.Add("@a_2", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@a_2", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.A_3)
                        {
                            insertComman.Parameters.Add("@a_3", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@a_3", FbDbType.Boolean).Value = 0;
                        }

                        // The u group fills seven columns, u and u_1 to u_6.
                        if (dane.U)
                        {
                            insertComman.Parameters.Add("@u", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@u", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.U_1)
                        {
                            insertComman.Parameters.Add("@u_1", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@u_1", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.U_2)
                        {
                            insertComman.Parameters.Add("@u_2", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@u_2", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.U_3)
                        {
                            insertComman.Parameters.Add("@u_3", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@u_3", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.U_4)
                        {
                            insertComman.Parameters.Add("@u_4", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@u_4", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.U_5)
                        {
                            insertComman.Parameters.Add("@u_5", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@u_5", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.U_6)
                        {
                            insertComman.Parameters.Add("@u_6", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@u_6", FbDbType.Boolean).Value = 0;
                        }
                        // The request flag AutoryzacjaAD is bound as @aad, and the insert text
                        // places @aad in the AutoryzacjaAD column position.
                        if (dane.AutoryzacjaAD)
                        {
                            insertComman.Parameters.Add("@aad", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@aad", FbDbType.Boolean).Value = 0;
                        }

                        // The bs group fills bs and bs_1 to bs_3.
                        if (dane.Bs)
                        {
                            insertComman.Parameters.Add("@bs", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@bs", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Bs_1)
                        {
                            insertComman.Parameters.Add("@bs_1", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@bs_1", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Bs_2)
                        {
                            insertComman.Parameters.Add("@bs_2", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@bs_2", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Bs_3)
                        {
                            insertComman.Parameters.Add("@bs_3", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@bs_3", FbDbType.Boolean).Value = 0;
                        }

                        // The rs group fills rs and rs_1 to rs_3.
                        if (dane.Rs)
                        {
                            insertComman.Parameters.Add("@rs", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@rs", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Rs_1)
                        {
                            insertComman.Parameters.Add("@rs_1", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@rs_1", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Rs_2)
                        {
                            insertComman.Parameters.Add("@rs_2", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@rs_2", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Rs_3)
                        {
                            insertComman.Parameters.Add("@rs_3", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@rs_3", FbDbType.Boolean).Value = 0;
                        }
                        // The crm group fills seven columns: crm, crm_a and crm_1 to crm_5.
                        if (dane.Crm)
                        {
                            insertComman.Parameters.Add("@crm", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@crm", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Crm_a)
                        {
                            insertComman.Parameters.Add("@crm_a", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@crm_a", FbDbType.Boolean).Value = 0;
                        }
                        if (dane.Crm_1)
                        {
                            insertComman.Parameters.Add("@crm_1", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@crm_1", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Crm_2)
                        {
                            insertComman.Parameters.Add("@crm_2", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@crm_2", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Crm_3)
                        {
                            insertComman.Parameters.Add("@crm_3", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@crm_3", FbDbType.Boolean).Value = 0;
                        }
                        if (dane.Crm_4)
                        {
                            insertComman.Parameters.Add("@crm_4", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@crm_4", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Crm_5)
                        {
                            insertComman.Parameters.Add("@crm_5", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            insertComman.Parameters.Add("@crm_5", FbDbType.Boolean).Value = 0;
                        }

                        // This output parameter receives the value produced by the RETURNING ID
                        // clause once the statement runs.
                        var parameteri = new FbParameter("id", FbDbType.Integer) {Direction = System.Data.ParameterDirection.Output};
                        insertComman.Parameters.Add(parameteri);
                        // The insert is run as a non-query. The generated key arrives through the
                        // output parameter, not through a reader.
                        insertComman.ExecuteNonQuery();

                        // The new key is returned as text while Odpowiedz stays "OK". For example,
                        // a generated id of 57 gives Wynik1 = "57".
                        wynik.Wynik1 = parameteri.Value.ToString();
                    }
                    // This is a separate if rather than an else. After an insert, dane.Id is still
                    // "0", so this block is skipped and exactly one branch runs per request.
                    if (!dane.Id.Equals("0"))
                    {
                        // The duplicate check for an edit excludes the row being edited through
                        // id<>@id. A user keeping the same login therefore passes, while taking
                        // another row's login is rejected.
                        var command =
                            new FbCommand(
                                "select count(*) as ilosc from uzytkownicy where login=cast(@login as varchar(50) character set utf8) and id<>@id",
                                conn);
                        command.Parameters.Add("@login", FbDbType.VarChar).Value = dane.Login.ToUpperInvariant();
                        // The string Id is bound to an Integer parameter. A value that cannot be
                        // read as an integer fails here and ends in the catch block with "!".
                        command.Parameters.Add("@id", FbDbType.Integer).Value = dane.Id;
                        var reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            if (!reader.GetValue(0).ToString().Equals("0"))
                            {
                                // This is the same rejection as on insert. The update statement
                                // below has not been built or run at this point, so the row is
                                // left unchanged.
                                wynik.Odpowiedz = "!";
                                wynik.Wynik1 = "Istnieje już użytkownik: " + dane.Login;
                                return wynik;
                            }
                        }


                        // The update rewrites all fields, with three differences from the insert.
                        // DataZalozenia keeps its stored value and is set from the parameter only
                        // when it is null. dataWaznosci is reset on every save. TylkoWWW is absent
                        // from the SET list, so it keeps whatever value the row holds.
                        var updateComman = new FbCommand(
                            "update uzytkownicy set imie=cast(@imie as varchar(100) character set utf8), nazwisko=cast(@nazwisko as varchar(100) character set utf8), " +
                            "login=cast(@login as varchar(50) character set utf8), haslo=@haslo, administrator=@administrator, " +
                            "DataZalozenia=coalesce(DataZalozenia, @DataZalozenia), dataWaznosci=@dataWaznosci, JednostkiBanku=@JednostkiBanku,WidziPracownikow=@WidziPracownikow," +
                            "KS=@KS,ks_1=@ks_1, ks_2=@ks_2,ow=@ow, ow_1=@ow_1, ow_2=@ow_2, ow_3=@ow_3, a=@a, a_1=@a_1, a_2=@a_2, a_3=@a_3, u=@u, u_1=@u_1, u_2=@u_2, u_3=@u_3," +
                            "u_4=@u_4, u_5=@u_5, u_6=@u_6, stanowisko=cast(@stanowisko as varchar(50) character set utf8)," +
                            "AutoryzacjaAD=@aad,bs=@bs,bs_1=@bs_1,bs_2=@bs_2,bs_3=@bs_3,rs=@rs,rs_1=@rs_1,rs_2=@rs_2,rs_3=@rs_3," +
                            "crm=@crm,crm_a=@crm_a,crm_1=@crm_1,crm_2=@crm_2,crm_3=@crm_3,crm_4=@crm_4,crm_5=@crm_5 " +
                            "where id=@id"
                            , conn);

                        // The id parameter selects the row through the WHERE clause. An id that
                        // matches no row updates nothing and raises no error.
                        updateComman.Parameters.Add("@id", FbDbType.Integer).Value = dane.Id;
                        updateComman.Parameters.Add("@imie", FbDbType.VarChar).Value = dane.Imie;
                        updateComman.Parameters.Add("@nazwisko", FbDbType.VarChar).Value = dane.Nazwisko;
                        // The login is upper-cased exactly as in the duplicate check above, so the
                        // stored value and the checked value agree.
                        updateComman.Parameters.Add("@login", FbDbType.VarChar).Value =
                            dane.Login.ToUpperInvariant();
                        // The haslo column is always overwritten with the encoding of the password
                        // in the request, even when the other fields are unchanged.
                        updateComman.Parameters.Add("@haslo", FbDbType.VarChar).Value =
                            _userRepository.ZakodujHaslo(dane.Haslo);
                        // The update adds the crm group first, but each value is attached to its
                        // placeholder by name. Every placeholder in the SET text still needs
                        // exactly one parameter.
                        if (dane.Crm)
                        {
                            updateComman.Parameters.Add("@crm", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@crm", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Crm_a)
                        {
                            updateComman.Parameters.Add("@crm_a", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@crm_a", FbDbType.Boolean).Value = 0;
                        }
                        if (dane.Crm_1)
                        {
                            updateComman.Parameters.Add("@crm_1", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@crm_1", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Crm_2)
                        {
                            updateComman.Parameters.Add("@crm_2", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@crm_2", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Crm_3)
                        {
                            updateComman.Parameters.Add("@crm_3", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@crm_3", FbDbType.Boolean).Value = 0;
                        }
                        if (dane.Crm_4)
                        {
                            updateComman.Parameters.Add("@crm_4", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@crm_4", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Crm_5)
                        {
                            updateComman.Parameters.Add("@crm_5", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@crm_5", FbDbType.Boolean).Value = 0;
                        }
                        // This binds the rs group for the update, using the same 1/0 mapping as
                        // the insert.
                        if (dane.Rs)
                        {
                            updateComman.Parameters.Add("@rs", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@rs", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Rs_1)
                        {
                            updateComman.Parameters.Add("@rs_1", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@rs_1", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Rs_2)
                        {
                            updateComman.Parameters.Add("@rs_2", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@rs_2", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Rs_3)
                        {
                            updateComman.Parameters.Add("@rs_3", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@rs_3", FbDbType.Boolean).Value = 0;
                        }
                        // This binds the bs group for the update.
                        if (dane.Bs)
                        {
                            updateComman.Parameters.Add("@bs", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@bs", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Bs_1)
                        {
                            updateComman.Parameters.Add("@bs_1", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@bs_1", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Bs_2)
                        {
                            updateComman.Parameters.Add("@bs_2", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@bs_2", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Bs_3)
                        { 
                            updateComman.Parameters.Add("@bs_3", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@bs_3", FbDbType.Boolean).Value = 0;
                        }

                        // The administrator flag can be granted or removed on every update,
                        // because it is always written from the request.
                        if (dane.Administrator)
                        {
                            updateComman.Parameters.Add("@administrator", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@administrator", FbDbType.Boolean).Value = 0;
                        }

                        // The validity window restarts at 30 days from the current local time on
                        // each update. For example, editing a user on day N moves the expiry to
                        // day N+30, whatever it was before.
                        DateTime dNowa = DateTime.Now;
                        DateTime dKoncowa = dNowa.AddDays(30);

                        // Because of the coalesce in the SQL, this timestamp takes effect only for
                        // rows whose DataZalozenia is still null.
                        updateComman.Parameters.Add("@DataZalozenia", FbDbType.TimeStamp).Value = dNowa;
                        updateComman.Parameters.Add("@dataWaznosci", FbDbType.TimeStamp).Value =
                            dKoncowa;
                        // JednostkiBanku is replaced with the helper's result for the list sent in
                        // this request.
                        updateComman.Parameters.Add("@JednostkiBanku", FbDbType.VarChar).Value =
                            DajListeJednostekZPrzecinkami(dane.JednostkiBanku);

                        // This sets WidziPracownikow with the same 1/0 convention used in the
                        // insert branch.
                        if (dane.WidziPracownikow)
                        {
                            updateComman.Parameters.Add("@WIDZIPRACOWNIKOW", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@WIDZIPRACOWNIKOW", FbDbType.Boolean).Value = 0;
                        }

                        updateComman.Parameters.Add("@stanowisko", FbDbType.VarChar).Value =
                            dane.Stanowisko;
                        // This binds the KS, ks, ow, a and u groups for the update, matching the
                        // columns listed in the SET text.
                        if (dane.Ks)
                        {
                            updateComman.Parameters.Add("@KS", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@KS", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Ks_1)
                        {
                            updateComman.Parameters.Add("@ks_1", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@ks_1", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Ks_2)
                        {
                            updateComman.Parameters.Add("@ks_2", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@ks_2", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Ow)
                        {
                            updateComman.Parameters.Add("@ow", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@ow", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Ow_1)
                        {
                            updateComman.Parameters.Add("@ow_1", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@ow_1", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Ow_2)
                        {
                            updateComman.Parameters.Add("@ow_2", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@ow_2", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.Ow_3)
                        {
                            updateComman.Parameters.Add("@ow_3", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@ow_3", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.A)
                        {
                            updateComman.Parameters.Add("@a", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@a", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.A_1)
                        {
                            updateComman.Parameters.Add("@a_1", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@a_1", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.A_2)
                        {
                            updateComman.Parameters.Add("@a_2", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@a_2", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.A_3)
                        {
                            updateComman.Parameters.Add("@a_3", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@a_3", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.U)
                        {
                            updateComman.Parameters.Add("@u", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@u", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.U_1)
                        {
                            updateComman.Parameters.Add("@u_1", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@u_1", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.U_2)
                        {
                            updateComman.Parameters.Add("@u_2", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@u_2", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.U_3)
                        {
                            updateComman.Parameters.Add("@u_3", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@u_3", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.U_4)
                        {
                            updateComman.Parameters.Add("@u_4", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@u_4", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.U_5)
                        {
                            updateComman.Parameters.Add("@u_5", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@u_5", FbDbType.Boolean).Value = 0;
                        }

                        if (dane.U_6)
                        {
                            updateComman.Parameters.Add("@u_6", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@u_6", FbDbType.Boolean).Value = 0;
                        }
                        // As on insert, the request flag AutoryzacjaAD is bound as @aad, and the
                        // SET text assigns it to the AutoryzacjaAD column.
                        if (dane.AutoryzacjaAD)
                        {
                            updateComman.Parameters.Add("@aad", FbDbType.Boolean).Value = 1;
                        }
                        else
                        {
                            updateComman.Parameters.Add("@aad", FbDbType.Boolean).Value = 0;
                        }

                        // The affected-row count is not checked. A successful update returns "OK"
                        // with Wynik1 still empty, whether or not a row matched the id.
                        updateComman.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, goes to the log at
                // information level, while the caller receives only the message.
                _log.LogInformation(e.ToString());
                // Any error in either branch turns the result into "!" with the exception message.
                // This covers a failed cast, a bad Id, a null field or a database error.
                wynik.Odpowiedz = "!";
                wynik.Wynik1 = e.Message;
            }
            // This is the shared exit for a completed insert or update and for the catch path.
            // Only the duplicate-login rejections return earlier.
            return wynik;
        }


    }
}
