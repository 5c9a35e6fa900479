/*
 * Two long members defaulting to 0 and five strings null until set; it appears as list items in
 * CRM_PelnyKlient and KlientCRM.
 */
namespace DaldeZo.Wspolne
{
    public class ZgodaKlienta
    {
        public long Id { get; set; }
        public string KodZgody { get; set; }
        public string NazwaZgody { get; set; }
        public string Zgoda { get; set; }
        public string DataUdzielenie { get; set; }
        public string DataOdwolania { get; set; }
        public long IdKlientaWDefbank { get; set; }
    }
}
