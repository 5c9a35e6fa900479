/*
 * Plain record of one account under a block; all four fields are text.
 */
namespace DaldeZo.Wspolne
{
    public class KontoDanejBlokady
    {
        public string Id { get; set; }
        public string Konto { get; set; }
        public string Id_konta_defbank { get; set; }
        public string Id_naglowka { get; set; }
    }
}
