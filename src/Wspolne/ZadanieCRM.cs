/*
 * Plain holder of two text fields, Typ and Modul.
 */
namespace DaldeZo.Wspolne
{
    public class ZadanieCRM
    {
        public string Typ { get; set; }
        public string Modul { get; set; }
    }
}
