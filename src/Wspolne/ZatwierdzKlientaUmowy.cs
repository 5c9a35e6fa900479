/*
 * Three string properties, all null until set; no logic.
 */
namespace DaldeZo.Wspolne
{
    public class ZatwierdzKlientaUmowy
    {
        public string IdZadania { get; set; }
        public string IdKlienta { get; set; }
        public string IdKonta { get; set; }
    }
}
