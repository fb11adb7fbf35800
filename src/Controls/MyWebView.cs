using Xamarin.Forms;

namespace Bellario.Controls
{
    /// <summary>
    /// A WebView whose platform renderer enables JavaScript, for the embedded club maps.
    /// </summary>
    public class MyWebView : WebView
    {
    }
}
