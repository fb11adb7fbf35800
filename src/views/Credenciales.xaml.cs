/*
 * Lets a signed-in user change their stored user identifier, password or both through the
 * cWSValnoria service. When the page appears it shows the user's details, or opens a login popup
 * if nobody is signed in. Every edit re-runs SetButton, which shows the send button only when the
 * entries form a valid request. Sending calls the service and updates Clases.Config on success.
 * The result then appears in a message popup, which the back handlers can close through the pageOK
 * and pageError fields.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Credenciales : ContentPage
    {
        /// <summary>
        /// These hold the result popup that is currently open, so its OnBack handler and
        /// OnBackButtonPressed can remove it; each is null when no such popup is open.
        /// </summary>
        Messages.OkPage pageOK = null;
        Messages.ErrorPage pageError = null;

        /// <summary>
        /// Holds the login popup while it is open and is null otherwise, so OnAppearing does not
        /// push a second one each time the page reappears.
        /// </summary>
        LoginPage login = null;
        public Credenciales()
        {
            InitializeComponent();
            // Every visible text comes from Clases.Config.GetLang by key, so the page follows the
            // configured language.
            CredencialesPage.Title = Clases.Config.GetTitleApp(Clases.Config.GetLang("credencials"));
            btnEnviar.Text = Clases.Config.GetLang("enviar");
            lblnewuser.Text = Clases.Config.GetLang("nouident");
            lblnewuserconfirm.Text = Clases.Config.GetLang("nouidentconf");
            lblnewuserpas.Text = Clases.Config.GetLang("novaclau");
            lblnewuserpasconfirm.Text = Clases.Config.GetLang("novaclauconf");
            lblcuruser.Text = Clases.Config.GetLang("tutelf");
            lblcuruserpas.Text = Clases.Config.GetLang("tucodigo");
        }

        protected override void OnAppearing()
        {
            // Both grids start hidden and only Cargar shows them, so a user who is not signed in
            // sees nothing until the login popup raises OnRegister.
            grdPerson.IsVisible = false;
            grddatos.IsVisible = false;
            if (Clases.Config.UserLogged)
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
                    PopupNavigation.Instance.PushAsync(login,true);
                }
            }
        }
        /// <summary>
        /// Fills the name and active club from Config and shows the grids, but keeps the send
        /// button hidden until SetButton finds a valid set of entries.
        /// </summary>
        private void Cargar()
        {
            lblperson.Text = Clases.Config.UserName;
            lblactiveclub.Text = Clases.Config.UserActiveClub;
            grdPerson.IsVisible = true;
            grddatos.IsVisible = true;
            btnEnviar.IsVisible = false;
        }
        /// <summary>
        /// After a successful login the popup is removed, the reference is cleared so a later
        /// OnAppearing may push a fresh one, and the details are loaded.
        /// </summary>
        private void Login_OnRegister(object sender, EventArgs e)
        {
            try
            {
                // Any exception from the removal is swallowed, so the reference is still cleared
                // afterwards.
                PopupNavigation.Instance.RemovePageAsync(login, true);
            }
            catch { }
            login = null;
            Cargar();
        }

        /// <summary>
        /// Going back from the login popup only dismisses it, and the grids stay hidden.
        /// </summary>
        private void Login_OnBackButton(object sender, EventArgs e)
        {
            try
            {
                PopupNavigation.Instance.RemovePageAsync(login, true);
            }
            catch { }
            login = null;
        }
        /// <summary>
        /// Maps the service's message type: 0 opens OkPage with happy false, 1 opens ErrorPage and
        /// 2 opens OkPage with happy true; any other value shows nothing.
        /// </summary>
        private void ShowWsResult()
        {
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
        /// <summary>
        /// Each call creates a new popup and stores it in pageError, replacing any earlier
        /// reference.
        /// </summary>
        private async void ShowError(string str)
        {
            pageError = new Messages.ErrorPage(str);
            pageError.OnBack += pageError_OnBack;
            await PopupNavigation.Instance.PushAsync(pageError, true);
        }
        private async void ShowInfo(string str, bool happy)
        {
            pageOK = new Messages.OkPage(str,happy);
            pageOK.OnBack += pageOK_OnBack;
            await PopupNavigation.Instance.PushAsync(pageOK, true);
        }
        /// <summary>
        /// Removes the popup and clears the field, so OnBackButtonPressed will not try to remove it
        /// again.
        /// </summary>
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
        /// <summary>
        /// Returning true marks the hardware back press as handled, so the page itself stays and
        /// the press only closes an open message popup.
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
                }
            }
            catch { }
            return true;

        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// An empty new value means "keep the current one". For example, with current user "ana",
        /// current password "1234", new user "bob" and its confirmation "bob", and both password
        /// fields empty, the button shows; changing the confirmation to "bo" hides it.
        /// </summary>
        private void SetButton()
        {
            string curuser = "";
            string curpass = "";
            string newuser = "";
            string newuserconfirm = "";
            string newpass = "";
            string newpassconfirm = "";
            curuser = txtcuruser.Text;
            curpass = txtcuruserpas.Text;
            newuser = txtnewuser.Text;
            newuserconfirm = txtnewuserconfirm.Text;
            newpass = txtnewuserpas.Text;
            newpassconfirm = txtnewuserpasconfirm.Text;

            // Entries report null before anything is typed, so each value is normalised to an
            // empty string first.
            if (curuser == null) curuser = "";
            if (curpass == null) curpass = "";
            if(newuser == null) newuser = "";
            if(newuserconfirm == null) newuserconfirm = "";
            if(newpass == null) newpass = "";
            if(newpassconfirm == null) newpassconfirm = "";

            // Only the new values are trimmed, so a current user made only of spaces still counts
            // as filled in.
            newuser = newuser.Trim();
            newuserconfirm = newuserconfirm.Trim();
            newpass = newpass.Trim();
            newpassconfirm = newpassconfirm.Trim();

            // The button starts visible and each failed rule hides it; no later step shows it
            // again.
            btnEnviar.IsVisible = true;
            if(curuser != "")
            {
                if(newuser == "" && newuserconfirm == "")
                {

                }
                else
                {
                    if (newuser == "")
                        btnEnviar.IsVisible = false;
                    if (newuserconfirm == "")
                        btnEnviar.IsVisible = false;
                }
            }
            if(curpass != "")
            {
                if(newpass == "" && newpassconfirm == "")
                {

                }
                else
                {
                    if (newpass == "")
                        btnEnviar.IsVisible = false;
                    if (newpassconfirm == "")
                        btnEnviar.IsVisible = false;
                }
            }
            // Both current credentials are required, whatever is being changed.
            if (curuser == "" || curpass == "") 
                btnEnviar.IsVisible = false;
            if (btnEnviar.IsVisible)
            {
                if(newuser != "" || newuserconfirm != "")
                {
                    if (newuser == "" || newuserconfirm == "")
                    {
                        btnEnviar.IsVisible = false;
                    }
                }
                if(newpass != "" || newpassconfirm != "")
                {
                    if (newpassconfirm == "" || newpassconfirm == "")
                    {
                        btnEnviar.IsVisible = false;
                    }
                }
                // A new value has to match its confirmation exactly after trimming.
                if (newuser != newuserconfirm) btnEnviar.IsVisible = false;
                if (newpass != newpassconfirm) btnEnviar.IsVisible = false;
                // With neither a new user nor a new password there is nothing to send.
                if (newuser == "" && newpass == "") btnEnviar.IsVisible = false;
            }

        }
        /// <summary>
        /// Only the first field of each new pair is sent, because SetButton has already required it
        /// to match its confirmation.
        /// </summary>
        async void btnEnviar_Clicked(object sender, EventArgs e)
        {

            string curuser = "";
            string curpass = "";
            string newUserID = "";
            string newPassword = "";
            curuser = txtcuruser.Text;
            curpass = txtcuruserpas.Text;
            newUserID = txtnewuser.Text;
            newPassword = txtnewuserpas.Text;
            
            if (newUserID == null) newUserID = "";
            if (newPassword == null) newPassword = "";
            curuser = curuser.Trim();
            curpass = curpass.Trim();
            newUserID = newUserID.Trim();
            newPassword = newPassword.Trim();

            // The loading overlay stays up until the using block disposes it, covering the
            // one-second pause and the service call.
            using (UserDialogs.Instance.Loading("", null, null, true, MaskType.Black))
            {
                await Task.Delay(1000);
                // On success the stored credentials are replaced by the new values that were given
                // (an empty one means no change), and every field is cleared.
                if(cWSValnoria.CustomerCredentialsChange(curuser, curpass, newUserID, newPassword))
                {
                    // On success the stored credentials are replaced by the new values that were
                    // given (an empty one means no change), and every field is cleared.
                    if (newUserID != "") Clases.Config.USERAPP = newUserID;
                    if (newPassword != "") Clases.Config.USERAPPKEY = newPassword;
                    txtcuruser.Text = "";
                    txtcuruserpas.Text = "";
                    txtnewuser.Text = "";
                    txtnewuserconfirm.Text = "";
                    txtnewuserpas.Text = "";
                    txtnewuserpasconfirm.Text = "";
                }
                // The service's message is shown whether the change succeeded or not.
                ShowWsResult();
            }

        }

        /// <summary>
        /// Each entry's TextChanged handler re-checks the whole form, so the button follows every
        /// keystroke.
        /// </summary>
        private void txtnewuser_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetButton();
        }

        private void txtnewuserconfirm_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetButton();
        }

        private void txtnewuserpas_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetButton();
        }

        private void txtnewuserpasconfirm_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetButton();
        }

        private void txtcuruserpas_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetButton();
        }

        private void txtcuruser_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetButton();
        }

        /// <summary>
        /// When the current-user field loses focus with both new-user fields empty, the trimmed
        /// current user is copied into both. For example, " ana " becomes "ana" in both fields. The
        /// pair then matches, so a change of password alone still passes SetButton, and setting
        /// Text raises TextChanged, which re-runs SetButton.
        /// </summary>
        private void txtcuruser_Unfocused(object sender, FocusEventArgs e)
        {
            string curuser = "";
            string newuser = "";
            string newuserconfirm = "";
            curuser = txtcuruser.Text;
            newuser = txtnewuser.Text;
            newuserconfirm = txtnewuserconfirm.Text;
            if (curuser == null) curuser = "";
            if (newuser == null) newuser = "";
            if (newuserconfirm == null) newuserconfirm = "";
            curuser = curuser.Trim();
            newuser = newuser.Trim();
            newuserconfirm = newuserconfirm.Trim();
            if (curuser != "")
            {
                if (newuser == "" && newuserconfirm == "")
                {
                    txtnewuser.Text = curuser;
                    txtnewuserconfirm.Text = curuser;
                }
            }
        }
    }
}
