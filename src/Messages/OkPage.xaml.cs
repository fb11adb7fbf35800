/*
 * Popup page that shows a message and, when the happy flag is set, a visible animated image
 * decoded from embedded base64 data. The constructor sets the text and image, OnAppearing starts
 * the animation, and the close button only raises OnBack without dismissing the page itself.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bellario.Messages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OkPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public event EventHandler OnBack;
        /// <summary>
        /// Kept from the constructor so that OnAppearing starts the animation only for the happy
        /// variant.
        /// </summary>
        bool _happy = false;

        public OkPage(string msg, bool bhappy)
        {
            InitializeComponent();

            lblmessage.Text = msg;
            _happy = bhappy;

            if(bhappy)
            {
                happy.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Clases.Base64Images.imgHappy)));
                happy.IsVisible = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_happy)
            {
                happy.IsAnimationPlaying = true;
            }
        }


        private void btnClose_Clicked(object sender, EventArgs e)
        {
            // With no subscriber, clicking close does nothing.
            if (OnBack != null)
                OnBack(sender, e);
        }

    }
}
