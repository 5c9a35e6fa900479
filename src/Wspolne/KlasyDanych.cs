/*
 * Plain data-holder classes with no methods, spread over several blocks of the same
 * DaldeZo.Wspolne namespace; they only carry values between other parts of the program. Most
 * members are auto-properties, and dates, counts and many on/off options are held as strings, so
 * any parsing or validation happens wherever the values are read. A few members have initializers
 * (empty strings, DateTime.MinValue, empty lists, a new JedenPlik_New), so those start non-null on
 * a new instance while the rest start as null, zero or false.
 */
using DaldeZo.Wspolne;
using System;
using System.Collections.Generic;

namespace DaldeZo.Wspolne
{

    /// <summary>
    /// DataGeneracji is a string rather than a DateTime, so no date format is enforced here.
    /// </summary>
    public class ListaPAD
    {
        public string Id { get; set; }
        public string NazwaPliku { get; set; }
        public string DataGeneracji { get; set; }
    }
    public class DefinicjaUmowy
    {
        public string Id { get; set; }
        public string Nazwa { get; set; }
        public long TypUmowy { get; set; }
        /// <summary>
        /// ListaPytan is a public field, not a property, and starts as an empty list, so code can
        /// add items to a new DefinicjaUmowy without a null check.
        /// </summary>
        public List<PytanieUmowy> ListaPytan = new List<PytanieUmowy>();
    }

    public class DodatkowyWzornikiDoUmowy
    {
        public string IdWzornika { get; set; }

        public bool Sprawdzilem { get; set; }

        /// <summary>
        /// Unlike ListaPytan, ListaOdpowiedzi has no initializer and is null on a new instance
        /// until a caller assigns a list.
        /// </summary>
        public List<Odpowiedz> ListaOdpowiedzi { get; set; }


    }

}

namespace DaldeZo.Wspolne
{
    /// <summary>
    /// The _Tak_ and _Nie_ variants each have their own IDPisma and TrescS properties, and
    /// TypPytania is a free string, so nothing in this class ties which properties are filled to
    /// the value of TypPytania.
    /// </summary>
    public class PytanieUmowy
    {
        public string IdWzornika { get; set; }
        public string IdPozycji { get; set; }
        public string TypPytania { get; set; }
        public string PytanieTakNie_Tresc { get; set; }
        public string PytanieTakNie_Tak_IDPisma { get; set; }
        public string PytanieTakNie_Nie_IDPisma { get; set; }
        public string DomyslnaOdpowiedz_TakNie { get; set; }
        public string DomyslnaOdpowiedz_Tresc { get; set; }
        /// <summary>
        /// IleLiniiOdpowiedzi is text; a reader expecting a number must parse it and handle null or
        /// empty input.
        /// </summary>
        public string IleLiniiOdpowiedzi { get; set; }
        public string PytanieTakNie_Tak_TrescS { get; set; }
        public string PytanieTakNie_Nie_TrescS { get; set; }

        /// <summary>
        /// Starts as an empty list, so an instance with no choices has a zero-length list rather
        /// than null.
        /// </summary>
        public List<PytanieUmowyWybor> WyboryOdpowiedzi = new List<PytanieUmowyWybor>();
    }
    public class PytanieUmowyWybor
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string TrescDoUmowy { get; set; }
    }
}
namespace DaldeZo.Wspolne
{
    public class ParametryEmailKS
    {
        public string Tytul { get; set; }
        public string Tresc { get; set; }
        public bool PodpisujCertyfikatem { get; set; }
    }
}

namespace DaldeZo.Wspolne
{
    /// <summary>
    /// Every bool starts false, including Wczytalem, so a fresh instance has all flags cleared
    /// until filled in. Uprawnienia and Jednostki are kept as single strings next to the bool
    /// flags, and nothing here keeps the strings and flags consistent.
    /// </summary>
    public class PelneDaneUzytkownika
    {
        public bool Wczytalem { get; set; }
        public string Login { get; set; }
        public string Imie { get; set; }
        public string Nazwisko { get; set; }
        public bool Administrator { get; set; }
        public string Uprawnienia { get; set; }
        public string Jednostki { get; set; }
        public bool Ks { get; set; }
        public bool Ks_1 { get; set; }
        public bool Ks_2 { get; set; }
        public bool Ow { get; set; }
        public bool Ow_1 { get; set; }
        public bool Ow_2 { get; set; }
        public bool Ow_3 { get; set; }
        public bool A { get; set; }
        public bool A_1 { get; set; }
        public bool A_2 { get; set; }
        public bool A_3 { get; set; }
        public bool U { get; set; }
        public bool U_1 { get; set; }
        public bool U_2 { get; set; }
        public bool U_3 { get; set; }
        public bool U_4 { get; set; }
        public bool U_5 { get; set; }
        public bool U_6 { get; set; }
        public bool Bs { get; set; }
        public bool Bs_1 { get; set; }
        public bool Bs_2 { get; set; }
        public bool Bs_3 { get; set; }
        public string NazwaRoli { get; set; }
        public bool Rs { get; set; }
        public bool Rs_1 { get; set; }
        public bool Rs_2 { get; set; }
        public bool Rs_3 { get; set; }

        public bool Crm { get; set; }
        public bool Crm_a { get; set; }
        public bool Crm_1 { get; set; }
        public bool Crm_2 { get; set; }
        public bool Crm_3 { get; set; }
        public bool Crm_4 { get; set; }
        public bool Crm_5 { get; set; }

        public bool TylkoSTIR { get; set; }

        public string Sid { get; set; }
    }
    /// <summary>
    /// JestKopiowanieKonta starts false and all the ID and name strings start null.
    /// </summary>
    public class KopiowanieKonta
    {
        public bool JestKopiowanieKonta { get; set; }
        public string Typ { get; set; }
        public string IdGrupyKtoraKopiujemy { get; set; }
        public string IdIstniejacego { get; set; }
        public string NazwaNowejGrupy { get; set; }
        public string NazwaKopiowanejGrupy { get; set; }

    }
}

namespace DaldeZo.Wspolne
{
    public class  FiltrDokumentow
    {
        /// <summary>
        /// An unset filter has empty strings and DateTime.MinValue for both bounds; each bound
        /// exists both as a DateTime and as a string (DataOdS, DataDoS), and nothing here keeps a
        /// pair consistent.
        /// </summary>
        public string TypPisma { get; set; } = "";
        public DateTime DataOd { get; set; } = DateTime.MinValue;
        public string DataOdS { get; set; } = "";
        public DateTime DataDo { get; set; } = DateTime.MinValue;
        public string DataDoS { get; set; } = "";
        /// <summary>
        /// TylkoNiezakonczone has no initializer and starts false.
        /// </summary>
        public bool TylkoNiezakonczone { get; set; }

    }
}

namespace DaldeZo.Wspolne
{
    public class Zadanie
    {
        public string Id { get; set; }
        public string Opis { get; set; }
        public string OpisZadania { get; set; }
        public string DataUtworzenia { get; set; }
        public string DataZakonczenia { get; set; }
        public string Status { get; set; }
        public string StatusOpis { get; set; }
        public int TypZadania { get; set; }
        /// <summary>
        /// Stmp, InformacjaNTA and PlikNTA are initialized, so they are non-null on a new Zadanie,
        /// while the other strings are null until set.
        /// </summary>
        public string Stmp { get; set; } = "";
        public string InformacjaNTA { get; set; } = "";
        public JedenPlik_New PlikNTA { get; set; } = new JedenPlik_New();
    }
}

namespace DaldeZo.Wspolne
{
    /// <summary>
    /// Most options are strings rather than bools, so their meaning depends on whatever text
    /// callers write; strings with no initializer start null, those with one start empty, and the
    /// bools are set false explicitly, which equals their default.
    /// </summary>
    public class GeneracjaPisma
    {
        public string TypGeneracji { get; set; }
        public string ModuloLubIdGrupy { get; set; }
        public string UwzglednijWspolwlascicieli { get; set; }
        public string PominKlientowCUI { get; set; }
        public string DlaKlientowEmailWyslij { get; set; }
        public string WydrukDwustronny { get; set; }
        public string NazwaPisma { get; set; }
        public string NazwaGrupyKont { get; set; }
        public string IdWzornikaWydruku { get; set; }
        public string PodTyp { get; set; } = "";
        public string PominKlientaGrupowego { get; set; }
        public string IdGrupyKontDoPominiecia { get; set; }
        public string GrupyKontDoPominieciaPobierzWspolwlascicieli { get; set; }
        public string NazwaGrupyKontDoPominiecia { get; set; }
        /// <summary>
        /// The SaldoNaKoniecDnia date is split into separate day, month and year strings, as are
        /// the DataPAD and Harmonogram dates below; nothing here checks that the three parts form a
        /// valid date.
        /// </summary>
        public string SaldoNaKoniecDniaDzien { get; set; }
        public string SaldoNaKoniecDniaMiesiac { get; set; }
        public string SaldoNaKoniecDniaRok { get; set; }
        public string WydrukWgKonta { get; set; }
        public string UwzgledniajZamkniete { get; set; }
        public string ListaModuloZPliku { get; set; }
        public string FormaWysylkiZdefbank { get; set; }
        public string NosnikTZgoda { get; set; } = "";
        public string ZaszyfrujHaslemJawnym { get; set; }
        public string WydrukPodzielNaJednostki { get; set; }
        public string DataPADDzien { get; set; }
        public string DataPADMiesiac { get; set; }
        public string DataPADRok { get; set; }
        public string TylkoWyslijEmail { get; set; }
        public string UsunDublowaneEmail { get; set; }
        public string WyciagiWysylac { get; set; }
        public string PadNaLokalnym { get; set; }
        public string EmailTytul { get; set; } = "";
        public string EmailTresc { get; set; } = "";
        public string OpisWysylkiNTA { get; set; } = "";
        public string PlikNTA { get; set; } = "";
        public string Pomoc1 { get; set; } = "";
        public string Pomoc2 { get; set; } = "";
        public string PobierzHarmonogramKredytowy { get; set; }
        /// <summary>
        /// JednostkaBanku defaults to "-1" rather than null or empty, so a check for an empty value
        /// does not detect an unset one.
        /// </summary>
        public string JednostkaBanku { get; set; } = "-1";
        public string HarmonogramDzien { get; set; }
        public string HarmonogramMiesiac { get; set; }
        public string HarmonogramRok { get; set; }
        /// <summary>
        /// HarmonogramIle is also text, so a numeric count must be parsed by whoever reads it.
        /// </summary>
        public string HarmonogramIle { get; set; }
        public bool TylkoSMS { get; set; } = false;
        public string ZgodaMargetingowaNaSMS { get; set; }
        public string TrescSMS { get; set; }
        public bool DolaczPAD { get; set; } = false;
        public bool PadDGPEW { get; set; } = false;
        public bool WeryfikujPodTyp { get; set; } = false;
        public bool NosnikTA { get; set; } = false;
        public bool NosnikTTylko { get; set; } = false;
        public bool UwzglednijWspolwlascicieliGrupowego { get; set; } = false;
        public bool SzyfrujPeselem { get; set; } = false;
        public bool SmsTelefon { get; set; } = false;
        public bool HkPominZeroweOprocentowanie { get; set; } = false;
        public bool Pesel8 { get; set; } = false;

    }
}
