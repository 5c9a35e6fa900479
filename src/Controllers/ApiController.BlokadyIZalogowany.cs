/*
 * Read endpoints and small writes of ApiController for STIR blocks (the stir20_* tables),
 * statement read confirmation, contract representatives, a PAD download task and the signed-in
 * user's data. Most database methods open their own Firebird connection from PolaczenieFB and
 * close it in finally. On any exception they log it and return null, or an error WynikZapisania,
 * instead of throwing. The block readers nest queries on one open connection: headers, then the
 * blocks of each header, then the accounts of each block. DajDaneZalogowanegoUzytkownika turns the
 * claims written by AccountController.Login into permission flags, and Administrator forces every
 * flag true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using FirebirdSql.Data.FirebirdClient;
using System.Security.Cryptography;
using Novell.Directory.Ldap;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using System.Net.Sockets;
using Microsoft.Extensions.Configuration;
using System.Linq.Expressions;
using DaldeZo.Wspolne;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Http.Features;


namespace DaldeZo.Controllers
{
    public partial class ApiController : Controller
    {
        //żądanie o listę blokad naliczanych przez STIR
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public IEnumerable<BlokadaSTIR> DajListeBlokad(string id, string data)
        {
            // Builds one BlokadaSTIR per stir20_naglowki row, newest id first. With id "-1" or
            // "-2" it lists all headers; any other id selects that single header. With "-1" the
            // block and account queries are skipped, so each header comes back with an empty
            // ListaBlokad and Aktywna false. The data route segment is not read by this method.
            List<BlokadaSTIR> wynik = new List<BlokadaSTIR>();
            string sql = "";
            try
            {
                FbConnection conn = new FbConnection(PolaczenieFB);
                conn.Open();
                //logika biznesowa
                try{
                    // "-1" and "-2" choose the same header query; they differ only in whether
                    // blocks are loaded below.
                    if (id.Equals("-1")|| id.Equals("-2")) 
                    {
                          sql = "select id, modulo, id_ref, cast(Nazwa as varchar(200) character set UTF8), nip from stir20_naglowki ";
                    }else{        
                          sql = "select id, modulo, id_ref, cast(Nazwa as varchar(200) character set UTF8), nip from stir20_naglowki where id=@id";
                    }
                    // The order clause is appended after either branch, so both forms return
                    // headers by descending id.
                    sql += " order by id desc";
                    FbCommand cmd = new FbCommand(sql, conn);
                    if (!(id.Equals("-1")|| id.Equals("-2")))
                    {
                        // Bound only for a single header, because the all-headers text has no @id
                        // placeholder.
                        cmd.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    }
                    FbDataReader reader = cmd.ExecuteReader();
                    while(reader.Read()){
                        //blokady
                        List<BlokadaKlienta> listaBlokadKl = new List<BlokadaKlienta>();
                        // Blocks are loaded for every id except "-1", which includes "-2" and
                        // single-header requests.
                        if (!id.Equals("-1")) // dla zduplikowanych blokad
                        {
                            // The select order is the index order used by the BlokadaKlienta
                            // mapping below, from 0 (id) to 21 (czyUS). DajListeBlokadKlienta
                            // repeats the same list and mapping, so a column change has to be made
                            // in both places.
                            sql = "select id, id_naglowka, rodzaj, kwota, waluta, data_rej, data_obow, data_zamk,  cast(organ as varchar(200) character set utf8), data_ost_zmiany, cast(sygnatura_post as varchar(200) character set utf8), cast(organ_egzekucyjny as varchar(200) character set utf8), kwota_stala, kwota_podlegajaca_naliczeniu_od, dotychczasowe_odsetki,procent_lub_kwota, wartosc_procent_lub_kwota, aktywna, Zabezpieczenie, OSTATNIERAPORTOWANIEZADZIEN, KWOTAOSTATNIEGORAPORTOWANIA, czyUS from stir20_blokady where id_naglowka=@id_naglowka order by id desc";
                            FbCommand cmd1 = new FbCommand(sql, conn);
                            // This second reader runs while the header reader is still open on the
                            // same connection. A header id that does not parse as long throws and
                            // ends the whole request with null.
                            cmd1.Parameters.Add("@id_naglowka", FbDbType.BigInt).Value = long.Parse(reader.GetValue(0).ToString());
                            FbDataReader reader1 = cmd1.ExecuteReader();
                            listaBlokadKl.Clear();
                            while(reader1.Read()){
                                //dane konta blokady
                                List<KontoDanejBlokady> listaKont = new List<KontoDanejBlokady>();
                                listaKont.Clear();
                                sql = "select id, (cast(konto as varchar(50) character set UTF8)), id_konta_defbank, id_naglowka from STIR20_Konta where ID_Naglowka=@IDNaglowka";
                                FbCommand cmd3 = new FbCommand(sql, conn);
                                // Accounts are matched by the block's own id (reader1 column 0)
                                // against STIR20_Konta.ID_Naglowka, not by the header id.
                                cmd3.Parameters.Add("@IDNaglowka", FbDbType.BigInt).Value = long.Parse(reader1.GetValue(0).ToString());
                                FbDataReader reader3 = cmd3.ExecuteReader();
                                while(reader3.Read()){
                                    // Account numbers pass through WyswietlNRB before they are
                                    // returned; the other fields are raw column text.
                                    listaKont.Add(new KontoDanejBlokady{
                                        Id=reader3.GetValue(0).ToString(),
                                        Konto=WyswietlNRB(reader3.GetValue(1).ToString()),
                                        Id_konta_defbank=reader3.GetValue(2).ToString(),
                                        Id_naglowka=reader3.GetValue(3).ToString()
                                    });
                                }
                                listaBlokadKl.Add(new BlokadaKlienta {
                                    Id=reader1.GetValue(0).ToString(),
                                    Id_naglowka=reader1.GetValue(1).ToString(),
                                    Rodzaj=reader1.GetValue(2).ToString(),
                                    Kwota=Convert.ToDouble(reader1.GetValue(3).ToString()).ToString("0.00"),
                                    Waluta=reader1.GetValue(4).ToString(),
                                    Data_rej=reader1.GetValue(5).ToString(),
                                    Data_obow=reader1.GetValue(6).ToString(),
                                    Data_zamk=reader1.GetValue(7).ToString(),
                                    Organ=reader1.GetValue(8).ToString(),
                                    Data_ost_zmiany=reader1.GetValue(9).ToString(),
                                    Sygnatura_post=reader1.GetValue(10).ToString(),
                                    Organ_egzekucyjny=reader1.GetValue(11).ToString(),
                                    Kwota_stala=Convert.ToDouble(reader1.GetValue(12).ToString()).ToString("0.00"),
                                    Kwota_podlegajaca_nalicz_ods=Convert.ToDouble(reader1.GetValue(13).ToString()).ToString("0.00"),
                                    Dotychczasowe_odsetki=Convert.ToDouble(reader1.GetValue(14).ToString()).ToString("0.00"),
                                    Procent_lub_kwota=reader1.GetValue(15).ToString(),
                                    Wartosc_procent_lub_kwota=Convert.ToDouble(reader1.GetValue(16).ToString()).ToString("0.00"),
                                    Aktywna=reader1.GetValue(17).ToString().Equals("1"),
                                    Zabezpieczenie=reader1.GetValue(18).ToString(),
                                    ListaKont=listaKont,
                                    OstatnieRaportowanieZaDzien=reader1.GetDateTime(19).ToString("dd.MM.yyyy"),
                                    KwotaOstatniegoRaportowania=Convert.ToDouble(reader1.GetValue(20).ToString()).ToString("0.00"),
                                    CzyUS=reader1.GetInt64(21).Equals(1)
                                });
                            }
                        }
                        // A header counts as active when at least one of its blocks is active;
                        // with no blocks loaded it is false.
                        wynik.Add(new BlokadaSTIR{
                            Id=reader.GetValue(0).ToString(),
                            Modulo=reader.GetValue(1).ToString(),
                            Id_ref=reader.GetValue(2).ToString(),
                            Nazwa=reader.GetValue(3).ToString(),
                            Nip=reader.GetValue(4).ToString(),
                            Aktywna=listaBlokadKl.Exists(b => b.Aktywna),
                            ListaBlokad=listaBlokadKl
                        });
                    }
                }finally
                {
                    // Runs whether the queries succeed or throw, so the connection is closed
                    // before the catch logs.
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged at Information level, and the caller receives null rather than
                // an error status.
                _log.LogInformation(ex.ToString());
                return null;

            }
            return wynik.AsEnumerable();
        }

        //żądanie o listę kont dla wskazanej blokady
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public IEnumerable<KontoDanejBlokady> DajListeKontBlokady(string id, string data)
        {
            // Returns the STIR20_Konta rows whose ID_Naglowka equals id, with account numbers
            // formatted by WyswietlNRB. Here id goes through long.Parse, so a non-numeric id
            // throws FormatException and the result is null. The data segment is not read.
            List<KontoDanejBlokady> wynik = new List<KontoDanejBlokady>();
            string sql = "";
            try
            {
                FbConnection conn = new FbConnection(PolaczenieFB);
                conn.Open();
                //logika biznesowa
                try{
                    //dane konta blokady
                    sql = "select id, (cast(konto as varchar(50) character set UTF8)), id_konta_defbank, id_naglowka from STIR20_Konta where ID_Naglowka=@IDNaglowka";
                    FbCommand cmd1 = new FbCommand(sql, conn);
                    cmd1.Parameters.Add("@IDNaglowka", FbDbType.BigInt).Value = long.Parse(id);
                    FbDataReader reader1 = cmd1.ExecuteReader();
                    while(reader1.Read()){
                        wynik.Add(new KontoDanejBlokady{
                                        Id=reader1.GetValue(0).ToString(),
                                        Konto=WyswietlNRB(reader1.GetValue(1).ToString()),
                                        Id_konta_defbank=reader1.GetValue(2).ToString(),
                                        Id_naglowka=reader1.GetValue(3).ToString()
                        });
                    }
                }finally
                {
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                return null;

            }
            return wynik.AsEnumerable();
        }        
        
        //żądanie o listę blokad finansowych danego klienta
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public IEnumerable<BlokadaKlienta> DajListeBlokadKlienta(string id, string data)
        {
            // Returns the blocks stored under one header id, newest first, each with its accounts.
            // It maps the same 22 columns as DajListeBlokad, but Data_rej, Data_obow, Data_zamk
            // and Data_ost_zmiany are read with GetDateTime and formatted dd.MM.yyyy, so a NULL in
            // any of them makes the whole result null.
            List<BlokadaKlienta> wynik = new List<BlokadaKlienta>();
            string sql = "";
            try
            {
                FbConnection conn = new FbConnection(PolaczenieFB);
                conn.Open();
                //logika biznesowa
                try{
                    sql = "select id, id_naglowka, rodzaj, kwota, waluta, data_rej, data_obow, data_zamk,  cast(organ as varchar(200) character set utf8), data_ost_zmiany, cast(sygnatura_post as varchar(200) character set utf8), cast(organ_egzekucyjny as varchar(200) character set utf8), kwota_stala, kwota_podlegajaca_naliczeniu_od, dotychczasowe_odsetki,procent_lub_kwota, wartosc_procent_lub_kwota, aktywna, Zabezpieczenie, OSTATNIERAPORTOWANIEZADZIEN, KWOTAOSTATNIEGORAPORTOWANIA, czyUS from stir20_blokady where id_naglowka=@id_naglowka order by id desc";
                    FbCommand cmd1 = new FbCommand(sql, conn);
                    // The id string is bound directly; unlike DajListeKontBlokady, it is not
                    // parsed first.
                    cmd1.Parameters.Add("@id_naglowka", FbDbType.BigInt).Value = id;
                    FbDataReader reader1 = cmd1.ExecuteReader();
                    while(reader1.Read()){
                        //dane konta blokady
                        sql = "select id, (cast(konto as varchar(50) character set UTF8)), id_konta_defbank, id_naglowka from STIR20_Konta where ID_Naglowka=@IDNaglowka";
                        FbCommand cmd = new FbCommand(sql, conn);
                        // As in DajListeBlokad, accounts are keyed by the block id (column 0), not
                        // by the header id.
                        cmd.Parameters.Add("@IDNaglowka", FbDbType.BigInt).Value = long.Parse(reader1.GetValue(0).ToString());
                        FbDataReader reader = cmd.ExecuteReader();
                        // A new list is created for each block, so the blocks never share account
                        // lists.
                        List<KontoDanejBlokady> listaKont = new List<KontoDanejBlokady>();
                        while(reader.Read()){
                            listaKont.Add(new KontoDanejBlokady{
                                Id=reader.GetValue(0).ToString(),
                                Konto=WyswietlNRB(reader.GetValue(1).ToString()),
                                Id_konta_defbank=reader.GetValue(2).ToString(),
                                Id_naglowka=reader.GetValue(3).ToString()
                            });
                        }
                        wynik.Add(new BlokadaKlienta {
                            Id=reader1.GetValue(0).ToString(),
                            Id_naglowka=reader1.GetValue(1).ToString(),
                            Rodzaj=reader1.GetValue(2).ToString(),
                            Kwota=Convert.ToDouble(reader1.GetValue(3).ToString()).ToString("0.00"),
                            Waluta=reader1.GetValue(4).ToString(),
                            Data_rej=reader1.GetDateTime(5).ToString("dd.MM.yyyy"),
                            Data_obow=reader1.GetDateTime(6).ToString("dd.MM.yyyy"),
                            Data_zamk=reader1.GetDateTime(7).ToString("dd.MM.yyyy"),
                            Organ=reader1.GetValue(8).ToString(),
                            Data_ost_zmiany=reader1.GetDateTime(9).ToString("dd.MM.yyyy"),
                            Sygnatura_post=reader1.GetValue(10).ToString(),
                            Organ_egzekucyjny=reader1.GetValue(11).ToString(),
                            Kwota_stala=Convert.ToDouble(reader1.GetValue(12).ToString()).ToString("0.00"),
                            Kwota_podlegajaca_nalicz_ods=Convert.ToDouble(reader1.GetValue(13).ToString()).ToString("0.00"),
                            Dotychczasowe_odsetki=Convert.ToDouble(reader1.GetValue(14).ToString()).ToString("0.00"),
                            Procent_lub_kwota=reader1.GetValue(15).ToString(),
                            Wartosc_procent_lub_kwota=Convert.ToDouble(reader1.GetValue(16).ToString()).ToString("0.00"),
                            Aktywna=reader1.GetValue(17).ToString().Equals("1"),
                            Zabezpieczenie=reader1.GetValue(18).ToString(),
                            ListaKont=listaKont,
                            OstatnieRaportowanieZaDzien=reader1.GetDateTime(19).ToString("dd.MM.yyyy"),
                            KwotaOstatniegoRaportowania=Convert.ToDouble(reader1.GetValue(20).ToString()).ToString("0.00"), 
                            CzyUS=reader1.GetInt64(21).Equals(1)
                        });
                    }
                }finally
                {
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                return null;

            }
            return wynik.AsEnumerable();
        }

        //dane do emaila kont śródrocznych
        [Authorize]
        [HttpGet("[action]/{data}")]
        public ParametryEmailKS DajParametryEmailKS()
        {
            // Builds the mid-year account e-mail settings from three database parameters read
            // through OdczytajParametrBazy. The route has a data segment, but the method takes no
            // arguments.
            ParametryEmailKS DoWyslania = new ParametryEmailKS();
            try
            {
                DoWyslania.Tytul = OdczytajParametrBazy("EmailKSTytul");
                DoWyslania.Tresc = OdczytajParametrBazy("EmailKSTresc");
                // Signing is enabled only when the stored value is exactly "1"; any other text
                // turns it off.
                if (OdczytajParametrBazy("EmailKSPodpisujCert").Equals("1"))
                {
                    DoWyslania.PodpisujCertyfikatem = true;
                }
                else
                {
                    DoWyslania.PodpisujCertyfikatem = false;
                }

            }
            catch (Exception ex)
            {
                // A failed parameter read returns null instead of a partly filled object.
                _log.LogInformation(ex.ToString());
                return null;

            }
            return DoWyslania;
        }

        //żądanie danych zalogowanego użytkownika
        [Authorize]
        [HttpGet("[action]/{data}")]
        public PelneDaneUzytkownika DajDaneZalogowanegoUzytkownika()
        {
            // Every claim read here is written by AccountController.Login. FindFirst returns null
            // for a missing claim, so .Value would throw, and this method has no catch.
            PelneDaneUzytkownika wynik = new PelneDaneUzytkownika
            {
                Imie = this.User.FindFirst(ClaimTypes.GivenName).Value,
                Nazwisko = this.User.FindFirst(ClaimTypes.Surname).Value,
                Login = this.User.FindFirst("Login").Value,
                Administrator = this.User.FindFirst("Administrator").Value.Equals("1"),
                NazwaRoli = this.User.FindFirst("NazwaRoli").Value
            };
            // Copied from the controller's TylkoSTIR, not from the user's claims.
            wynik.TylkoSTIR = TylkoSTIR;
            // Empty for local accounts, because Login gives them an empty SID.
            wynik.Sid = this.User.FindFirst("SID").Value;
            //uprawnienia głowne
            if (wynik.Administrator)
            {
                wynik.Ks = true;
                wynik.Ks_1 = true;
                wynik.Ks_2 = true;
            }
            else
            {
                wynik.Ks = this.User.FindFirst("Ks").Value.Equals("1");
                wynik.Ks_1 = this.User.FindFirst("Ks_1").Value.Equals("1");
                wynik.Ks_2 = this.User.FindFirst("Ks_2").Value.Equals("1");
            }
            if (wynik.Administrator)
            {
                wynik.Ow = true;
                wynik.Ow_1 = true;
                wynik.Ow_2 = true;
                wynik.Ow_3 = true;
            }
            else
            {
                wynik.Ow = this.User.FindFirst("Ow").Value.Equals("1");
                wynik.Ow_1 = this.User.FindFirst("Ow_1").Value.Equals("1");
                wynik.Ow_2 = this.User.FindFirst("Ow_2").Value.Equals("1");
                wynik.Ow_3 = this.User.FindFirst("Ow_3").Value.Equals("1");
            }
            if (wynik.Administrator)
            {
                wynik.A = true;
                wynik.A_1 = true;
                wynik.A_2 = true;
                wynik.A_3 = true;
            }
            else
            {
                wynik.A = this.User.FindFirst("A").Value.Equals("1");
                wynik.A_1 = this.User.FindFirst("A_1").Value.Equals("1");
                wynik.A_2 = this.User.FindFirst("A_2").Value.Equals("1");
                wynik.A_3= this.User.FindFirst("A_3").Value.Equals("1");
            }
            if (wynik.Administrator)
            {
                wynik.U = true;
                wynik.U_1 = true;
                wynik.U_2 = true;
                wynik.U_3 = true;
                wynik.U_4 = true;
                wynik.U_5 = true;
                wynik.U_6 = true;
            }
            else
            {
                wynik.U = this.User.FindFirst("U").Value.Equals("1");
                wynik.U_1 = this.User.FindFirst("U_1").Value.Equals("1");
                wynik.U_2 = this.User.FindFirst("U_2").Value.Equals("1");
                wynik.U_3 = this.User.FindFirst("U_3").Value.Equals("1");
                wynik.U_4 = this.User.FindFirst("U_4").Value.Equals("1");
                wynik.U_5 = this.User.FindFirst("U_5").Value.Equals("1");
                wynik.U_6 = this.User.FindFirst("U_6").Value.Equals("1");
            }
            if (wynik.Administrator)
            {
                wynik.Bs = true;
                wynik.Bs_1 = true;
                wynik.Bs_2 = true;
                wynik.Bs_3 = true;
            }
            else
            {
                // Property names differ in case from claim names (Bs from "BS", Crm_a from
                // "CRM_A"), so these strings must match Uprawnienia in AccountController exactly.
                wynik.Bs = this.User.FindFirst("BS").Value.Equals("1");
                wynik.Bs_1 = this.User.FindFirst("BS_1").Value.Equals("1");
                wynik.Bs_2 = this.User.FindFirst("BS_2").Value.Equals("1");
                wynik.Bs_3 = this.User.FindFirst("BS_3").Value.Equals("1");
            }
            if (wynik.Administrator)
            {
                wynik.Crm = true;
                wynik.Crm_a = true;
                wynik.Crm_1 = true;
                wynik.Crm_2 = true;
                wynik.Crm_3 = true;
                wynik.Crm_4 = true;
                wynik.Crm_5 = true;
            }
            else
            {
                wynik.Crm = this.User.FindFirst("CRM").Value.Equals("1");
                wynik.Crm_a = this.User.FindFirst("CRM_A").Value.Equals("1");
                wynik.Crm_1 = this.User.FindFirst("CRM_1").Value.Equals("1");
                wynik.Crm_2 = this.User.FindFirst("CRM_2").Value.Equals("1");
                wynik.Crm_3 = this.User.FindFirst("CRM_3").Value.Equals("1");
                wynik.Crm_4 = this.User.FindFirst("CRM_4").Value.Equals("1");
                wynik.Crm_5 = this.User.FindFirst("CRM_5").Value.Equals("1");
            }
            if (wynik.Administrator)
            {
                wynik.Rs = true;
                wynik.Rs_1 = true;
                wynik.Rs_2 = true;
                wynik.Rs_3 = true;
            }
            else
            {
                wynik.Rs = this.User.FindFirst("RS").Value.Equals("1");
                wynik.Rs_1 = this.User.FindFirst("RS_1").Value.Equals("1");
                wynik.Rs_2 = this.User.FindFirst("RS_2").Value.Equals("1");
                wynik.Rs_3 = this.User.FindFirst("RS_3").Value.Equals("1");
            }
            // Sends back one flag for each of the 33 permission names.
            return wynik;
        }

        //potwierdzenie odczytania wyciągu
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public IActionResult PotwierdzOdczytanieWyciagu(string id, string data)
        {
            using FbConnection conn = new FbConnection(PolaczenieFB);
            // Marks one generated statement as read by setting odczytane to 1. There is no catch,
            // so a database error propagates. "Ok" is returned even when no row has that id.
            conn.Open();
            FbCommand cmd = new FbCommand("update wyciagi_wygenerowane set odczytane=1 where id=@id", conn);
            cmd.Parameters.Add("@id", FbDbType.BigInt).Value = id;
            cmd.ExecuteNonQuery();
            conn.Close();
            return Content("Ok");
        }

        //żądanie o listę reprezentantów danego klienta
        [Authorize]
        [HttpGet("[action]/{id}/{data}")]
        public IEnumerable<KlienciUmowy> DajKlientowUmowy(string id, string data)
        {
            // Lists klienci_inni rows under the parent task id, leaving out rows where Poreczyciel
            // or Pomoc_TypKlienta is not 0. Because of the left join, a client with no TypFormatki
            // match is kept, and its TypKlienta is empty.
            List<KlienciUmowy> wynik = new List<KlienciUmowy>();
            try
            {
                FbConnection conn = new FbConnection(PolaczenieFB);
                conn.Open();
                //logika biznesowa
                try{
                    FbCommand cmd = new FbCommand("select klienci_inni.id, cast(klienci_inni.PelnaNazwa as varchar(200) character set UTF8),  TypFormatki.opis from klienci_inni left join TypFormatki on Klienci_Inni.typformatki=TypFormatki.nr  where klienci_inni.idzadanianadrzednego=@id and Poreczyciel=0 and Pomoc_TypKlienta=0", conn);
                    cmd.Parameters.Add("@id", FbDbType.BigInt).Value = id;
                    FbDataReader reader = cmd.ExecuteReader();
                    while(reader.Read()){
                        // Every row starts with Zaznaczony false; nothing here marks a row as
                        // selected.
                        wynik.Add(new KlienciUmowy{
                            Id=reader.GetValue(0).ToString(),
                            PelnaNazwa=reader.GetValue(1).ToString(),
                            TypKlienta=reader.GetValue(2).ToString(),
                            Zaznaczony=false
                        });
                    }
                }finally
                {
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                return null;

            }
            return wynik.AsEnumerable();
        }

        //zadanie pobrania PAD
        [Authorize]
        [HttpGet("[action]/{idZadania}/{data}")]
        public WynikZapisania PobierzPlikPAD(string idZadania, string data)
        {
            // Does not download anything itself: it inserts a Wyciagi_Zadania row of TypZadania
            // 353 with the status text "Czekam na uruchomienie" and returns the new row id in
            // Wynik1. Wynik2 is never set.
            WynikZapisania wynik = new WynikZapisania
            {
                Odpowiedz = "OK",
                Wynik1 = "",
                Wynik2 = ""
            };
            try
            {
                FbConnection conn = new FbConnection(PolaczenieFB);
                conn.Open();
                //logika biznesowa
                try
                {
                    FbCommand cmd = new FbCommand("insert into Wyciagi_Zadania (TypZadania,Opis,OpisZadania,stmp,KtoWpisal,stmp1) values (@TypZadania,cast(@Opis as varchar(500) character set UTF8),cast(@OpisZadania as varchar(500) character set utf8), cast(@stmp as varchar(100) character set utf8),cast(@KtoWpisal as varchar(50) character set utf8),@stmp1 ) returning id", conn);
                    cmd.Parameters.Add("@TypZadania", FbDbType.Integer).Value = "353";
                    cmd.Parameters.Add("@Opis", FbDbType.Text).Value = "Czekam na uruchomienie";
                    // idZadania is stored twice: inside the readable OpisZadania and alone in
                    // stmp.
                    cmd.Parameters.Add("@OpisZadania", FbDbType.Text).Value = "Pobierz plik PAD o ID " + idZadania;
                    cmd.Parameters.Add("@stmp", FbDbType.Text).Value = idZadania;
                    // The caller's login and remote IP are kept with the task, so the row shows
                    // who queued it.
                    cmd.Parameters.Add("@KtoWpisal", FbDbType.Text).Value = this.User.FindFirst("Login").Value;
                    cmd.Parameters.Add("@stmp1", FbDbType.Text).Value = this.HttpContext.Connection.RemoteIpAddress;

                    //nowa wartosc id
                    FbParameter parID = new FbParameter("id", FbDbType.BigInt)
                    {
                        Direction = System.Data.ParameterDirection.Output
                    };
                    // The id from the returning clause is read back through this output parameter
                    // after ExecuteNonQuery.
                    cmd.Parameters.Add(parID);
                    cmd.ExecuteNonQuery();
                    wynik.Wynik1 = parID.Value.ToString();
                    _log.LogInformation("Nadany ID: " + parID.Value.ToString());

                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                _log.LogInformation(ex.ToString());
                // On failure Odpowiedz becomes "!" and Wynik1 carries the full exception text
                // instead of an id.
                wynik.Odpowiedz = "!";
                wynik.Wynik1 = ex.ToString();
            }
            return wynik;
        }

    }
}
