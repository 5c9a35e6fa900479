/*
 * String properties in pairs that differ only by an S suffix, plus four single-object members of
 * the Rejestry_ types, each null until set, so code reading them must handle null.
 */
namespace DaldeZo.Wspolne
{
    public class Rejestry_FiltrWnioskow
    {
        public string DataZalozeniaOdS { get; set; }
        public string DataZalozeniaOd { get; set; }
        public string DataZalozeniaDoS { get; set; }
        public string DataZalozeniaDo { get; set; }
        public string DataUmowyOdS { get; set; }
        public string DataUmowyOd { get; set; }
        public string DataUmowyDoS { get; set; }
        public string DataUmowyDo { get; set; }
        public Rejestry_StatusWniosku StatusWniosku { get; set; }
        public Rejestry_Pracownik Pracownik { get; set; }
        public Rejestry_JednostkaZespol Jednostka { get; set; }
        public Rejestry_TypyKredytow TypKredytu { get; set; }
    }
}
