/*
 * Three string properties, all null until set; no behavior.
 */
namespace DaldeZo.Wspolne
{
    public class KS_ZgodaMarketingowa
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Kod { get; set; }
    }
}
