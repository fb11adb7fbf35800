/*
 * Shows the signed-in user's name and active club, refreshed each time the page appears, and
 * closes the app through a platform service from the dependency service. The forget-login checkbox
 * appears only when Config.SaveLogin is set, and ticking it clears that flag before closing.
 */
using System;

using Bellario.Clases;
using Bellario.Messages;
using Bellario.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bellario.views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloseApp : ContentPage {
        OkPage pageOK = null;
        ErrorPage pageError = null;

        public CloseApp() {
            InitializeComponent();
            CloseAppPage.Title = Config.GetTitleApp(Config.GetLang("sortir"));
            lblSaveLogin.Text = Config.GetLang("oblidauser");
            chkSaveLogin.IsVisible = false;
            lblSaveLogin.IsVisible = false;
            if (Config.SaveLogin) {
                chkSaveLogin.IsVisible = true;
                lblSaveLogin.IsVisible = true;
            }
        }

        protected override void OnAppearing() {
            grdPerson.IsVisible = true;
            btnSortir.IsVisible = true;
            // Labels are reloaded on every appearance, so changes to Config made elsewhere show
            // here.
            Cargar();
        }

        void Cargar() {
            lblperson.Text = Config.UserName;
            lblactiveclub.Text = Config.UserActiveClub;
            grdPerson.IsVisible = true;
            btnSortir.IsVisible = true;
        }

        void btnSortir_Clicked(System.Object sender, System.EventArgs e) {
            // An unticked box leaves SaveLogin as it was.
            if (chkSaveLogin.IsChecked) Config.SaveLogin = false;
            ICloseApplication closer = DependencyService.Get<ICloseApplication>();
            // With no registered platform implementation the button does nothing.
            if (closer == null) return;
            closer.closeApplication();
        }
    }
}
