/*
 * Carries one client block as plain data: amounts, dates and signatures are all strings, with
 * three flags and the list of accounts the block covers. No checks or conversions are attached, so
 * whoever fills it decides the formats.
 */
using System.Collections.Generic;

namespace DaldeZo.Wspolne
{
    public class BlokadaKlienta
    {
        public string Id { get; set; }
        public string Id_naglowka { get; set; }
        public string Rodzaj { get; set; }
        /// <summary>
        /// Amounts are strings, so any arithmetic needs parsing by the caller.
        /// </summary>
        public string Kwota { get; set; }
        public string Waluta { get; set; }
        public string Data_rej { get; set; }
        public string Data_obow { get; set; }
        public string Data_zamk { get; set; }
        public string Organ { get; set; }
        public string Data_ost_zmiany { get; set; }
        public string Sygnatura_post { get; set; }
        public string Organ_egzekucyjny { get; set; }
        public string Kwota_stala { get; set; }
        public string Kwota_podlegajaca_nalicz_ods { get; set; }
        public string Dotychczasowe_odsetki { get; set; }
        public string Procent_lub_kwota { get; set; }
        public string Wartosc_procent_lub_kwota { get; set; }
        public string Zabezpieczenie { get; set; }
        public string OstatnieRaportowanieZaDzien { get; set; }
        public string KwotaOstatniegoRaportowania { get; set; }
        public bool Aktywna { get; set; }
        public bool CzyUS { get; set; }
        public bool CzyNowa { get; set; }
        /// <summary>
        /// Not initialised, so it is null until assigned.
        /// </summary>
        public List<KontoDanejBlokady> ListaKont { get; set; }
    }
}
