/*
 * Holds a request for generating a statement. The start and end dates arrive as separate year,
 * month and day strings, and every other field, including switches like WyslijEmail, is text as
 * well. Nothing here checks or converts them.
 */
namespace DaldeZo.Wspolne
{
    public class GenerujWyciag
    {
        public string RokOd { get; set; }
        public string MiesiacOd { get; set; }
        public string DzienOd { get; set; }
        public string RokDo { get; set; }
        public string MiesiacDo { get; set; }
        public string DzienDo { get; set; }
        public string TypWydruku { get; set; }
        public string FormaWysylki { get; set; }
        public string Nrb { get; set; }
        public string IdKonta { get; set; }
        public string IdKlienta { get; set; }
        public string IdKontaWDefbank { get; set; }
        public string IdWzornika { get; set; }
        public string DaneMinimalne { get; set; }
        public string InneIDKontaWdefbank { get; set; }
        public string Waluta { get; set; }
        public string OpisKonta { get; set; }
        public string WyslijEmail { get; set; }
    }
}
