/*
 * Rejestry_OdczytaneWnioski carries a description string, empty by default, and a list of
 * Rejestry_Wniosek, started empty; each Rejestry_Wniosek keeps its related Rejestry_ types in
 * lists, also started empty.
 */
using System;
using System.Collections.Generic;

namespace DaldeZo.Wspolne
{
    public class Rejestry_OdczytaneWnioski
    {

        public string OpisFiltru { get; set; } = "";
        public List<Rejestry_Wniosek> Wnioski { get; set; } = new List<Rejestry_Wniosek>();


    }

    public class Rejestry_Wniosek
    {
        public long Id { get; set; }
        /// <summary>
        /// DataZalozenia and DataUmowy are DateTime and default to DateTime.MinValue when unset;
        /// the S string members beside them are set independently and nothing here keeps the two in
        /// step.
        /// </summary>
        public DateTime DataZalozenia { get; set; }
        public string Klient { get; set; }
        public List<Rejestry_TypyKredytow> TypKredytu { get; set; } = new List<Rejestry_TypyKredytow>();
        public string Modulo { get; set; }
        public double KwotaKredytu { get; set; }
        public List<Rejestry_Pracownik> Pracownik { get; set; } = new List<Rejestry_Pracownik>();
        public List<Rejestry_JednostkaZespol> JednostkaZespol { get; set; } = new List<Rejestry_JednostkaZespol>();
        public List<Rejestry_StatusWniosku> StatusWniosku { get; set; } = new List<Rejestry_StatusWniosku>();
        public string NadanyNumer { get; set; } = "";
        public DateTime DataUmowy { get; set; }
        public string Uwagi { get; set; }
        public string DataZalozeniaS { get; set; }
        public string DataUmowyS { get; set; }
        public string OpisFiltru { get; set; }
        public bool Archiwizacja { get; set; } 
    }
}
