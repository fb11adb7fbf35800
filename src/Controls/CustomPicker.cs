using Xamarin.Forms;

namespace Bellario.Controls
{
    /// <summary>
    /// A Picker that shows a drop-down arrow; Image names the arrow's platform image.
    /// </summary>
    public class CustomPicker : Picker
    {
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(string), typeof(CustomPicker), string.Empty);

        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
