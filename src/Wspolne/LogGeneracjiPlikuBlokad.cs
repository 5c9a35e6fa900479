/*
 * Plain log row with a text id, save date, description and file name.
 */
namespace DaldeZo.Wspolne
{
    public class LogGeneracjiPlikuBlokad
    {
        public string ID { get; set; }
        public string DataZapisu { get; set; }
        public string Opis { get; set; }
        public string NazwaPliku { get; set; }
    }
}
