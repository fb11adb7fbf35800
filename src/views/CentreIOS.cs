/*
 * Data holder whose string form is Descripcio, not the type name.
 */
namespace Bellario.views
{
    public class CentreIOS
    {
        public string Descripcio { get; set; }
        public string Codi { get; set; }
        public string InfoHTML { get; set; }
        /// <summary>
        /// Yields null while Descripcio is unset.
        /// </summary>
        public override string ToString()
        {
            return Descripcio;
        }

    }
}
