using Xamarin.Forms;

namespace Bellario.Controls
{
    /// <summary>
    /// A DatePicker drawn without the platform's underline.
    /// </summary>
    public class CustomDatePicker : DatePicker
    {
    }
}
