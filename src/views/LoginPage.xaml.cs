/*
 * Runs a popup where the user registers the app with a phone number and an activation code. The
 * constructor fills the labels with localized text and fills the fields from stored config. The
 * fields stay locked unless no registration is stored. Validating sends both values and a Wi-Fi
 * identifier to the web service, then shows a result popup chosen by the service's static message
 * type. The result, error and recovery popups are kept in fields so the back handlers can remove
 * them later. OnRegister and OnBackButton tell the host page about registration and closing.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Threading.Tasks;
using Bellario.Clases;
using Bellario.Messages;
using Rg.Plugins.Popup.Pages;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : PopupPage
    {

        OkPage pageOK;
        ErrorPage pageError;
        RecoverKeys RecupPage;
        public event EventHandler OnRegister;
        public event EventHandler OnBackButton;
        private bool bregister = false;

        public LoginPage()
        {
            InitializeComponent();
            lbllogin.Text=Config.GetLang("login");
            txtphone.Placeholder = "";
            txtactivationcode.Placeholder ="";
            lblUserName.Text = Config.GetLang("tutelf");
            lblPassword.Text = Config.GetLang("tucodigo");
            lblrecover.Text = Config.GetLang("recoverkey");
            lblSaveLogin.Text = Config.GetLang("recordaruser");

            var recupgesture = new TapGestureRecognizer();
            recupgesture.Tapped += Lblrecover_tap_Tapped;
            lblrecover.GestureRecognizers.Add(recupgesture);
            txtactivationcode.Text = Config.USERAPPKEY;
            txtphone.Text = Config.USERAPP;
            // Only an empty string counts as unregistered; a null value leaves bregister false and
            // the fields locked.
            if (Config.APPRegistered == "") bregister = true;

            txtphone.IsReadOnly = true;
            txtactivationcode.IsReadOnly = true;
            btnUnlock.IsEnabled = true;
            if (bregister)
            {
                txtphone.IsReadOnly = false;
                txtactivationcode.IsReadOnly = false;
                btnUnlock.IsEnabled =false ;
            }

        }

        private void Lblrecover_tap_Tapped(object sender, EventArgs e)
        {
            ShowRecover();
        }

        private async void btnValidar_Clicked(object sender, EventArgs e)
        {
            var activation = txtactivationcode.Text.Trim();
            var phonenumber = txtphone.Text.Trim();
            var wifiid = Utils.GetMACWiffi();
            // Both values are required; if either is empty the click does nothing and shows no
            // message.
            if (activation!="" && phonenumber!="")
            {
                // The loading overlay is disposed when the using block ends, so it is gone before
                // the result popup below is pushed.
                using (UserDialogs.Instance.Loading("", null, null, true, MaskType.Black))
                {

                    await Task.Delay(1000);

                    if (cWSValnoria.RegisterAPP(activation, phonenumber, wifiid,chkSaveLogin.IsChecked))
                    {
                                txtactivationcode.IsEnabled = false;
                                txtphone.IsEnabled = false;
                                btnUnlock.IsEnabled = true;
                                bregister = false;
                                Config.UserLogged = true;
                                // On success, listeners get OnRegister here and again when the
                                // info popup is closed in pageOK_OnBack.
                                OnRegister?.Invoke(this, null);
                       
                    }

                }

                // Runs after both success and failure, reading the message that RegisterAPP left
                // in cWSValnoria's static fields.
                ShowWsResult();
            }

        }

        /// <summary>
        /// Clears the stored registration, then reverses the constructor's locking so new values
        /// can be entered and validated.
        /// </summary>
        private void btnUnlock_Clicked(object sender, EventArgs e)
        {
            Config.DesRegistrar();
            txtphone.IsEnabled = true;
            txtphone.IsReadOnly = false;
            txtactivationcode.IsEnabled = true;
            txtactivationcode.IsReadOnly = false;
            btnUnlock.IsEnabled = false;
            bregister = true;
        }

        /// <summary>
        /// Message type 0 shows a plain info popup, 1 shows an error popup, and 2 shows an info
        /// popup with happy set to true. Any other value shows nothing.
        /// </summary>
        private void ShowWsResult()
        {
            switch (cWSValnoria.wsReturnedMessageType)
            {
                case 0:
                    ShowInfo(cWSValnoria.wsReturnedMessage,false);
                    break;
                case 1:
                    ShowError(cWSValnoria.wsReturnedMessage);
                    break;
                case 2:
                    ShowInfo(cWSValnoria.wsReturnedMessage,true);
                    break;
            }

        }

        private async void ShowRecover()
        {
            // The null check stops a second recovery popup from being pushed while one is open;
            // RecupPage_OnBackButton resets the field.
            if (RecupPage==null)
            {
                RecupPage = new RecoverKeys();
                RecupPage.OnBackButton += RecupPage_OnBackButton;
                await PopupNavigation.Instance.PushAsync(RecupPage);
            }
        }

        private void RecupPage_OnBackButton(object sender, EventArgs e)
        {
            if (RecupPage != null)
            {
                // The removal is not awaited, so the field is cleared before the popup has
                // finished closing.
                PopupNavigation.Instance.RemovePageAsync(RecupPage);
            }
            RecupPage = null;
        }

        private async void ShowError(string str)
        {
            pageError = new ErrorPage(str);
            pageError.OnBack += pageError_OnBack;
            await PopupNavigation.Instance.PushAsync(pageError, true);
        }

        /// <summary>
        /// Replaces pageOK with no check, so an earlier info popup stays on the stack without a
        /// reference.
        /// </summary>
        private async void ShowInfo(string str,bool happy)
        {
            pageOK = new OkPage(str,happy);
            pageOK.OnBack += pageOK_OnBack;
            await PopupNavigation.Instance.PushAsync(pageOK, true);
        }

        private void pageOK_OnBack(object sender, EventArgs e)
        {
            if (pageOK!=null)
            {
                PopupNavigation.Instance.RemovePageAsync(pageOK,true);
            }
            pageOK = null;
            // Closing any info popup raises OnRegister, even one shown after a failed registration
            // with message type 0 or 2.
            OnRegister?.Invoke(this, null);
        }

        private void pageError_OnBack(object sender, EventArgs e)
        {
            if (pageError != null)
            {
                PopupNavigation.Instance.RemovePageAsync(pageError, true);
            }
            pageError = null;
        }
       
        /// <summary>
        /// Returning true keeps the platform from handling Back itself. Exceptions from removing
        /// the popups are swallowed so that OnBackButton is still raised. The fields are not
        /// cleared here.
        /// </summary>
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
                    OnRegister?.Invoke(this, null);
                }
                 
            }
            catch { }
            OnBackButton?.Invoke(this, null);
            return true;
       
        }

        private void btnClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                OnBackButton?.Invoke(this, null);
            }
            catch { }
            // Runs after OnBackButton whether or not a handler threw, reapplying the current
            // language with the second argument set to true.
            Config.SetLanguage(Config.getcurrentlanguage(),true);

        }

    }
}
