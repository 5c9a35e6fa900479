/*
 * Plain holder of two text fields, Typ and Opcja.
 */
namespace DaldeZo.Wspolne
{
    public class ImportKlienta
    {
        public string Typ { get; set; }
        public string Opcja { get; set; }
    }
}
