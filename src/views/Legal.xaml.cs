/*
 * Shows a legal page whose buttons open policy links taken from Config in the device browser, and
 * shows the logged-in user's name and active club.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Bellario.Clases;
using Bellario.Controls;


namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Legal : ContentPage
    {
        public int bload = 0;
        public Legal()
        {
            InitializeComponent();
            BindingContext = this;
            LegalPage.Title = Config.GetTitleApp(Bellario.Clases.Config.GetLang("legal"));

            btnPolCompras.Text = Config.GetLang("politicacompras");
            btnCookies.Text = Config.GetLang("cookies");
            btnProtecDatos.Text = Config.GetLang("protecciondatos");
            // Each button's ClassId holds its link, which ShowPolitica_Clicked reads back from the
            // sender, so one handler can serve any of these buttons.
            btnPolCompras.ClassId = Config.PoliticaCompras;
            btnCookies.ClassId = Config.Cookies;
            btnProtecDatos.ClassId = Config.ProteccionDatos;
        }

        protected override void OnAppearing()
        {
            // Hidden first on each appearance so the panel disappears after logout instead of
            // keeping the last user's details.
            grdPerson.IsVisible = false;
            if (Config.UserLogged)
            {
                lblperson.Text = Config.UserName;
                lblactiveclub.Text = Config.UserActiveClub;
                grdPerson.IsVisible = true;
            }
        }


        async void ShowPolitica_Clicked(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            string url = btn.ClassId;

            // An empty link opens nothing, and any failure to launch the browser is swallowed.
            if (url != "")
            {
                try
                {
                    await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
                }
                catch
                {

                }
            }
        }


    }
}
