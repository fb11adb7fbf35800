/*
 * Lets a user type a free-text message and send it through cWSValnoria.Escribenos, then shows the
 * service's reply in a popup. When the page appears without a logged-in user, it pushes a login
 * popup. The register event from that popup closes it and fills in the user details, while its
 * back event only closes it. The open popups are kept in fields so that their back handlers and
 * the hardware back button can remove them.
 */
using Bellario.Clases;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Threading.Tasks;
using RestSharp;
using Newtonsoft.Json.Linq;
using Bellario.Messages;
namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Escribenos : ContentPage
    {
        /// <summary>
        /// Holds the result popup that is currently shown, so pageOK_OnBack and OnBackButtonPressed
        /// can remove it; it is null when no such popup is open.
        /// </summary>
        private OkPage pageOK = null;
        private ErrorPage pageError = null;
        /// <summary>
        /// Non-null while the login popup is open, which stops OnAppearing from pushing a second
        /// login popup when the page appears again.
        /// </summary>
        private LoginPage login = null;
        public Escribenos()
        {
            InitializeComponent();
            EscribenosPage.Title = Config.GetTitleApp(Config.GetLang("escribenos"));
            btnEnviar.Text = Config.GetLang("enviar");
            txteditor.Placeholder = Config.GetLang("maxescriunos");
            lblinfo.Text = Config.GetLang("infoescriunos");

        }

  
        protected override void OnAppearing()
        {
            // Hides the user details grid each time the page appears; Cargar shows it again only
            // for a logged-in user.
            grdPerson.IsVisible = false;
            if (Config.UserLogged)
            {
                Cargar();
            }
            else
            {
                if (login == null)
                {
                    login = new LoginPage();
                    login.OnBackButton += Login_OnBackButton;
                    login.OnRegister += Login_OnRegister;
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(login, true);
                }
            }
        }
        private void Cargar ()
        {
            lblperson.Text = Config.UserName;
            lblactiveclub.Text = Config.UserActiveClub;
            // Cargar is also reached from Login_OnRegister, so the user grid is shown only if
            // Config.UserLogged is true at that point; the write grid is shown either way.
            if (Config.UserLogged)
            {
                grdPerson.IsVisible = true;
            }
            grdwrite.IsVisible = true;
        }
        private void Login_OnRegister(object sender, EventArgs e)
        {
            try { Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(login, true); } catch { }
            // Clearing the field lets OnAppearing push a fresh login popup the next time the page
            // appears.
            login = null;
            Cargar();
        }
        private void Login_OnBackButton(object sender, EventArgs e)
        {
            try { Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(login, true); } catch { }
            login = null;
        }
        private void ShowWsResult()
        {
            // Type 0 shows an OkPage with happy false, 1 shows an ErrorPage and 2 shows an OkPage
            // with happy true; any other value shows nothing.
            switch (cWSValnoria.wsReturnedMessageType)
            {
                case 0:
                    ShowInfo(cWSValnoria.wsReturnedMessage, false);
                    break;
                case 1:
                    ShowError(cWSValnoria.wsReturnedMessage);
                    break;
                case 2:
                    ShowInfo(cWSValnoria.wsReturnedMessage, true);
                    break;
            }
        }
        private async void ShowError(string str)
        {
            this.pageError = new ErrorPage(str);
            this.pageError.OnBack += pageError_OnBack;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(this.pageError, true);
        }
        private async void ShowInfo(string str, bool happy)
        {
            this.pageOK = new OkPage(str, happy);
            this.pageOK.OnBack += pageOK_OnBack;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(this.pageOK, true);
        }
        void pageError_OnBack(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this.pageError, true);
            pageError = null;
        }
        void pageOK_OnBack(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this.pageOK, true);
            pageOK = null;
        }
        protected override bool OnBackButtonPressed()
        {
            try { if (pageError != null) Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageError, true); } catch { }
            try { if (pageOK != null) Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageOK, true); } catch { }
            // Returning true consumes the back press, so the page stays open and only the result
            // popups that are open get removed.
            return true;
        }
        private async void btnEnviar_Clicked(object sender, EventArgs e)
        {
            try
            {
                string texto = (txteditor.Text ?? "").Trim();
                // Example: "Hola\nadios" becomes "Hola.adios". Trimming runs first, so newlines at
                // either end are dropped rather than turned into periods.
                texto = texto.Replace("\n", ".");
                // Empty or whitespace-only input sends nothing and shows no popup.
                if (texto != "")
                {
                    // The loading mask stays up until the using block disposes it, and the delay
                    // keeps it visible for at least a second.
                    using (var dialog = UserDialogs.Instance.Loading("", maskType: MaskType.Black))
                    {
                        await Task.Delay(1000);
                        if (!cWSValnoria.Escribenos(texto))
                        {
                        }
                        // The popup is chosen from the message type that the service stored,
                        // whatever Escribenos returned.
                        ShowWsResult();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the service call, is shown in an error popup
                // with its message.
                ShowError(ex.Message.ToString());
            }
        }


    }
}
