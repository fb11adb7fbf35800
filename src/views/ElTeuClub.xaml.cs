/*
 * Shows the logged-in member's active club: its name, web address, email, phone, postal address
 * and an embedded map, plus a button that opens a route link. On each appearance, a logged-in user
 * gets the club details from the cached Config.Centres string, which cWSValnoria.ActiveClubsGet is
 * asked to fill when it is empty. A user who is not logged in gets a login popup instead, and
 * registering through it loads the page. Result popups are kept in fields so the hardware back
 * button can close them, and that button is always reported as handled.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Bellario.Messages;
using Bellario.Clases;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElTeuClub : ContentPage
    {
        /// <summary>
        /// Each field holds the popup currently shown, or null when none is open; the close
        /// handlers reset them.
        /// </summary>
        private OkPage pageOK = null;
        private ErrorPage pageError = null;
        private LoginPage login = null;
        public ElTeuClub()
        {
            InitializeComponent();
            ElTeuClubPage.Title = Config.GetTitleApp(Config.GetLang("tuclub"));
            
            // The labels take taps through gesture recognizers, and each handler reads the label
            // text at tap time, so it uses whatever Cargar last wrote.
            this.lblweb.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => OnWebClicked())
            });
            this.lblmail.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => OnMailClicked())
            });
            this.lblphone.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => OnTelClicked())
            });

            btnNavegar.Text = Config.GetLang("navegar");
        }
        private async void OnWebClicked()
        {
            string url = lblweb.Text;
            await Xamarin.Essentials.Browser.OpenAsync(url, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
        }
        private async void OnMailClicked()
        {
            // Prefixing the scheme turns the plain address into a mailto: URL that the browser
            // call hands to the platform.
            string url = "mailto:" +  lblmail.Text;
            await Xamarin.Essentials.Browser.OpenAsync(url, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
        }
        private async void OnTelClicked()
        {
            string url = "tel:" + lblphone.Text;
            await Xamarin.Essentials.Browser.OpenAsync(url, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
        }
        protected override void OnAppearing()
        {
            // The member section stays hidden until Cargar shows it, so nothing personal sits
            // behind the login popup.
            grdPerson.IsVisible = false;
            if (Config.UserLogged)
            {
                Cargar();
            }
            else
            {
                // This guard stops a reappearance while the popup is open from pushing a second
                // login.
                if (this.login == null)
                {
                    login = new LoginPage();
                    login.OnBackButton += Login_OnBackButton;
                    login.OnRegister += Login_OnRegister;
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(login);
                }
            }
        }
        private void Cargar()
        {
            lblperson.Text = Config.UserName;
            lblactiveclub.Text = Config.UserActiveClub;
            // The member's name and club show; every other section starts hidden and the route
            // target is reset, so a club without a map, or a missing match, never shows data left
            // over from an earlier load.
            grdPerson.IsVisible = true;

            grdinfo.IsVisible = false;
            webView.IsVisible = false;
            btnNavegar.IsVisible = false;
            btnNavegar.ClassId = "";
            // When the cache is empty, a fetch is requested first.
            if (Config.Centres == "")
            {
                cWSValnoria.ActiveClubsGet();
            }
            // This is a second check rather than an else, so data the fetch just stored is used in
            // the same pass; if the cache is still empty, the info sections stay hidden.
            if (Config.Centres != "")
            {
                // Records are split on '»' and fields on '«', and each record must have at least
                // ten fields: id, name, web, email, phone, map embed URL, address, city, zip and
                // route URL.
                string[] arrayData = Config.Centres.Split('»');
                for (int p = 0; p < arrayData.Length; p++)
                {
                    string idclub = arrayData[p].Split('«')[0];
                    string clubfull = arrayData[p].Split('«')[1];
                    string clubweb = arrayData[p].Split('«')[2];
                    string clubemail = arrayData[p].Split('«')[3];
                    string clubphone = arrayData[p].Split('«')[4];
                    string clubmap = arrayData[p].Split('«')[5];
                    string clubadres = arrayData[p].Split('«')[6];
                    string clubcity = arrayData[p].Split('«')[7];
                    string clubzip = arrayData[p].Split('«')[8];
                    string clubmapurl = arrayData[p].Split('«')[9];
                    if (idclub == Config.UserActiveClubId)
                    {
                        lblclubname.Text = clubfull;
                        lblweb.Text = clubweb;
                        lblmail.Text = clubemail;
                        lblphone.Text = clubphone;
                        lbladress.Text = clubadres;
                        // The zip code comes before the city, so zip "12345" and city "Town" show
                        // as "12345 Town".
                        lblcity.Text = clubzip + " " + clubcity;
                        if (clubmap != "")
                        {
                            HtmlWebViewSource html = new HtmlWebViewSource();
                            // The iframe size is 400 pixels on each side, and 1000 on iOS.
                            string w = "400";
                            string h = "400";

                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                w = "1000";
                                h = "1000";
                            }
                            // The map embed URL becomes the iframe source inside a minimal HTML
                            // page that the WebView renders.
                            html.Html = "<html><head></head><body><iframe src='" + clubmap + "' width='" + w + "' height='" + h + "' frameborder='0' allow='autoplay'></iframe></body></html>";
                            webView.Source = html;
                            webView.IsVisible = true;
                            btnNavegar.IsVisible = true;
                            // ClassId carries the route URL to btnNavegar_Clicked.
                            btnNavegar.ClassId = clubmapurl;
                        }
                        grdinfo.IsVisible = true;
                        // Moving p to the end stops the loop at the first matching id, so later
                        // records with the same id are ignored.
                        p = arrayData.Length;
                    }
                }
            }
        }
        private void Login_OnRegister(object sender, EventArgs e)
        {
            // Errors from removing the popup are swallowed. Clearing the field lets a later
            // OnAppearing push a fresh login, and the club loads right away.
            try { Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(login, true); } catch { }
            this.login = null;
            Cargar();
        }
        private void Login_OnBackButton(object sender, EventArgs e)
        {
            // Backing out only closes the popup, so the member section stays hidden. The cleared
            // field means the next appearance asks for a login again.
            try { Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(login, true); } catch { }

            this.login = null;
        }


        /// <summary>
        /// Message type 0 shows a neutral info popup, 1 an error and 2 a happy info popup; any
        /// other value shows nothing.
        /// </summary>
        private void ShowWsResult()
        {
            switch (cWSValnoria.wsReturnedMessageType)
            {
                case 0:
                    this.ShowInfo(cWSValnoria.wsReturnedMessage, false);
                    break;
                case 1:
                    this.ShowError(cWSValnoria.wsReturnedMessage);
                    break;
                case 2:
                    this.ShowInfo(cWSValnoria.wsReturnedMessage, true);
                    break;
            }
        }
        private async void ShowError(string str)
        {
            pageError = new ErrorPage(str);
            pageError.OnBack += pageError_OnBack;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageError, true);
        }
        private async void ShowInfo(string str, bool happy)
        {
            pageOK = new OkPage(str, happy);
            pageOK.OnBack += pageOK_OnBack;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageOK, true);
        }

        private void pageError_OnBack(object sender, EventArgs e)
        {
            // The removal is not awaited, so the field is cleared before the popup has finished
            // closing.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageError, true);
            this.pageError = null;
        }
        private void pageOK_OnBack(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageOK, true);
            this.pageOK = null;

        }
        protected override bool OnBackButtonPressed()
        {

            // Each removal has its own try, so a failure closing one popup still lets the other
            // close. Returning true marks the back press as handled.
            try { if (this.pageError != null) { Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageError, true); } } catch { }
            try { if (this.pageOK != null) { Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageOK, true); } } catch { }
            return true;
        }

        private async void btnNavegar_Clicked(object sender, EventArgs e)
        {
            // Cargar sets this ClassId, and it is empty only when the button is hidden.
            string url = btnNavegar.ClassId;
            await Xamarin.Essentials.Browser.OpenAsync(url, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
        }
    }
}
