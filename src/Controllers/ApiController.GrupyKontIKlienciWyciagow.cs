/*
 * Save and delete endpoints of ApiController for account-group templates (konta_grupyn and
 * konta_grupyd), statement clients with their accounts and e-mail addresses, bank units and system
 * users, plus a read of a generated-letter task. Each endpoint opens a Firebird connection from
 * PolaczenieFB and runs one or two parameterised statements. It reports through WynikZapisania:
 * Odpowiedz is "OK" on success, or "!" with the exception text in Wynik1 after logging.
 * WyczyscRecznaZmiane has no catch and returns plain "Ok". PobierzWygenerowanePismo unpacks a
 * Wyciagi_Zadania row, including a "|"-separated settings string whose length decides which later
 * options are read.
 */
using System;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Mvc;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.AspNetCore.Authorization;
using System.Text;
using Microsoft.Extensions.Logging;
using DaldeZo.Wspolne;


namespace DaldeZo.Controllers
{
    public partial class ApiController : Controller
    {

        #region "cala funkcjonalnosc danych podstawowych"
        



        /// <summary>
        /// Id "-1" marks a new template: it is inserted under group IdN, and its generated id comes
        /// back in Wynik1. Any other Id updates szablon_konta of that row and leaves Wynik1 empty.
        /// A null dane or dane.Id throws inside the try and is reported as "!".
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZapiszZmianeD([FromBody] GrupaKontD dane)
        {
            WynikZapisania d = new WynikZapisania() { Odpowiedz = "OK", Wynik1="",Wynik2=""};
            try
            {
                using FbConnection m = new FbConnection(PolaczenieFB);
                m.Open();
                if (!dane.Id.Equals("-1"))
                {
                    FbCommand polecenie = new FbCommand("update konta_grupyd set szablon_konta=cast(@nazwa as varchar(50) character set UTF8)  where id=@id", m);
                    FbParameter par1 = polecenie.Parameters.Add("@nazwa", FbDbType.VarChar);
                    par1.Value = dane.SzablonKonta;
                    FbParameter par2 = polecenie.Parameters.Add("@id", FbDbType.Integer);
                    par2.Value = dane.Id;
                    polecenie.ExecuteNonQuery();
                    m.Close();
                }
                else
                {
                    // The returning id clause fills the output parameter added below; that
                    // parameter has to be added before execution.
                    FbCommand polecenie = new FbCommand("insert into konta_grupyd (szablon_konta,idn) values (cast(@nazwa as varchar(50) character set UTF8),@idn) returning id", m);
                    FbParameter par1 = polecenie.Parameters.Add("@nazwa", FbDbType.VarChar);
                    par1.Value = dane.SzablonKonta;
                    FbParameter par2 = polecenie.Parameters.Add("@idn", FbDbType.Integer);
                    par2.Value = dane.IdN;
                    FbParameter par3 = new FbParameter("id", FbDbType.Integer);
                    par3.Direction = System.Data.ParameterDirection.Output;
                    polecenie.Parameters.Add(par3);
                    polecenie.ExecuteNonQuery();
                    // This is the only branch that fills Wynik1 on success, so the client can tell
                    // a new row from an update.
                    d.Wynik1 = par3.Value.ToString();
                    m.Close();
                }
            }
            catch (Exception x)
            {
                _log.LogInformation(x.ToString());
                d.Odpowiedz = "!";
                d.Wynik1 = x.ToString();
            }
            return d;

        }


        /// <summary>
        /// Deletes a group and then every template whose idn points to it. The two statements run
        /// one after the other without a shared transaction. If the second throws, the group is
        /// already gone and "!" is returned.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania UsunN([FromBody] GrupaKontD dane)
        {
            WynikZapisania d = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {
                using FbConnection m = new FbConnection(PolaczenieFB);
                m.Open();
                FbCommand polecenie = new FbCommand("delete from konta_grupyn where id=@id", m);
                FbParameter par2 = polecenie.Parameters.Add("@id", FbDbType.Integer);
                par2.Value = dane.Id;
                polecenie.ExecuteNonQuery();
                FbCommand polecenie2 = new FbCommand("delete from konta_grupyD where idn=@id", m);
                FbParameter par1 = polecenie2.Parameters.Add("@id", FbDbType.Integer);
                par1.Value = dane.Id;
                polecenie2.ExecuteNonQuery();
                m.Close();
            }
            catch (Exception x)
            {
                _log.LogInformation(x.ToString());
                d.Odpowiedz = "!";
                d.Wynik1 = x.ToString();
            }
            return d;

        }


        /// <summary>
        /// Deletes one template row by id. A missing id still reports "OK", because the
        /// affected-row count is not checked.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania UsunD([FromBody] GrupaKontD dane)
        {
            WynikZapisania d = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {
                using FbConnection m = new FbConnection(PolaczenieFB);
                m.Open();
                FbCommand polecenie = new FbCommand("delete from konta_grupyd where id=@id", m);
                FbParameter par2 = polecenie.Parameters.Add("@id", FbDbType.Integer);
                par2.Value = dane.Id;
                polecenie.ExecuteNonQuery();
                m.Close();
            }
            catch (Exception x)
            {
                _log.LogInformation(x.ToString());
                d.Odpowiedz = "!";
                d.Wynik1 = x.ToString();
            }
            return d;

        }

        #endregion



        #region "Obsługa klientów"

        /// <summary>
        /// Stores the PDF password of one statement client. Unlike the other saves here, the error
        /// path puts only the exception Message into Wynik1, not the full text.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZapiszHasloPDF([FromBody] KlientWyciagow klient)
        {
            WynikZapisania d = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {
                using FbConnection m = new FbConnection(PolaczenieFB);
                m.Open();
                FbCommand polecenie = new FbCommand("update wyciagi_klienci set HasloPDF=cast(@haslo as varchar(50) character set UTF8)  where id=@id", m);
                FbParameter par1 = polecenie.Parameters.Add("@haslo", FbDbType.VarChar);
                par1.Value = klient.HasloPDF;
                FbParameter par2 = polecenie.Parameters.Add("@id", FbDbType.Integer);
                par2.Value = klient.ID;
                polecenie.ExecuteNonQuery();
                m.Close();
            }
            catch (Exception x)
            {
                _log.LogInformation(x.ToString());
                d.Odpowiedz = "!";
                d.Wynik1 = x.Message;
            }
            return d;

        }
        /// <summary>
        /// Resets RECZNIEZMIENIONANAZWAKLIENTA to 0, the flag that ZapiszZmianeDanychSzczegolowych
        /// sets to 1. Without a catch, a database error surfaces as a server error instead of a "!"
        /// result.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public IActionResult WyczyscRecznaZmiane([FromBody] KlientWyciagow klient)
        {
          
                using FbConnection m = new FbConnection(PolaczenieFB);
                m.Open();
                FbCommand polecenie = new FbCommand("update wyciagi_klienci set RECZNIEZMIENIONANAZWAKLIENTA=0  where id=@id", m);
                FbParameter par2 = polecenie.Parameters.Add("@id", FbDbType.Integer);
                par2.Value = klient.ID;
                polecenie.ExecuteNonQuery();
                m.Close();
           
            return Content("Ok");

        }


        /// <summary>
        /// Writes NieWysylajEmail into the SmallInt NIEWYSYLAJEMAIL column of one client; the
        /// connection is closed in finally.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZmienNieWysylajEmail([FromBody] KlientWyciagow klient)
        {
            WynikZapisania d = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {
                FbConnection m = new FbConnection(PolaczenieFB);
                m.Open();
                try
                {
                    FbCommand polecenie = new FbCommand("update wyciagi_klienci set NIEWYSYLAJEMAIL=@wartosc  where id=@id", m);
                    FbParameter par1 = polecenie.Parameters.Add("@wartosc", FbDbType.SmallInt);
                    par1.Value = klient.NieWysylajEmail;
                    FbParameter par2 = polecenie.Parameters.Add("@id", FbDbType.Integer);
                    par2.Value = klient.ID;
                    polecenie.ExecuteNonQuery();
                }
                finally
                {
                    m.Close();
                }
            }
            catch (Exception x)
            {
                _log.LogInformation(x.ToString());
                d.Odpowiedz = "!";
                d.Wynik1 = x.ToString();
            }
            return d;
        }
        /// <summary>
        /// Overwrites a client's name, bank unit and both street lines, and blanks both postcodes
        /// and towns. It also sets RECZNIEZMIENIONANAZWAKLIENTA to 1, which WyczyscRecznaZmiane can
        /// reset.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZapiszZmianeDanychSzczegolowych([FromBody] KlientWyciagow klient)
        {
            // These are read before the try, but their Length is first used inside it, so a null
            // Nazwa or address throws there and is reported as "!".
            string nazwaklienta = klient.Nazwa;
            string adr_ulica = klient.AdresZamieszkania;
            string adk_ulica = klient.AdresKorespondencja;
            WynikZapisania d = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {
                FbConnection m = new FbConnection(PolaczenieFB);
                m.Open();
                try
                {

                    //ochrona przed przepełnieniem FB
                    if (nazwaklienta.Length > 200)
                    {
                        // Cutting to the cast widths keeps the UTF8 casts within range; for
                        // example, a 250-character name keeps its first 200 characters, and a
                        // 120-character street keeps 100.
                        nazwaklienta = nazwaklienta.Substring(0, 200);
                    }
                    if (adr_ulica.Length > 100)
                    {
                        adr_ulica = adr_ulica.Substring(0, 100);
                    }
                    if (adk_ulica.Length > 100)
                    {
                        adk_ulica = adk_ulica.Substring(0, 100);
                    }
                    FbCommand polecenie = new FbCommand("update wyciagi_klienci set PelnaNazwa=cast(@nazwa as varchar(200) character set UTF8), JednostkaBanku=@jednostka, " +
                        " adr_ulica=cast(@adr_ulica as varchar(100) character set UTF8), adr_KodPocztowy=@pusty, adr_miejscowosc=@pusty," +
                        " adk_ulica=cast(@adk_ulica as varchar(100) character set UTF8), adk_KodPocztowy=@pusty, adk_miejscowosc=@pusty, RECZNIEZMIENIONANAZWAKLIENTA=1 " +
                        " where id=@id", m);
                    FbParameter par1 = polecenie.Parameters.Add("@nazwa", FbDbType.VarChar);
                    par1.Value = nazwaklienta;

                    FbParameter par2 = polecenie.Parameters.Add("@adr_ulica", FbDbType.VarChar);
                    par2.Value = adr_ulica;
                    // The single @pusty parameter fills all four postcode and town placeholders
                    // with an empty string.
                    FbParameter par3 = polecenie.Parameters.Add("@pusty", FbDbType.VarChar);
                    par3.Value = "";

                    FbParameter par4 = polecenie.Parameters.Add("@adk_ulica", FbDbType.VarChar);
                    par4.Value = adk_ulica;

                    FbParameter par5 = polecenie.Parameters.Add("@jednostka", FbDbType.SmallInt);

                    // JednostkaBankuID is bound as SmallInt, so the unit id has to fit that type.
                    par5.Value = klient.JednostkaBankuID;
                    FbParameter par6 = polecenie.Parameters.Add("@id", FbDbType.Integer);
                    par6.Value = klient.ID;
                    polecenie.ExecuteNonQuery();
                }
                finally
                {
                    m.Close();
                }

            }
            catch (Exception x)
            {
                _log.LogInformation(x.ToString());
                d.Odpowiedz = "!";
                d.Wynik1 = x.ToString();
            }
            return d;

        }




        /// <summary>
        /// Updates the statement settings of one account and sets ZMIANADANYCHWSTOSUNKUDOWZORCA to
        /// 1. The parameters are added in a different order from the SQL text and are matched by
        /// name, so adding a column needs only a new named parameter.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania ZapiszZmianeKonta([FromBody] KontoKlienta konto)
        {

            WynikZapisania d = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {
                FbConnection m = new FbConnection(PolaczenieFB);
                m.Open();
                try
                {
                    FbCommand polecenie = new FbCommand("update wyciagi_konta set OpisKonta=cast(@OpisKonta as varchar(200) character set UTF8), TypWyciagu=@TypWyciagu, IDWzornika=@IDWzornika, " +
                        " FormaWysylki=@FormaWysylki, DOLACZMT940=@DOLACZMT940, DOLACZELIXIR=@DOLACZELIXIR, ZMIANADANYCHWSTOSUNKUDOWZORCA=1" +
                          " where id=@id", m);
                    FbParameter par1 = polecenie.Parameters.Add("@OpisKonta", FbDbType.VarChar);
                    par1.Value = konto.Opiskonta;
                    FbParameter par5 = polecenie.Parameters.Add("@TypWyciagu", FbDbType.SmallInt);
                    par5.Value = konto.TypWyciagu;
                    FbParameter par6 = polecenie.Parameters.Add("@IDWzornika", FbDbType.Integer);
                    par6.Value = konto.IdWzornika;
                    FbParameter par7 = polecenie.Parameters.Add("@FormaWysylki", FbDbType.SmallInt);
                    par7.Value = konto.RodzajWysylki;
                    FbParameter par2 = polecenie.Parameters.Add("@id", FbDbType.Integer);
                    par2.Value = konto.IdKonta;
                    FbParameter par3 = polecenie.Parameters.Add("@DOLACZMT940", FbDbType.SmallInt);
                    // Mt940 and Elix go into SmallInt columns.
                    par3.Value = konto.Mt940;
                    FbParameter par4 = polecenie.Parameters.Add("@DOLACZELIXIR", FbDbType.SmallInt);
                    par4.Value = konto.Elix;

                    polecenie.ExecuteNonQuery();
                    m.Close();
                }
                finally
                {
                    m.Close();
                }
            }

            catch (Exception x)
            {
                _log.LogInformation(x.ToString());
                d.Odpowiedz = "!";
                d.Wynik1 = x.ToString();
            }

            return d;
        }

        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania PoprawEmail([FromBody] EmailKlienta email)
        {

            WynikZapisania d = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            try
            {
                FbConnection m = new FbConnection(PolaczenieFB);
                m.Open();
                try
                {
                    FbCommand polecenie = new FbCommand("update wyciagi_email set adres_email=@adres where id=@id", m);
                    polecenie.Parameters.Add("@adres", FbDbType.VarChar);
                    polecenie.Parameters.Add("@id", FbDbType.Integer);
                    polecenie.Parameters[0].Value = email.Adres;
                    polecenie.Parameters[1].Value = email.Id;
                    polecenie.ExecuteNonQuery();
                }
                finally
                {
                    m.Close();
                }
            }
            catch (Exception x)
            {
                _log.LogInformation(x.ToString());
                d.Odpowiedz = "!";
                d.Wynik1 = x.ToString();
            }

            return d;
        }

        #endregion



        #region "funkcje restowe obsługa ogólna"


        /// <summary>
        /// Returns a fixed "OK" result without touching the database. Because of [Authorize], it
        /// gives that answer only to a signed-in request.
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{data}")]
        public WynikZapisania Hello()
        {
            WynikZapisania d = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
            return d;
        }


        /// <summary>
        /// pobiera formatkę wygenerowanego pisma.Emaile, eliksir i inne parametry
        /// </summary>
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public GeneracjaPisma PobierzWygenerowanePismo(Int64 id,string data)
        {
            // Reads one Wyciagi_Zadania row by id into a GeneracjaPisma. If no row matches, every
            // field keeps its default and d is still returned. Any failure, such as GetString on a
            // NULL column or a too-short settings string, returns null instead.
            GeneracjaPisma d = new GeneracjaPisma();
            string pole = "";
            try
            {
                FbConnection m = new FbConnection(PolaczenieFB);
                m.Open();
                try
                {
                    FbCommand polecenie = new FbCommand("select TypZadania,cast(stmp1 as varchar(100) character set utf8),itmp2,itmp3,itmp4,cast(stmp3 as varchar(100) character set utf8), cast(stmp as varchar(100) character set utf8),dtmp1, " +
                        " cast(stmp4 as varchar(50) character set utf8),PoleBlob,dtmp2,dtmp3, cast(stmp5 as varchar(200) character set utf8), " +
                        " cast(stmp6 as varchar(200) character set utf8), cast(poleBlob2 as blob character set utf8), cast(TRESCDODATKOWA9_ODPOWIEDZ as varchar(1000) character set utf8), " +
                        " cast(TRESCDODATKOWA8_ODPOWIEDZ as varchar(1000) character set utf8), cast(TRESCDODATKOWA0_ODPOWIEDZ as varchar(1000) character set utf8) , cast(TRESCDODATKOWA1_ODPOWIEDZ as varchar(1000) character set utf8)  from Wyciagi_Zadania where id=@id", m);
                    FbParameter prmid = polecenie.Parameters.Add("@id", FbDbType.Integer);
                    prmid.Value = id;
                    var reader = polecenie.ExecuteReader();
                    while (reader.Read())
                    {
                        // TypZadania "301" gives TypGeneracji "1" and "302" gives "2"; any other
                        // value leaves TypGeneracji unset.
                        pole = reader.GetString(0);
                        if (pole.Equals("301"))
                            d.TypGeneracji = "1";
                        if (pole.Equals("302"))
                            d.TypGeneracji = "2";
                        // The reader indexes follow the select list: 12 stmp5, 13 stmp6, 14
                        // poleBlob2, 15 TRESCDODATKOWA9, 16 TRESCDODATKOWA8, 17 TRESCDODATKOWA0
                        // and 18 TRESCDODATKOWA1. Reordering the select breaks this mapping.
                        d.Pomoc1 = reader.GetString(17);
                        d.Pomoc2 = reader.GetString(18);
                        d.EmailTytul = reader.GetString(13);
                        d.EmailTresc = reader.GetString(14);
                        d.PlikNTA = reader.GetString(16);
                        d.OpisWysylkiNTA = reader.GetString(15);
                        d.ModuloLubIdGrupy = reader.GetString(1);
                        d.DlaKlientowEmailWyslij = reader.GetString(2);
                        d.PominKlientowCUI = reader.GetString(3);
                        d.UwzglednijWspolwlascicieli = reader.GetString(4);
                        d.NazwaPisma = reader.GetString(5);
                        d.TrescSMS = reader.GetString(12);
                        // stmp holds the settings joined by "|". Entries 0-15 are read
                        // unconditionally, so a string with fewer than 16 entries throws
                        // IndexOutOfRangeException and the method returns null.
                        string[] parametry = reader.GetString(6).Split('|');
                        d.WydrukDwustronny = parametry[0];
                        d.IdWzornikaWydruku = parametry[1];
                        d.PominKlientaGrupowego = parametry[2];
                        d.IdGrupyKontDoPominiecia = parametry[3];
                        d.GrupyKontDoPominieciaPobierzWspolwlascicieli = parametry[4];
                        d.WydrukWgKonta = parametry[5];
                        d.UwzgledniajZamkniete = parametry[6];
                        d.FormaWysylkiZdefbank = parametry[7];
                        d.ZaszyfrujHaslemJawnym = parametry[8];
                        d.WydrukPodzielNaJednostki = parametry[9];
                        d.TylkoWyslijEmail = parametry[10];
                        d.UsunDublowaneEmail = parametry[11];
                        d.WyciagiWysylac = parametry[12];
                        d.PadNaLokalnym = parametry[13];
                        d.PobierzHarmonogramKredytowy = parametry[14];
                        d.HarmonogramIle = parametry[15];
                        // Later entries are read only when the string is long enough. Groups
                        // without an else, such as DolaczPAD, keep the GeneracjaPisma defaults
                        // when absent. Up to index 26, each check needs exactly enough entries;
                        // for example, entries 16-17 need at least 18. The checks for 27-30 need
                        // one entry more, so JednostkaBanku at index 28 is taken only from 30 or
                        // more entries, and otherwise becomes "-1".
                        if (parametry.Length > 17)
                        {
                            d.TylkoSMS = parametry[16].Equals("1");
                            d.ZgodaMargetingowaNaSMS = parametry[17];
                        }
                        else
                        {
                            d.TylkoSMS = false;
                            d.ZgodaMargetingowaNaSMS = "";
                        }
                        if (parametry.Length > 19)
                        {
                            d.DolaczPAD = parametry[18].Equals("1");
                            d.PadDGPEW = parametry[19].Equals("1");
                        }
                        if (parametry.Length > 21)
                        {
                            d.WeryfikujPodTyp = parametry[20].Equals("1");
                            d.PodTyp = parametry[21];
                        }
                        if(parametry.Length>24)
                        {
                            d.NosnikTA = parametry[22].Equals("1");
                            d.NosnikTZgoda = parametry[23];
                            d.NosnikTTylko = parametry[24].Equals("1");
                        }
                        if (parametry.Length > 26)
                        {
                            d.UwzglednijWspolwlascicieliGrupowego = parametry[25].Equals("1");
                            d.SzyfrujPeselem = parametry[26].Equals("1");
                        }
                        if (parametry.Length > 28)
                        {
                            d.SmsTelefon = parametry[27].Equals("1");
                        }
                        if(parametry.Length>29)
                        {
                            d.JednostkaBanku = parametry[28];
                        }
                        else
                        {
                            d.JednostkaBanku = "-1";
                        }
                        if (parametry.Length > 30)
                        {
                            d.HkPominZeroweOprocentowanie = parametry[29].Equals("1");
                        }
                        else
                        {
                            d.HkPominZeroweOprocentowanie = false;
                        }
                        if (parametry.Length > 31)
                        {
                            d.Pesel8 = parametry[30].Equals("1");
                        }
                        else
                        {
                            d.Pesel8 = false;
                        }
                        // dtmp1 is first read as text to detect an empty value. Only when it is
                        // set is it read as a date, formatted dd.MM.yyyy and split on "." into
                        // day, month and year strings.
                        pole = reader.GetString(7);
                        if (!pole.Equals(""))
                        {
                            pole = reader.GetDateTime(7).ToString("dd.MM.yyyy");
                            string[] data1 = pole.Split(".");
                            d.SaldoNaKoniecDniaDzien = data1[0];
                            d.SaldoNaKoniecDniaMiesiac = data1[1];
                            d.SaldoNaKoniecDniaRok = data1[2];
                        }
                        else
                        {
                            d.SaldoNaKoniecDniaDzien = "";
                            d.SaldoNaKoniecDniaMiesiac = "";
                            d.SaldoNaKoniecDniaRok = "";
                        }
                        // The same empty check and split are applied to dtmp2, which fills the
                        // DataPAD fields.
                        pole = reader.GetString(10);
                        if (pole.Equals(""))
                        {
                            d.DataPADDzien = "";
                            d.DataPADMiesiac = "";
                            d.DataPADRok = "";
                        }
                        else
                        {
                            pole = reader.GetDateTime(10).ToString("dd.MM.yyyy");
                            string[] data1 = pole.Split(".");
                            d.DataPADDzien = data1[0];
                            d.DataPADMiesiac = data1[1];
                            d.DataPADRok = data1[2];
                        }
                        // And once more to dtmp3 for the Harmonogram fields.
                        pole = reader.GetString(11);
                        if (pole.Equals(""))
                        {
                            d.HarmonogramDzien = "";
                            d.HarmonogramMiesiac = "";
                            d.HarmonogramRok = "";
                        }
                        else
                        {
                            pole = reader.GetDateTime(11).ToString("dd.MM.yyyy");
                            string[] data1 = pole.Split(".");
                            d.HarmonogramDzien = data1[0];
                            d.HarmonogramMiesiac = data1[1];
                            d.HarmonogramRok = data1[2];
                        }


                    }
                }
                finally
                {
                    m.Close();
                }

            }
            catch (Exception x)
            {
                // Logged, and null is returned, so the caller cannot tell a failure from the cause
                // of one.
                _log.LogInformation(x.ToString());
                return null;
            }
            return d;

        }

        

      
        /// <summary>
        /// Deletes one JednostkiBanku row by id; no other table that refers to the unit is changed
        /// here.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania UsunPelnaJednostkeBanku([FromBody] PrzesylaneID dane)
        {
            WynikZapisania d = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };
          
            try
            {
                FbConnection m = new FbConnection(PolaczenieFB);
                m.Open();
                try
                {
                    FbCommand polecenie = new FbCommand("delete from JednostkiBanku where id=@id", m);
                    polecenie.Parameters.Add("@id", FbDbType.Integer);
                    polecenie.Parameters[0].Value = dane.Id;
                    polecenie.ExecuteNonQuery();
                }
                finally
                {
                    m.Close();
                }

                

            }
            catch (Exception x)
            {
                _log.LogInformation(x.ToString());
                d.Odpowiedz = "!";
                d.Wynik1 = x.ToString();
            }
            return d;
        }


        /// <summary>
        /// Deletes one uzytkownicy row, the table AccountController.Login reads at sign-in, so a
        /// later sign-in with that login gets 401.
        /// </summary>
        [Authorize]
        [HttpPost("[action]")]
        public WynikZapisania UsunUzytkownikaSystemu([FromBody] PrzesylaneID dane)
        {
            WynikZapisania d = new WynikZapisania() { Odpowiedz = "OK", Wynik1 = "", Wynik2 = "" };

            try
            {
                FbConnection m = new FbConnection(PolaczenieFB);
                m.Open();
                try
                {
                    FbCommand polecenie = new FbCommand("delete from uzytkownicy where id=@id", m);
                    polecenie.Parameters.Add("@id", FbDbType.Integer);
                    polecenie.Parameters[0].Value = dane.Id;
                    // A missing id deletes nothing and still reports "OK".
                    polecenie.ExecuteNonQuery();
                }
                finally
                {
                    m.Close();
                }



            }
            catch (Exception x)
            {
                _log.LogInformation(x.ToString());
                d.Odpowiedz = "!";
                d.Wynik1 = x.ToString();
            }
            return d;
        }

        #endregion



    }
}
