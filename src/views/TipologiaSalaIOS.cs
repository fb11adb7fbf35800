/*
 * Same shape as CentreIOS without InfoHTML; ToString returns Descripcio, null if unset.
 */
namespace Bellario.views
{
    public class TipologiaSalaIOS
    {
        public string Descripcio { get; set; }
        public string Codi { get; set; }
        public override string ToString()
        {
            return Descripcio;
        }
    }
}
