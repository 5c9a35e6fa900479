/*
 * Eleven string properties, each null until set; as every member is a string, nothing here
 * enforces a number or date format.
 */
namespace DaldeZo.Wspolne
{
    public class STIRKlienci
    {
        public string Idbanku { get; set; }
        public string Regon { get; set; }
        public string Nip { get; set; }
        public string Pesel { get; set; }
        public string Nazwa { get; set; }
        public string Pkt_ryzyka { get; set; }
        public string Kat_ryzyka { get; set; }
        public string Czyn_ryzyka { get; set; }
        public string Waga_czyn { get; set; }
        public string Rachunki { get; set; }
        public string Data { get; set; }
    }
}
