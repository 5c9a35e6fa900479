/*
 * Seven plain data types referenced by Rejestry_FiltrWnioskow and Rejestry_Wniosek;
 * Rejestry_Pracownik also nests a list of Rejestry_JednostkiPracownika, started empty. Defaults
 * differ by type: Rejestry_JednostkiPracownika, Rejestry_Role and Rejestry_Generatory start their
 * strings empty, while the others leave most strings null.
 */
using System.Collections.Generic;

namespace DaldeZo.Wspolne
{
    public class Rejestry_Pracownik
    {
        public string Id { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Unlike Id and Text, the role members start as empty strings, so they are never null on a
        /// fresh instance.
        /// </summary>
        public string Id_Rola { get; set; } = "";
        public string Nazwa_Rola { get; set; } = "";
        public List<Rejestry_JednostkiPracownika> JednostkiPracownika { get; set; } = new List<Rejestry_JednostkiPracownika>();
    }

    public class Rejestry_JednostkiPracownika
    {
        public string Id { get; set; } = "";
        public string Text { get; set; } = "";
        public string Sid { get; set; } = "";
    }

    public class Rejestry_Role
    {
        public string Id { get; set; } = "";
        public string Text { get; set; } = "";
    }

    public class Rejestry_JednostkaZespol
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Kod { get; set; }
    }

    public class Rejestry_Generatory
    {
        public string Nazwa { get; set; } = "";
        public long OstatniID { get; set; }
    }

    public class Rejestry_StatusWniosku
    {
        public string Id { get; set; }
        public string Text { get; set; }
    }

    public class Rejestry_TypyKredytow
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string KodProduktu { get; set; }
        public long OstatniID { get; set; }
        
    }

    

}
