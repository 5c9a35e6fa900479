/*
 * Wraps a single string property with no logic or default.
 */
namespace DaldeZo.Wspolne
{
    public class DaneAdministracyjneCRM
    {
        public string Konta { get; set; }
    }
}
