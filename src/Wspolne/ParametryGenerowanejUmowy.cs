/*
 * Data holder whose list of Odpowiedz entries starts empty while DodatkoweWzorniki starts null, so
 * code adding to the latter must create it first.
 */
using System.Collections.Generic;


namespace DaldeZo.Wspolne
{
    public class ParametryGenerowanejUmowy
    {

        public string Mnk { get; set; }
        public string IdWzornika { get; set; }
        public string Nazwa { get; set; }
        public List<DodatkowyWzornikiDoUmowy> DodatkoweWzorniki { get; set; }


        public List<Odpowiedz> ListaOdpowiedzi = new List<Odpowiedz>();


    }

    public class Odpowiedz
    {
        public string WartoscS { get; set; }
        public bool WartoscB { get; set; }
        public string IdPozycji { get; set; }
    }
}
