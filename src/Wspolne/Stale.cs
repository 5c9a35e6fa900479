/*
 * Empty class; its only member is a constructor that does nothing.
 */
namespace DaldeZo.Wspolne
{
    public class Stale
    {
        public Stale()
        {
        }
    }
}
