/*
 * Plain data types with no methods, nested as CRM_PelnaListaKlientow holding CRM_PelnyKlient
 * items, each with ZgodaKlienta items and a KontaKlientaCRM of four KontoKlientaCRM lists. Their
 * only behavior is in initializers: every list and nested object starts as an empty instance, and
 * CRM_ParametryPobraniaKlientow gives IlePobracWPaczce a default of 100. KlientCRM repeats the
 * properties of CRM_PelnyKlient without the KontaKlienta member.
 */
using System.Collections.Generic;

namespace DaldeZo.Wspolne
{
    /// <summary>
    /// One entry of the account lists below; numeric members default to 0 and strings to null when
    /// not set.
    /// </summary>
    public class KontoKlientaCRM
    {
        public long IdKontaDefbank { get; set; }
        public string Nrb { get; set; }
        public string Waluta { get; set; }
        public string Opis { get; set; }
        public bool Czynne { get; set; }
        public double Saldo { get; set; }
        public string DataOtwarcia { get; set; }
        public string DataZamkniecia { get; set; }
        public string Powiazanie { get; set; }
        public long Idkwd { get; set; }
        public long TypPowiazania { get; set; }
        public long TypKonta { get; set; }
        public string SzablonKonta { get; set; }
    }

    /// <summary>
    /// The four lists start empty and are independent: adding an item to one does not place it in
    /// WszystkieKonta or any other list, so whoever fills them keeps them consistent.
    /// </summary>
    public class KontaKlientaCRM
    {
        public List<KontoKlientaCRM> WszystkieKonta { get; set; } = new List<KontoKlientaCRM>();
        
        public List<KontoKlientaCRM> KontaRB { get; set; } = new List<KontoKlientaCRM>();
        public List<KontoKlientaCRM> KontaDep { get; set; } = new List<KontoKlientaCRM>();
        public List<KontoKlientaCRM> KontaKr { get; set; } = new List<KontoKlientaCRM>();
    }

    public class CRM_ParametryPobraniaKlientow
    {
        public long WiekszyOdIDKWD { get; set; }
        public bool PobierzWszystkich { get; set; }
        public long TylkoIDKWD { get; set; }
        public bool PobierzZgody { get; set; }
        public bool PobierzKonta { get; set; }
        /// <summary>
        /// Callers that never set it get 100; the other members default to 0 and false.
        /// </summary>
        public long IlePobracWPaczce { get; set; } = 100;
    }

    /// <summary>
    /// Besides the items, holds counters and a last identifier as plain values; nothing here checks
    /// that IloscKlientowWTejPaczce equals Klienci.Count.
    /// </summary>
    public class CRM_PelnaListaKlientow
    {
        public List<CRM_PelnyKlient> Klienci { get; set; } = new List<CRM_PelnyKlient>();
        public long OstatniIDKlientaWDefbank { get; set; }
        public long LacznaIloscKlientow { get; set; }
        public long IloscKlientowWTejPaczce { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null, so it can be appended to or shown without a
        /// null check.
        /// </summary>
        public string OpisFiltru { get; set; } = "";
    }

    /// <summary>
    /// Same properties as KlientCRM plus KontaKlienta; a member added to one is not reflected in
    /// the other, as neither converts to the other here.
    /// </summary>
    public class CRM_PelnyKlient
    {
        public long ID { get; set; }
        public long IdklientaWDefbank { get; set; }
        public long Modulo { get; set; }
        public string PelnaNazwa { get; set; }
        public string Nazwa { get; set; }
        public string JednostkaBanku { get; set; }
        public string Pesel { get; set; }
        public string NIP { get; set; }
        public string TelefonDomowy { get; set; }
        public string TelefonPraca { get; set; }
        public string TelefonKomorka { get; set; }
        public string EmailKartoteka { get; set; }
        public string TypKlienta { get; set; }
        public string FormaPrawna { get; set; }
        public string HasloJawne { get; set; }
        public string AdresZamieszkania { get; set; }
        public string AdresKorespondencja { get; set; }
        public string FormatkaKlienta { get; set; }
        public string OpisFormatkiKlienta { get; set; }
        public string JednostkaBankuID { get; set; }
        public string NazwaOsobyProwadzacej { get; set; }
        public bool CzyOsobaProwadzaca { get; set; }
        public bool MaDostepWWW { get; set; }
        public long IdOsobyProwadzacej { get; set; }
        public long IdJednostkiBanku { get; set; }
        public bool MaAktywnyRachunek { get; set; }
        public string AdkMiejscowosc { get; set; }
        /// <summary>
        /// Initialized so a new instance always has a list and an account holder to add to;
        /// assigning null through the setters is still possible.
        /// </summary>
        public List<ZgodaKlienta> ZgodyKlienta { get; set; } = new List<ZgodaKlienta>();
        public KontaKlientaCRM KontaKlienta { get; set; } = new KontaKlientaCRM();
        public string NumerDO { get; set; }
        public string WystawcaDO { get; set; }
        public string DataDWO { get; set; }
    }

    /// <summary>
    /// Mirror of CRM_PelnyKlient without the nested accounts, so it carries only the consent list.
    /// </summary>
    public class KlientCRM
    {
        public long ID { get; set; }
        public long IdklientaWDefbank { get; set; }
        public long Modulo { get; set; }
        public string PelnaNazwa { get; set; }
        public string Nazwa { get; set; }
        public string JednostkaBanku { get; set; }
        public string Pesel { get; set; }
        public string NIP { get; set; }
        public string TelefonDomowy { get; set; }
        public string TelefonPraca { get; set; }
        public string TelefonKomorka { get; set; }
        public string EmailKartoteka { get; set; }
        public string TypKlienta { get; set; }
        public string FormaPrawna { get; set; }
        public string HasloJawne { get; set; }
        public string AdresZamieszkania { get; set; }
        public string AdresKorespondencja { get; set; }
        public string FormatkaKlienta { get; set; }
        public string OpisFormatkiKlienta { get; set; }
        public string JednostkaBankuID { get; set; }
        public string NazwaOsobyProwadzacej { get; set; }
        public bool CzyOsobaProwadzaca { get; set; }
        public bool MaDostepWWW { get; set; }
        public long IdOsobyProwadzacej { get; set; }
        public long IdJednostkiBanku { get; set; }
        public bool MaAktywnyRachunek { get; set; }
        public string AdkMiejscowosc { get; set; }
        public List<ZgodaKlienta> ZgodyKlienta { get; set; } = new List<ZgodaKlienta>();
        public string NumerDO { get; set; }
        public string WystawcaDO { get; set; }
        public string DataDWO { get; set; }
    }
}
