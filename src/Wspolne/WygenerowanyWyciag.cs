/*
 * Plain data types with no logic. WygenerowanyWyciag holds mostly string members started as empty
 * strings, two long members and a ListaPlikow list of JedenPlik, started empty, and each JedenPlik
 * carries its own string and flag members.
 */
using System.Collections.Generic;

namespace DaldeZo.Wspolne
{
    public class WygenerowanyWyciag
    {
        public string Id { get; set; }
        public string Nazwa { get; set; } = "";
        public long Modulo { get; set; }
        public long ModuloWlasciciela { get; set; }
        public string Plik { get; set; } = "";
        public string DataGeneracji { get; set; } = "";
        public string NazwaJednostkiBanku { get; set; } = "";
        public string Odczytane { get; set; } = "";

        public string NRB { get; set; } = "";
        public string AdresEmail { get; set; } = "";
        public string JestEmail { get; set; } = "";
        /// <summary>
        /// Wyslany and BladWysylki are strings here but bool in JedenPlik, so copying between the
        /// two needs a conversion.
        /// </summary>
        public string Wyslany { get; set; } = "";
        public string BladWysylki { get; set; } = "";
        public string DataWyslania { get; set; } = "";
        public string NazwaKlienta { get; set; } = "";

        public List<JedenPlik> ListaPlikow = new List<JedenPlik>();

        public string LogWysylki { get; set; } = "";
        public string LogWysylkiID { get; set; } = "";

        public string TypPowiazania { get; set; } = "";
        public string NazwaTypuPowiazania { get; set; } = "";

        public string BiezacyRekord { get; set; } = "";
    }

    public class JedenPlik
    {
        public long IdTabeliKont { get; set; }
        public string NazwaPliku { get; set; } = "";
        public string DoLinku { get; set; } = "";

        
        /// <summary>
        /// Starts at 1 rather than 0, so an instance that never sets it reports 1.
        /// </summary>
        public long IdKlientaWDefbank { get; set; } = 1;

        public string NazwaKlienta { get; set; } = "";
        public string Modulo { get; set; } = "";
        public string ModuloWlasciciela { get; set; } = "";
        public string Powiazanie { get; set; } = "";
        public string Nrb { get; set; } = "";

        public string AdresEmail { get; set; } = "";
        public bool Wyslany { get; set; }
        public bool BladWysylki { get; set; }
        public string OpisBledu { get; set; } = "";
        public string DataWyslania { get; set; } = "";

        public string IdkolejkiEmail { get; set; } = "";

        /// <summary>
        /// Starts at -1, unlike the other numeric members, which start at 0 or 1; a check for unset
        /// must compare against -1.
        /// </summary>
        public long IdTabeliEmail { get; set; } = -1;
    }
}
