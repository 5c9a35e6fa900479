/*
 * Data holder of three strings and one bool, which defaults to false.
 */
namespace DaldeZo.Wspolne
{
    public class KlienciUmowy
    {
        public string Id { get; set; }
        public bool Zaznaczony { get; set; }
        public string PelnaNazwa { get; set; }
        public string TypKlienta { get; set; }
    }
}
