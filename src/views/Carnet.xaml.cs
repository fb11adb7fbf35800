/*
 * Shows the logged-in user's membership card: a card image decoded from a base64 string, the
 * user's name and id, and a QR code built from a prefix plus the id. Each time the page appears
 * the card area is hidden. If a user is logged in the card is filled at once; otherwise a login
 * popup is pushed and the page waits for its register or back event. Message popups are pushed
 * over the page, and fields keep a reference to the open one so its back event or the hardware
 * back button can remove it.
 */
using Bellario.Clases;
using Bellario.Messages;
using System;
using System.IO;
using Xamarin.Forms;

using Newtonsoft.Json;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using ZXing.Common;
using Rg.Plugins.Popup.Services;
using RestSharp;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Carnet : ContentPage
    {

        /// <summary>
        /// Holds the open message popup, or null; it is set when shown and cleared by its own back
        /// handler.
        /// </summary>
        OkPage pageOK = null;
        ErrorPage pageError = null;
        /// <summary>
        /// Non-null while a login popup is open, which stops OnAppearing from pushing a second one
        /// each time the page reappears.
        /// </summary>
        LoginPage login = null;
        

        public Carnet()
        {
            InitializeComponent();
            this.CarnetPage.Title = Config.GetTitleApp(Config.GetLang("carnet"));
        }
        
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected override void OnAppearing()
        {
            // Hidden first so nothing is shown while logged out; Cargar makes it visible again
            // once the card is filled.
            espaicarnet.IsVisible = false;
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
                    PopupNavigation.Instance.PushAsync(login, true);
                }
            }
        }

        private void Cargar()
        {
            try
            {
                // An empty string means there is no card image, so the picture is not set and the
                // labels keep the black default.
                string strcarnet = Config.GetCarnetClient();
                Color normalcolor = Color.Black;
                if (strcarnet != "")
                {
                    normalcolor = Config.carnetnormalTextColor;
                    // User type "V" takes the VIP text colour instead of the normal one.
                    if (Config.TipusUsuari == "V") normalcolor = Config.carnetvipTextColor;

                    // The stream factory decodes the base64 text into bytes whenever the image
                    // source opens its stream.
                    imgcarnet.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(strcarnet)));
                }
                lblperson.Text = Config.UserName;
                lblpersonId.Text = Config.UserId;
                espaicarnet.IsVisible = true;
                QRCodeView.BarcodeValue = Config.QR_CARNET + Config.UserId;

                lblperson.TextColor = normalcolor;
                lblpersonId.TextColor = normalcolor;


            }
            catch
            {
                // Any exception while filling the card leaves the whole card area hidden.
                espaicarnet.IsVisible = false;
            }
        }

        private void Login_OnRegister(object sender, EventArgs e)
        {
            try
            {
                PopupNavigation.Instance.RemovePageAsync(login, true);
            }
            catch { }
            login = null;
            // After registering, the card is filled straight away rather than waiting for the page
            // to appear again.
            Cargar();
        }

        private void Login_OnBackButton(object sender, EventArgs e)
        {
            try
            {
                PopupNavigation.Instance.RemovePageAsync(login, true);
            }
            catch { }
            // Clearing the field means the next OnAppearing pushes the login popup again if the
            // user is still logged out.
            login = null;
        }

        private void ShowWsResult() {
        // Type 0 shows plain info, 1 an error and 2 a happy info popup; any other value shows
        // nothing.
        switch (cWSValnoria.wsReturnedMessageType) { 
                // informació
                case 0: ShowInfo(cWSValnoria.wsReturnedMessage,false); break;
                // error
                case 1: ShowError(cWSValnoria.wsReturnedMessage); break;
                // feliç
                case 2: ShowInfo(cWSValnoria.wsReturnedMessage,true); break;
            
            }
        }

        private async void ShowError(string str) {
            
            pageError = new ErrorPage(str);
            pageError.OnBack += pageError_OnBack;
            await PopupNavigation.Instance.PushAsync(pageError, true);
        }

        private async void ShowInfo(string str, Boolean happy)
        {
            
            pageOK = new OkPage(str, happy);
            pageOK.OnBack += pageOK_OnBack;
            await PopupNavigation.Instance.PushAsync(pageOK, true);

        }

        private void pageError_OnBack(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(pageError, true);
            pageError = null;
        }

        private void pageOK_OnBack(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(pageOK, true);
            
            pageOK = null;
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                if (pageError != null)
                {
                    PopupNavigation.Instance.RemovePageAsync(pageError, true);
                }
            }
            catch { }

            try
            {
                if (pageOK != null)
                {
                    PopupNavigation.Instance.RemovePageAsync(pageOK, true);                    
                }
            }
            catch { }

            // Returning true consumes the back press, so the page itself is never popped this way;
            // the press only closes an open message popup.
            return true;
        }
    }
}
