/*
 * Plain data holder with one long and one string property, no logic.
 */
namespace DaldeZo.Wspolne
{
    public class AktualizujKlientaCRMDane 
    {
        public long TypIdentyfikatora { get; set; }
        public string Identyfikator { get; set; }
    }
}
