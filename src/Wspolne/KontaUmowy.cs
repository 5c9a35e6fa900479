/*
 * Same layout as KlienciUmowy: three strings and one bool defaulting to false.
 */
namespace DaldeZo.Wspolne
{
    public class KontaUmowy
    {
        public string Id { get; set; }
        public bool Zaznaczony { get; set; }
        public string Nrb { get; set; }
        public string OpisKonta { get; set; }
    }
}
