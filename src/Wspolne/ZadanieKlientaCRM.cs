/*
 * Eight plain properties: two longs defaulting to 0, one bool defaulting to false, and five
 * strings null until set; no logic.
 */
namespace DaldeZo.Wspolne
{
    public class ZadanieKlientaCRM
    {
        public long Id { get; set; }
        public string DataDodania { get; set; }
        public long IdKlientaWdefbank { get; set; }
        public string OpisZadania { get; set; }
        public bool Zamkniete { get; set; }
        public string KtoZamknal { get; set; }
        public string DataZamkniecia { get; set; }
        public string OsobaProwadzaca { get; set; }
    }
}
