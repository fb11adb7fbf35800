/*
 * Shows the logged-in user's name and active club and lets them start a ten-second NFC scan. The
 * constructor attaches Device_NewTag to the NFC service's NewTag event. A tag that arrives while a
 * scan is armed has its first NDEF record's payload decoded as ASCII and passed to
 * cWSValnoria.CAC. The message type and text then stored on cWSValnoria choose an OK or error
 * popup. When no user is logged in, OnAppearing pushes a login popup, and registering through it
 * loads the user panel.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Bellario.Clases;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Poz1.NFCForms.Abstract;
using System.Text;
using Bellario.Messages;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccesNFC : ContentPage
    {
        /// <summary>
        /// These hold the result popups currently on screen and are null when none is shown, so the
        /// back handlers know what to remove.
        /// </summary>
        OkPage pageOK = null; ErrorPage pageError = null;
        LoginPage login = null;

        /// <summary>
        /// Device_NewTag ignores tags unless this flag is set; it is set by the button and cleared
        /// after any tag event or after the ten-second wait.
        /// </summary>
        bool bNFCScan = false;
        string sTag = "";
        public AccesNFC()
        {
            InitializeComponent();
            AccesNFCPage.Title = Config.GetTitleApp(Config.GetLang("accesonfc"));
            lblInfo.Text = Config.GetLang("clickbutton");
            DependencyService.Get<INfcForms>().NewTag += Device_NewTag;
        }
       
        protected override void OnAppearing()
        {
            // Hidden on every appearance so the panel and button show only after Cargar runs for a
            // logged-in user.
            grdPerson.IsVisible = false;
            btnNFC.IsVisible = false;
            if (Config.UserLogged)
            {
                Cargar();
            }
            else
            {
                // The null check stops a second login popup from being pushed if the page
                // reappears while one is still open.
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
            lblperson.Text = Config.UserName;
            lblactiveclub.Text = Config.UserActiveClub;
            grdPerson.IsVisible = true;
            btnNFC.IsVisible = true;
        }
        private async void btnNFC_Clicked(object sender, EventArgs e)
        {
            // Arms the scan and clears the previous tag before the loading dialog opens.
            bNFCScan = true;
            sTag = "";
            string strWait = "reading NFC ...";
            using (var dialog = UserDialogs.Instance.Loading(strWait, null, null, true, MaskType.Black))
            {
                // The loading dialog stays up for 10000 ms and closes when the using block
                // disposes it; the scan is disarmed whether or not a tag arrived.
                await Task.Delay(10000);
                bNFCScan = false;
            }
        }

        private void Device_NewTag(object sender, NfcFormsTag e)
        {
            try
            {

                // The non-short-circuit & evaluates both operands; the tag is read only when NDEF
                // is supported and a scan is armed.
                if (e.IsNdefSupported & bNFCScan)
                {
                    // Only the first record is read; any exception while decoding or checking
                    // falls into the catch, which resets sTag.
                    sTag = Encoding.ASCII.GetString(e.NdefMessage[0].Payload);
                    ComprovarAcces(sTag);
                }

            }
            catch { sTag = ""; }


            // Disarming after any tag means one tap leads to at most one access check.
            bNFCScan = false;
        }
      

        async private void ComprovarAcces(string data)
        {
            try
            {
                using (var dialog = UserDialogs.Instance.Loading("", null, null, true, MaskType.Black))
                {

                    await Task.Delay(1000);

                    // The popup shown afterwards depends on the message type and text read from
                    // cWSValnoria, not on this return value.
                    if (cWSValnoria.CAC(data, "0", "0"))
                    {
                    }

                    ShowWsResult();
                }
            }
            catch { }

        }

        private void Login_OnRegister(object sender, EventArgs e)
        {
            try
            {
                // Removal errors are swallowed so the reference is still cleared and the user
                // panel still loads.
                PopupNavigation.Instance.RemovePageAsync(login, true);
            }
            catch { }
            login = null;
            Cargar();
        }
        private void Login_OnBackButton(object sender, EventArgs e)
        {
            try
            {
                PopupNavigation.Instance.RemovePageAsync(login, true);
            }
            catch { }
            login = null;
        }



        private void ShowWsResult()
        {
            // Type 0 shows an OK popup with happy false, 1 an error popup, and 2 an OK popup with
            // happy true; any other value shows nothing.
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
            pageError = new ErrorPage(str); pageError.OnBack += pageError_OnBack;
            await PopupNavigation.Instance.PushAsync(pageError, true);
        }
        private async void ShowInfo(string str, bool happy)
        {
            pageOK = new OkPage(str, happy); pageOK.OnBack += pageOK_OnBack;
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
                if (pageError != null) { 
                    PopupNavigation.Instance.RemovePageAsync(pageError, true); }
            }
            catch { }
            try
            {
                if (pageOK != null) 
                { PopupNavigation.Instance.RemovePageAsync(pageOK, true); }
            }
            catch { }
            // Returning true keeps the hardware back button from leaving this page; it only
            // dismisses an open result popup.
            return true;

        }
    }
}
