/*
 * Shows the logged-in user's name and active club and, on request, fetches a QR code from the web
 * service and shows it as an image with a caption. When no user is logged in, appearing pushes a
 * login pop-up, and this page is notified when that pop-up registers or goes back. Registering
 * removes the pop-up and fills in the user details, while going back only removes it. Failed
 * service calls are reported through an info or error pop-up chosen by the message type the
 * service left behind. The device back button only dismisses those pop-ups and never leaves the
 * page.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZXing;
using ZXing.Net.Mobile.Forms;

using Acr.UserDialogs;
using HtmlAgilityPack;
using Bellario.Clases;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccesQRGen : ContentPage
    {
        public IList<CentresClientQR> Centres { get; private set; }
        /// <summary>
        /// Each message pop-up field holds the pop-up currently shown, so its OnBack handler and
        /// OnBackButtonPressed can remove it, and it is set to null once dismissed through OnBack.
        /// </summary>
        private Messages.OkPage pageOK = null;
        private Messages.ErrorPage pageError = null;

        /// <summary>
        /// A non-null value means a login pop-up is already pending, which stops OnAppearing from
        /// pushing a second one each time the page reappears.
        /// </summary>
        private LoginPage login = null;

        private string latitude = "";
        private string longitude = "";

        private bool bFirst = true;

        public AccesQRGen ()
		{
			InitializeComponent ();
            
            AccesQRGenPage.Title = Config.GetTitleApp(Config.GetLang("genqr"));
            btnRead.Text = Config.GetLang("newqr");

            imgQR.IsVisible = false;
            lblinfoQR.IsVisible = false;
        }


        protected override void OnAppearing()
        {
            // Everything is hidden on each appearance, so a QR code or user details from an
            // earlier visit are not shown before the login state is checked again.
            grdPerson.IsVisible = false;
            imgQR.IsVisible = false;
            lblinfoQR.IsVisible = false;

            if (Config.UserLogged)
            {
                Cargar();
            } else
            {
                if (login == null)
                {
                    login = new LoginPage();

                    login.OnBackButton += Login_OnBackButton;
                    login.OnRegister += Login_OnRegister;

                    // The push is not awaited, so OnAppearing returns while the pop-up is still
                    // animating in.
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(login, true);
                }
            }
        }

        private void Cargar()
        {
            lblperson.Text = Config.UserName;
            lblactiveclub.Text = Config.UserActiveClub;
            grdPerson.IsVisible = true;

            imgQR.IsVisible = false;
            lblinfoQR.IsVisible = false;

            if (bFirst)
            {
            }
        }

        private void btnRead_Clicked(object sender, EventArgs e)
        {
            imgQR.IsVisible = false;
            lblinfoQR.IsVisible = false;

            try
            {
                // The loading dialog closes when the using block ends, whether the call returns or
                // throws. An exception is caught below and leaves the QR code hidden.
                using (UserDialogs.Instance.Loading("", null, null, true))
                {
                    string newQR = "";
                    string info = "";

                    // AskForQR returns false when the service call fails. In that case the message
                    // type and text it leaves in cWSValnoria decide which pop-up is shown.
                    if (!cWSValnoria.AskForQR("", ref newQR, ref info))
                    {
                        ShowWsResult();
                    } else
                    {
                        // A successful call that returns an empty string leaves the image and
                        // caption hidden.
                        if (newQR != "")
                        {
                            // newQR is base64 image data, and the factory decodes it into a new
                            // stream each time the image source reads it.
                            imgQR.Source = ImageSource.FromStream(() => { return new System.IO.MemoryStream(System.Convert.FromBase64String(newQR)); });
                            lblinfoQR.Text = info;
                            imgQR.IsVisible = true;
                            lblinfoQR.IsVisible = true;
                        }
                    }


                }
            } catch { }
        }

        private void lstCentres_SelectedIndexChanged(object sender, EventArgs e)
        {
            imgQR.IsVisible = false;
            lblinfoQR.IsVisible = false;

            try
            {

            }
            catch { }
        }

        private void Login_OnRegister(object sender, EventArgs e)
        {
            try
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(login, true);
            }
            catch { }

            // Clearing the field lets a later OnAppearing push a fresh login pop-up if the user is
            // still not logged in.
            login = null;

            Cargar();
        }

        private void Login_OnBackButton(object sender, EventArgs e)
        {
            try
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(login, true);
            }
            catch { }

            // Going back does not call Cargar, so the user details stay hidden until the page
            // appears again with a logged-in user.
            login = null;
        }

        private void ShowWsResult()
        {
            // Type 0 shows a plain info pop-up, 1 an error, and 2 an info pop-up with the happy
            // flag. Any other value shows nothing.
            switch (cWSValnoria.wsReturnedMessageType)
            {
                case 0: ShowInfo(cWSValnoria.wsReturnedMessage, false); break;
                case 1: ShowError(cWSValnoria.wsReturnedMessage); break;
                case 2: ShowInfo(cWSValnoria.wsReturnedMessage, true); break;
            }
        }

        private async void ShowError(string str)
        {
            pageError = new Messages.ErrorPage(str);

            pageError.OnBack += pageError_OnBack;

            // The caller does not wait for this, because the method is async void and ShowWsResult
            // calls it without awaiting.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageError, true);
        }

        private async void ShowInfo(string str, bool happy)
        {
            pageOK = new Messages.OkPage(str, happy);

            pageOK.OnBack += pageOK_OnBack;

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageOK, true);
        }

        private void pageError_OnBack(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageError, true);

            pageError = null;
        }

        private void pageOK_OnBack(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageOK, true);

            pageOK = null;
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                if (pageError != null)
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageError, true);
                }
            } catch { }

            try
            {
                if (pageOK != null)
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageOK, true);
                }
            }
            catch { }

            // Returning true consumes the back press, so the page stays open and only the message
            // pop-ups above are removed. The pop-up fields are not reset here.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
