/*
 * Five string properties, each null until set, with no logic.
 */
using Novell.Directory.Ldap;

namespace DaldeZo.Wspolne
{
    public class UzytkownikAD
    {
        public string Login { get; set; }
        public string Imie { get; set; }
        public string Nazwisko { get; set; }
        public string Dn { get; set; }
        public string Sid { get; set; }
    }
}
