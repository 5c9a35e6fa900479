/*
 * Three plain data types: ZdarzenieBlokady with string properties and a ListaKont list of
 * KontoBlokady started empty, KontoBlokady with two strings, and PrzesylaneID wrapping one string.
 */
using System.Collections.Generic;

namespace DaldeZo.Wspolne
{
    public class ZdarzenieBlokady
    {
        public string Id { get; set; }
        public string TypOperacji { get; set; }
        public string IDBlokady { get; set; }
        public string NumerPisma { get; set; }
        public string DataStartuBlokady { get; set; }
        public string DataWplyniecia { get; set; }
        public string DataZalozeniaBlokady { get; set; }
        public string RodzajBlokady { get; set; }
        /// <summary>
        /// All scalar members are strings; no format is enforced.
        /// </summary>
        public string KwotaBlokady { get; set; }
        public string CzasObowiazywaniaBlokady { get; set; }
        public string DataStopBlokady { get; set; }
        public string Opis { get; set; }
        /// <summary>
        /// A public field, unlike the other members, started empty so items can be added to a new
        /// instance.
        /// </summary>
        public List<KontoBlokady> ListaKont = new List<KontoBlokady>();
        public string KtoWpisal { get; set; }
        public string DataZalozenia { get; set; }
    }

    public class KontoBlokady
    {
        public string Id { get; set; }
        public string Konto { get; set; }
    }

    public class PrzesylaneID
    {
        public string Id { get; set; }
    }
}
