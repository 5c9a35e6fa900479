/*
 * Groups client blocks under one STIR record with Id, Modulo, name and NIP; ListaBlokad is null
 * until assigned.
 */
using System.Collections.Generic;

namespace DaldeZo.Wspolne
{
    public class BlokadaSTIR
    {
        public string Id { get; set; }
        public string Modulo { get; set; }
        public string Id_ref { get; set; }
        public string Nazwa { get; set; }
        public string Nip { get; set; }
        public bool Aktywna { get; set; }
        public List<BlokadaKlienta> ListaBlokad { get; set; }
    }
}
