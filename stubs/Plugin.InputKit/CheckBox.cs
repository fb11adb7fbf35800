// Stand-in for Plugin.InputKit (not served here): a check box that toggles when tapped and raises CheckChanged
// whenever IsChecked changes; IsChecked binds two ways by default.
using System;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class CheckBox : StackLayout
    {
        public enum CheckType { Box, Check, Cross, Star, Material, Filled }

        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
            nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CheckBox)b).CheckChanged?.Invoke(b, EventArgs.Empty));

        public event EventHandler CheckChanged;

        public CheckBox()
        {
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { if (IsEnabled) IsChecked = !IsChecked; }) });
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public CheckType Type { get; set; }
    }
}
