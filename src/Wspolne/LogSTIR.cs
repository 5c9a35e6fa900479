/*
 * Plain log row: text id, date and description, plus an error flag.
 */
namespace DaldeZo.Wspolne
{
    public class LogSTIR
    {
        public string ID { get; set; }
        public string DataZapisu { get; set; }
        public string Opis { get; set; }
        public bool Blad { get; set; }
    }
}
