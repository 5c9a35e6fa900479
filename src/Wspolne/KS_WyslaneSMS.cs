/*
 * Plain data: KS_WyslaneSMS holds a list of KS_KlientSMS entries, started empty, plus string and
 * flag values; all identifiers are strings.
 */
using System.Collections.Generic;

namespace DaldeZo.Wspolne
{
    public class KS_WyslaneSMS
    {
        public string IdBazy { get; set; }
        public List<KS_KlientSMS> Klienci { get; set; } = new List<KS_KlientSMS>();
        public string Telefon { get; set; }
        public bool Wyslany { get; set; }
        public string DataWysylki { get; set; }
        public bool BladWysylki { get; set; }
        public string Odpowiedz { get; set; }
    }

    /// <summary>
    /// Every member is a string and defaults to null.
    /// </summary>
    public class KS_KlientSMS
    {
        public string IdTabeliSMS { get; set; }
        public string Modulo { get; set; }
        public string ModuloGlowne { get; set; }
        public string Nazwa { get; set; }
    }
}
