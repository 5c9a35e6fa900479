/*
 * Eight string properties, all null by default; nothing here parses or combines the Od and Do
 * parts, so callers must validate them.
 */
namespace DaldeZo.Wspolne
{
    public class PobierzPAD
    {
        public string Konto { get; set; }
        public string DzienOd { get; set; }
        public string MiesiacOd { get; set; }
        public string RokOd { get; set; }
        public string DzienDo { get; set; }
        public string MiesiacDo { get; set; }
        public string RokDo { get; set; }
        public string Czas { get; set; }
    }
}
