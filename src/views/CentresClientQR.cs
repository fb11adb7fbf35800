/*
 * Holds one centre's description, code, web, mail, phone, geographic and postal details as
 * settable text, and shows only the description when turned into a string.
 */
namespace Bellario.views
{
    public class CentresClientQR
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
        /// Returns Descripcio alone, so the other fields never appear in text form; when Descripcio
        /// is unset this returns null.
        /// </summary>
        public override string ToString()
        {
            return Descripcio;
        }
    }
}
