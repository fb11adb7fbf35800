/*
 * Holds one centre's description, code, contact, address and location strings as freely settable
 * properties, with ToString giving the description.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bellario.views
{
    public class CentresClient
    {
        public string Descripcio { get; set; }
        public string Codi { get; set; }

        public string WebPage { get; set; }
        public string Mail { get; set; }
        public string Phone { get; set; }

        public string Geo { get; set; }

        public string Adress { get; set; }
        public string City { get; set; }
        public string Zip { get; set; }
        public string GeoApp { get; set; }

        /// <summary>
        /// Returns Descripcio unchanged, so the result is null when Descripcio was never set.
        /// </summary>
        public override string ToString()
        {
            return Descripcio;
        }
    }
}
