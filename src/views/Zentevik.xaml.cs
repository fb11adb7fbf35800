/*
 * Shows a page whose title is localized and whose logo is decoded from a base64 string. Each time
 * the page appears it shows the logged-in user's name and active club. Tapping opens a configured
 * URL in the system browser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bellario.Clases;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bellario.views
{
    public class IdiomasUser
    {
        public string Descripcio { get; set; } = null;
        public string Codi { get; set; } = null;

        /// <summary>
        /// List controls that show this object display its description, which is null unless set.
        /// </summary>
        public override string ToString()
        {
            return Descripcio;
        }
    }
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Zentevik : ContentPage
    {
        public IList<Idiomas> Idioma { get; private set; }
        public int bload = 0;
        public Zentevik()
        {
            InitializeComponent();
            ZentevikPage.Title = Config.GetTitleApp(Config.GetLang("zentevik"));
            // The lambda is handed to Forms, so the base64 is decoded when the image loads rather
            // than here.
            logotipzentevik.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Config.logozentevikb64)));
        }

        protected override void OnAppearing()
        {
            // Hiding first on every appearance keeps user details from an earlier login off screen
            // after logout.
            grdPerson.IsVisible = false;
            if (Config.UserLogged)
            {
                lblperson.Text = Config.UserName;
                lblactiveclub.Text = Config.UserActiveClub;
                grdPerson.IsVisible = true;
            }

        }

        private async void zentevik_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Any failure to open the browser is caught and ignored, leaving the page as it
                // was.
                await Browser.OpenAsync(Config.urlzentevik, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
            }
        }
    }
}
