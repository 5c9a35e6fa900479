/*
 * Three string properties, each null until set, with no behavior.
 */
namespace DaldeZo.Wspolne
{
    public class STIRHistoria
    {
        public string Data { get; set; }
        public string Pkt_ryzyka { get; set; }
        public string Czyn_ryzyka { get; set; }
    }
}
