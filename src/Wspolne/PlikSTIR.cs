/*
 * Describes one sent file and one received file by name and date, each with a stored and a
 * computed Sk value, plus a flag for errors.
 */
namespace DaldeZo.Wspolne
{
    public class PlikSTIR
    {
        public string NazwaWyslanegoPliku { get; set; }
        public string DataWyslanegoPliku { get; set; }
        public string NazwaOderbanegoPliku { get; set; }
        public string DataOderbanegoPliku { get; set; }
        public string SkWysylana { get; set; }
        public string SkOdebrana { get; set; }
        public string SkWysylanaWyliczona { get; set; }
        public string SkOdebranaWyliczona { get; set; }
        public bool SaBledy { get; set; }
    }
}
