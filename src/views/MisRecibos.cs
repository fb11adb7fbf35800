/*
 * Plain property bag for one entry: every text value is a string, plus flags for visibility and
 * checked state and a Xamarin.Forms background colour.
 */
using Xamarin.Forms;


namespace Bellario.views
{
    public class MisRecibos
    {
        public string Status { get; set; }
        public string AmountTotal { get; set; }
        public string Concept { get; set; }
        public string BillCode { get; set; }
        public string StatusLiteral { get; set; }
        public string BillDate { get; set; }
        public bool Visible { get; set; }
        public bool Checked { get; set; }
        public Color BackColor { get; set; }
    }
}
