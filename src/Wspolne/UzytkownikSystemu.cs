/*
 * Plain data types: PelnaJednostkaBanku with eight string properties, UzytkownikSystemu with
 * strings, a long run of bool flags and a list of JednostkaBanku, and JednostkaBanku with two
 * strings. None has logic; every flag defaults to false and the list starts empty.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using FirebirdSql.Data.FirebirdClient;

namespace DaldeZo.Wspolne
{
    public class PelnaJednostkaBanku
    {
        public string Id { get; set; }
        public string Nazwa { get; set; }
        public string NumerJednostki { get; set; }
        public string Email { get; set; }
        public string Siec { get; set; }
        public string Adres { get; set; }
        public string Miejscowosc { get; set; }

        public string W_miejscowosci { get; set; }
    }
    /// <summary>
    /// Crm_1 to Crm_5 and Crm_a sit beside Crm, but nothing here links them, so setting Crm_3
    /// leaves Crm false.
    /// </summary>
    public class UzytkownikSystemu
    {
        public string Id { get; set; }      
        public string Login { get; set; }
        public string ImieInazwisko { get; set; }      
        public bool Administrator { get; set; }
        public string Stanowisko { get; set; }      
        public bool WidziPracownikow { get; set; }
        public string Imie { get; set; }
        public string Nazwisko { get; set; }
        /// <summary>
        /// Haslo and PowtorzHaslo are two independent strings; no comparison between them happens
        /// in this class.
        /// </summary>
        public string Haslo { get; set; }
        public string PowtorzHaslo { get; set; }
        public bool Ks { get; set; }
        public bool Ks_1 { get; set; }
        public bool Ks_2 { get; set; }
        public bool Ow { get; set; }
        public bool Ow_1 { get; set; }
        public bool Ow_2 { get; set; }
        public bool Ow_3 { get; set; }
        public bool A { get; set; }
        public bool A_1 { get; set; }
        public bool A_2 { get; set; }
        public bool A_3 { get; set; }
        public bool U { get; set; }
        public bool U_1 { get; set; }
        public bool U_2 { get; set; }
        public bool U_3 { get; set; }
        public bool U_4 { get; set; }
        public bool U_5 { get; set; }
        public bool U_6 { get; set; }
        public bool AutoryzacjaAD { get; set; }
        public bool Bs { get; set; }
        public bool Bs_1 { get; set; }
        public bool Bs_2 { get; set; }
        public bool Bs_3 { get; set; }
        public bool Rs { get; set; }
        public bool Rs_1 { get; set; }
        public bool Rs_2 { get; set; }
        public bool Rs_3 { get; set; }
        public bool Crm { get; set; }
        public bool Crm_a { get; set; }
        public bool Crm_1 { get; set; }
        public bool Crm_2 { get; set; }
        public bool Crm_3 { get; set; }
        public bool Crm_4 { get; set; }
        public bool Crm_5 { get; set; }
        /// <summary>
        /// A public field rather than a property, started empty so entries can be added directly to
        /// a new instance.
        /// </summary>
        public List<JednostkaBanku> JednostkiBanku = new List<JednostkaBanku>();
    }

    /// <summary>
    /// Two strings, both null until set.
    /// </summary>
    public class JednostkaBanku
    {
        public string Nr_jednostki { get; set; }
        public string Nazwa_jednostki { get; set; }
    }

    

}
