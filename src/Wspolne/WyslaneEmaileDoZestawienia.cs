/*
 * Three plain data types nested in a chain: WyslaneEmaileDoZestawienia holds a WyslaneEmaile list
 * of WyslanyEmailDoZesatwienia, each holding a Zalaczniki list of JedenPlik_New, all started
 * empty.
 */
using System.Collections.Generic;

namespace DaldeZo.Wspolne
{
    public class WyslaneEmaileDoZestawienia
    {
        /// <summary>
        /// Starts as the string "0" rather than empty, unlike the other string members.
        /// </summary>
        public string BiezacyRekord { get; set; } = "0";
        public long IdKontaWDefbank { get; set; }
        public string Konto { get; set; } = "";
        public string NazwaKlienta { get; set; } = "";
        /// <summary>
        /// A public field, not a property, while the nested Zalaczniki list is a property.
        /// </summary>
        public List<WyslanyEmailDoZesatwienia> WyslaneEmaile = new List<WyslanyEmailDoZesatwienia>();
        public string Modulo { get; set; } = "";
        public string ModuloGlowne { get; set; } = "";
        public string JednostkaBanku { get; set; } = "";

        /// <summary>
        /// Does nothing; field initializers run before it.
        /// </summary>
        public WyslaneEmaileDoZestawienia()
        {

        }
    }

    public class WyslanyEmailDoZesatwienia
    {
        public long IdKontaWDefbank { get; set; }
        public long Id { get; set; }
        public string AdresEmail { get; set; } = "";
        public bool Wyslany { get; set; }
        public bool BladWysylki { get; set; }

        public string Odpowiedz { get; set; } = "";
        public string OdpowiedzID { get; set; } = "";

        public string DataWyslania { get; set; } = "";

        public List<JedenPlik_New> Zalaczniki { get; set; } = new List<JedenPlik_New>();
    }

    public class JedenPlik_New
    {
        public string Plik { get; set; } = "";
        public string DoLinku { get; set; } = "";
    }
}
