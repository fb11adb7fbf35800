/*
 * Lets a logged-in user pick a PDF, upload it as Base64 through cWSValnoria.DocumentUpload, and
 * see the service's answer in a popup. On appearing, the page either fills in the user's details
 * through Cargar or pushes a LoginPage popup. That popup's register and back events both remove
 * it, but only registering goes on to Cargar. The send button stays disabled until chkCovid is
 * ticked, and every send attempt unticks it again.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Bellario.Clases;
using Bellario.Controls;
using Bellario.Messages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Covid : ContentPage
    {
        /// <summary>
        /// These fields hold the popups currently shown, so that their back handlers and
        /// OnBackButtonPressed can remove them; each is null when that popup is not open.
        /// </summary>
        private OkPage pageOK = null;
        private ErrorPage pageError = null;
        private LoginPage login = null;

        public Covid()
        {
            InitializeComponent();
            CovidPage.Title = Config.GetTitleApp(Config.GetLang("covid"));
            btnEnviar.Text = Config.GetLang("enviar");
            lblcovid.Text = Config.GetLang("checkcovid");
            btnEnviar.IsEnabled = false;
        }

        #region login

        protected override void OnAppearing()
        {
            // Hidden first so that a user who is not logged in sees no details while the login
            // popup is up.
            grdPerson.IsVisible = false;
            if (Config.UserLogged)
            {
                Cargar();
            }
            else
            {
                // The null check stops a repeated appearance from stacking a second login popup
                // while one is still open; both login handlers set the field back to null when it
                // closes.
                if (login == null)
                {
                    login = new LoginPage();
                    login.OnBackButton += Login_OnBackButton;
                    login.OnRegister += Login_OnRegister;
                    PopupNavigation.Instance.PushAsync(login);
                }
            }
        }

        private void Cargar()
        {
            lblperson.Text = Config.UserName;
            lblactiveclub.Text = Config.UserActiveClub;
            if (Config.UserLogged)
            {
                grdPerson.IsVisible = true;
            }
            grdwrite.IsVisible = true;
            // Resetting both on every load means the send button starts disabled until the box is
            // ticked again.
            btnEnviar.IsEnabled = false;
            chkCovid.IsChecked = false;
        }

        private void Login_OnRegister(object sender, EventArgs e)
        {
            try
            {
                PopupNavigation.Instance.RemovePageAsync(login);
            }
            catch { }
            login = null;
            Cargar();
        }

        private void Login_OnBackButton(object sender, EventArgs e)
        {
            try
            {
                PopupNavigation.Instance.RemovePageAsync(login);
            }
            catch { }
            // Unlike registering, backing out does not call Cargar, so the details grid stays
            // hidden.
            login = null;
        }

        #endregion

        #region messages

        private void ShowWsResult()
        {
            // Type 0 shows an info popup with happy false, 1 shows an error popup, and 2 shows an
            // info popup with happy true; any other value shows nothing.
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

        async void ShowError(string str)
        {
            pageError = new ErrorPage(str);
            pageError.OnBack += pageError_OnBack;
            await PopupNavigation.Instance.PushAsync(pageError);
        }

        async void ShowInfo(string str,bool happy)
        {
            pageOK = new OkPage(str,happy);
            pageOK.OnBack += pageOK_OnBack;
            await PopupNavigation.Instance.PushAsync(pageOK);
        }

        void pageError_OnBack(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(pageError);
            pageError = null;
        }

        void pageOK_OnBack(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(pageOK);
            pageOK = null;
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                if (pageError != null)
                {
                    PopupNavigation.Instance.RemovePageAsync(pageError);
                }
            }
            catch { }

            try
            {
                if (pageOK != null)
                {
                    PopupNavigation.Instance.RemovePageAsync(pageOK);
                }
            }
            catch { }
            // Returning true consumes the back press, so the hardware back button never pops this
            // page; the popup fields are left as they are.
            return true;
        }

        #endregion

        private async void btnEnviar_Clicked(object sender, EventArgs e)
        {
            try
            {
                var filename = "";
                var filecontent = "";
                var pickOptions = new PickOptions()
                {
                    FileTypes = FilePickerFileType.Pdf,
                    PickerTitle = "PDF"
                };
                FileResult fileresult = await FilePicker.PickAsync(pickOptions);
                using (UserDialogs.Instance.Loading("", null, null, true, MaskType.Black))
                {
                    // The overlay stays up for two seconds before the file is read, even when the
                    // pick was cancelled.
                    await Task.Delay(2000);
                    if (fileresult != null)
                    {
                        filename = fileresult.FileName.ToString();
                        filecontent = Convert.ToBase64String(System.IO.File.ReadAllBytes(fileresult.FullPath));
                    }
                    // The content stays empty when the picker was cancelled (null result) or the
                    // file had no bytes; in that case nothing is uploaded and no popup appears.
                    if (filecontent != "")
                    {
                        // The return value is not used; the popup comes only from the message type
                        // and text that cWSValnoria holds after the call.
                        if (!cWSValnoria.DocumentUpload(filename, filecontent, Config.UserId))
                        {
                        }
                        ShowWsResult();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from picking, reading or uploading are shown as an error popup with
                // the exception message.
                ShowError(ex.Message.ToString());
            }
            // Runs after success, cancellation or failure; unticking fires
            // chkCovid_CheckedChanged, which disables the send button again.
            chkCovid.IsChecked = false;
        }

        private void chkCovid_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            btnEnviar.IsEnabled = chkCovid.IsChecked;
        }

    }
}
