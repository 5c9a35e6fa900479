/*
 * Holds the settings for generating the block file as plain properties. It has switches for
 * automatic generation, for sending to each of two targets and for Stir30. The generation hour is
 * kept as text, and each target has its own connection data, including passwords and a
 * certificate. TypPrzyZapisie is the only integer.
 */
namespace DaldeZo.Wspolne
{
    public class ParametryGeneracjiPlikuBlokad
    {
        public bool AutomatycznaGeneracjaPliku { get; set; }
        public bool WylijDoAsseco { get; set; }
        public bool WyslijDoDefbank { get; set; }
        public bool Stir30 { get; set; }
        public string GodzinaGeneracji { get; set; }
        public string AdresIPAsseco { get; set; }
        public string UzytkownikAsseco { get; set; }
        public string HasloAsseco { get; set; }
        public string CertyfikatAsseco { get; set; }
        public string HasloDoCertyfikatu { get; set; }
        public string AdresIPDefbank { get; set; }
        public string UzytkownikDefbank { get; set; }
        public string HasloDefbank { get; set; }
        public string KatalogDefbank { get; set; }
        public int TypPrzyZapisie { get; set; }
    }
}
