/*
 * Builds the home screen: it shows the client logo, welcome text, user and version, lets the user
 * pick the app language, and in test mode lets the user switch between client configurations. The
 * constructor fills the language and test-client lists, binds the page to itself and preselects
 * the saved values. OnAppearing refreshes user and logo details, asks cWSValnoria for settings,
 * scrapes the configured banner page for carousel images, and then reports the web-service result
 * in a popup. Closing the error popup after a version rejection opens the store page and asks the
 * platform to close the app. Picking a test client copies its values into Config, saves them under
 * "tm_" keys and closes the app, so GetConfigTest loads them on the next start.
 */
using Plugin.InputKit.Shared.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using RestSharp;
using Bellario.Clases;
using Acr.UserDialogs;
using System.Threading.Tasks;
using System.Collections.Generic;
using Bellario.Messages;
using Rg.Plugins.Popup.Services;
using HtmlAgilityPack;
using System.Net;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage
    {
        /// <summary>
        /// Language choices; each Codi is compared with the saved "curlang" setting to preselect
        /// lstIdioma.
        /// </summary>
        public IList<Idiomas> Idioma { get; private set; }
        /// <summary>
        /// Test client codes; selecting one sets ConfigClients.IdClient and rewrites Config from
        /// it.
        /// </summary>
        public IList<TestItems> TestItem { get; private set; }
        /// <summary>
        /// Stays 0 until the first language change, which normally comes from the constructor
        /// preselecting the saved language, so that change is applied with false and later ones
        /// with true.
        /// </summary>
        public int bload = 0;
        /// <summary>
        /// Makes lstTEST_SelectedIndexChanged ignore its first event, so the constructor's
        /// preselection does not save a configuration and close the app.
        /// </summary>
        public int bloadConfig = 0;
        /// <summary>
        /// Popups currently on screen, or null when none is; the OnBack handlers and
        /// OnBackButtonPressed use these to remove them.
        /// </summary>
        OkPage pageOK = null;
        ErrorPage pageError = null;
        /// <summary>
        /// Set only when the web service rejects the installed version (type 2); ControlVersion
        /// reads it when the error popup closes.
        /// </summary>
        bool bUpdateVersion = false;
        /// <summary>
        /// Generation counter for banner timers: each appearance that starts a timer increments it,
        /// and any older timer sees a different value and stops.
        /// </summary>
        int bannerTimer = 0;
        public Home()
        {
            InitializeComponent();
            logotip.Source = Config.GetLogoClient();
            lblwelcome.Text = Config.GetLang("bienvenido");
            HomePage.Title = Config.GetTitleApp(Config.GetLang("inicio"));
            lblidioma.Text = Config.GetLang("idioma");
            // create the source
            this.Idioma = new List<Idiomas>();
            Idioma.Add(new Idiomas() { Codi = "cat", Descripcio = "Català" });
            Idioma.Add(new Idiomas() { Codi = "esp", Descripcio = "Español" });
            Idioma.Add(new Idiomas() { Codi = "eng", Descripcio = "English" });
            Idioma.Add(new Idiomas() { Codi = "fra", Descripcio = "Français" });
            Idioma.Add(new Idiomas() { Codi = "pol", Descripcio = "Polskie" });
            Idioma.Add(new Idiomas() { Codi = "slv", Descripcio = "Slovenščina" });
            this.TestItem = new List<TestItems>();
            TestItem.Add(new TestItems() { Codi = "CDF" });
            TestItem.Add(new TestItems() { Codi = "EFI" });
            TestItem.Add(new TestItems() { Codi = "PRO" });
            TestItem.Add(new TestItems() { Codi = "AJT" });
            // set the version
            lblversion.Text = "Build " + VersionTracking.CurrentBuild + " (v" + VersionTracking.CurrentVersion + ")";
            // Set after both lists are filled, because the properties raise no change notification
            // and bindings only see what exists when the context is assigned.
            this.BindingContext = this;

            // set the default value
            for (var i = 0; i < Idioma.Count; i++)
            {
                // If several entries match, the last one wins; if none match, nothing is selected
                // and no language change is raised here.
                if (Idioma[i].Codi == Settings.GetConfig("curlang")) { lstIdioma.SelectedIndex = i; }
            }

            // GetConfigTest runs first so that pgroupcodeapp already holds any saved test client
            // when the picker index is matched.
            if (Config.TEST_MODE)
            {
                lbltest.IsVisible = true;
                lstTEST.IsVisible = true;
                GetConfigTest();
                for (var i = 0; i < TestItem.Count; i++)
                {
                    if (TestItem[i].Codi == Config.pgroupcodeapp) { lstTEST.SelectedIndex = i; }
                }
            }
        }
        protected override void OnAppearing()
        {
            lblperson.Text = Config.UserName;
            lblactiveclub.Text = Config.UserActiveClub;
            logotip.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(System.Convert.FromBase64String(Config.logoclientb64)));
            logotipzentevik.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(System.Convert.FromBase64String(Config.logozentevikb64)));
            logotip.HeightRequest = Config.logoclientHeight;
            logotip.WidthRequest = Config.logoclientWidth;
            lblwelcome.Text = Config.logoclientText;
            if (lblwelcome.Text == "") { lblwelcome.IsVisible = false; }
            if (Config.UserLogged) grdPerson.IsVisible = true;
            // ShowWsResult, called at the end of this method, reads cWSValnoria's returned message
            // fields after this call.
            cWSValnoria.AppSettings();

            // Both stay hidden unless at least one usable image URL is found below.
            banner.IsVisible = false;
            bannerIndicator.IsVisible = false;

            if (Config.Banner!="")
            {
                // Only WebException is caught here, so a network failure leaves the banner hidden
                // and the rest of OnAppearing still runs.
                try
                {
                    HtmlWeb web = new HtmlWeb();
                    // Each request gets a fresh CookieContainer so the page is fetched with cookie
                    // handling; returning true lets the request go ahead.
                    web.PreRequest += request =>
                    {
                        request.CookieContainer = new CookieContainer();
                        return true;
                    };
                    var url = Config.Banner;
                    HtmlDocument doc = web.Load(url);
                    List<string> images = new List<string>();
                    images.Clear();
                    banner.ItemsSource = null;
                    // ClassId keeps the banner page URL so Banner_Tapped can open it.
                    banner.ClassId = url;
                    HtmlNodeCollection elements = doc.DocumentNode.SelectNodes("//img");
                    if (elements != null)
                    {
                        foreach (HtmlNode node in elements)
                        {
                            // Only img nodes that have a srcset attribute and whose id is not
                            // "nobanner" become slides.
                            if (node.GetAttributeValue("srcset", "empty") != "empty")
                            {
                                if (node.GetAttributeValue("id", "empty") != "nobanner")
                                {
                                    String urlImg = node.GetAttributeValue("srcset", "");
                                    if (urlImg != "")
                                    {
                                        string [] lstUrlImg = urlImg.Split(',');
                                        string url1024 = lstUrlImg[0].Split(' ')[0];
                                        url1024 = url1024.Replace("http:", "https:");
                                        images.Add(url1024);
                                        banner.IsVisible = true;
                                        bannerIndicator.IsVisible = true;
                                    }
                                }
                            }

                        }
                    }
                    if (banner.IsVisible)
                    {
                        banner.ItemsSource = images;
                        // The callback returns true, so the timer keeps advancing the banner every
                        // 5 seconds, until a later appearance starts the next one.
                        int timer = ++bannerTimer;
                        Device.StartTimer(TimeSpan.FromSeconds(5), () =>
                        {
                            if (timer != bannerTimer) return false;
                            try
                            {
                                // Wraps around: with 3 images, position 2 moves to 0. Any
                                // exception is swallowed so the timer keeps running.
                                banner.Position = (banner.Position + 1) % images.Count;
                            }
                            catch
                            {

                            }
                            return true; // True = Repeat again, False = Stop the timer
                        });
                    }


                }
                catch (WebException)
                {
               
                }
            }
            // Config.Zentevik() decides whether the second logo is shown.
            logotipzentevik.IsVisible = Config.Zentevik();
            ShowWsResult();
        }

        private void ShowWsResult()
        {
            // Type 1 shows the message in an OkPage with happy set to false, type 2 shows it in an
            // ErrorPage, and 0 or any other value shows nothing.
            switch (cWSValnoria.wsReturnedMessageType)
            {
                case 0:
                    //nothing to show
                    break;
                case 1:
                    //There was an error during a request to get config from WS
                    ShowInfo(cWSValnoria.wsReturnedMessage, false);
                    break;
                case 2:
                    // Set before the popup opens, so closing it through OnBack or the back button
                    // reaches ControlVersion with the flag on.
                    bUpdateVersion = true;
                    // The installed version is not valid
                    ShowError(cWSValnoria.wsReturnedMessage);
                    break;
            }
        }

        /// <summary>
        /// Chooses the store page by runtime platform, opens it, then blocks the calling thread for
        /// two seconds.
        /// </summary>
        async void Redirecciona()
        {
            string uri = "";
            if (Device.RuntimePlatform == Device.iOS)
            {
                uri = "https://apps.apple.com/es/app/app-name/id0000000000";

            }
            else
            {
                uri = "https://play.google.com/store/apps/details?id=com.example.app&hl=es&gl=ES";
            }
            await Xamarin.Essentials.Launcher.OpenAsync(new Uri(uri));
            Task.Delay(2000).Wait();
        }

        void ControlVersion()
        {
            if (bUpdateVersion)
            {
                // Redirecciona is async void, so this call returns at its first await that does
                // not finish at once, and the close request below can run before the store page
                // has opened.
                Redirecciona();
                //Close application
                var closer = DependencyService.Get<Interfaces.ICloseApplication>();
                // If no ICloseApplication implementation is registered, the app stays open.
                if (closer == null) { } else closer.closeApplication();
            }
        }
        /// <summary>
        /// The popup is kept in pageError so both its OnBack handler and the hardware back button
        /// can remove it.
        /// </summary>
        async void ShowError(String str)
        {
            pageError = new ErrorPage(str);
            pageError.OnBack += pageError_OnBack;
            await PopupNavigation.Instance.PushAsync(pageError,true);
        }
        async void ShowInfo(String str, bool happy)
        {
            pageOK = new OkPage(str, happy);
            pageOK.OnBack += pageOK_OnBack;
            await PopupNavigation.Instance.PushAsync(pageOK, true);
        }
  
        /// <summary>
        /// The removal is not awaited; the field is cleared and the version check runs right away.
        /// </summary>
        void pageError_OnBack(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(pageError, true);
            pageError = null;
            ControlVersion();
        }
        void pageOK_OnBack(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(pageOK, true);
            pageOK = null;
        }

        /// <summary>
        /// Always returns true, so the back button never leaves Home: it only removes any open
        /// popups, and removing the error popup also runs ControlVersion, as its OnBack does. Each
        /// popup is handled in its own try so a failure on one does not skip the other.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                if (pageError != null)
                {
                    PopupNavigation.Instance.RemovePageAsync(pageError, true);
                    pageError = null;
                    ControlVersion();
                }
            }
            catch { }
            try
            {
                if (pageOK != null)
                {
                    PopupNavigation.Instance.RemovePageAsync(pageOK, true);
                    pageOK = null;
                }
            }
            catch { }
            return true;

        }

        
        /// <summary>
        /// The second argument of SetLanguage is false only for the first change, which is usually
        /// the constructor's preselection.
        /// </summary>
        private void lstIdioma_SelectedIndexChanged(object sender, EventArgs e)
        {
            Idiomas oIdioma = (Idiomas)lstIdioma.SelectedItem;
            if (bload == 0)
            {
                bload = 1;
                Config.SetLanguage(oIdioma.Codi, false);
            }
            else
                Config.SetLanguage(oIdioma.Codi, true);
        }

        /// <summary>
        /// Each link handler ignores any failure to open the browser.
        /// </summary>
        private async void zentevik_Tapped(object sender, EventArgs e)
        {
            try
            {
                await Browser.OpenAsync(Config.urlzentevik);
            }
            catch {   }
        }

        private async void valrinex_Tapped(object sender, EventArgs e)
        {
            try
            {
                await Browser.OpenAsync(Config.urlclient);
            }
            catch { }
        }

        private async void Banner_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Opens the banner page URL kept in ClassId, not the tapped image.
                await Browser.OpenAsync(banner.ClassId);
            }
            catch { }
        }

        private void scrolldesktop_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Makes grddesktop apply any pending layout changes each time the scroll view scrolls.
            grddesktop.ResolveLayoutChanges();
        }

        private async void lstTEST_SelectedIndexChanged(object sender, EventArgs e) {
            if (bloadConfig == 0)
            {
                bloadConfig = 1;
            }
            else
            {
                
                TestItems oClient = (TestItems)lstTEST.SelectedItem;
                // IdClient is assigned first; the m-prefixed values copied next are read from
                // ConfigClients after this assignment.
                ConfigClients.IdClient = oClient.Codi;

                Config.nomapp = ConfigClients.mnomapp;
                Config.pgroupcodeapp = ConfigClients.mpgroupcodeapp;
                Config.pgroupcodetoken = ConfigClients.mpgroupcodetoken;
                Config.logoclientb64 = ConfigClients.mlogoclientb64;
                Config.logoclientHeight = ConfigClients.mlogoclientHeight;
                Config.logoclientWidth = ConfigClients.mlogoclientWidth;
                Config.logoclientText  = ConfigClients.mlogoclientText;
                Config.carnetnormal = ConfigClients.mcarnetnormal;
                Config.carnetvip = ConfigClients.mcarnetvip;
                Config.carnetnormalTextColor = ConfigClients.mcarnetnormalTextColor;
                Config.carnetvipTextColor = ConfigClients.mcarnetvipTextColor;
                Config.urlclient = ConfigClients.murlclient;

                // These "tm_" keys are what GetConfigTest reads; sizes are saved as strings and
                // colors as hex so they can be parsed back there.
                Settings.SaveConfig("tm_nomapp", Config.nomapp);
                Settings.SaveConfig("tm_pgroupcodeapp", Config.pgroupcodeapp);
                Settings.SaveConfig("tm_pgroupcodetoken", Config.pgroupcodetoken);
                Settings.SaveConfig("tm_logoclientb64", Config.logoclientb64);
                Settings.SaveConfig("tm_logoclientHeight", Config.logoclientHeight.ToString());
                Settings.SaveConfig("tm_logoclientWidth", Config.logoclientWidth.ToString());
                Settings.SaveConfig("tm_logoclientText", Config.logoclientText);
                Settings.SaveConfig("tm_carnetnormal", Config.carnetnormal);
                Settings.SaveConfig("tm_carnetvip", Config.carnetvip);
                Settings.SaveConfig("tm_carnetnormalTextColor", Config.carnetnormalTextColor.ToHex());
                Settings.SaveConfig("tm_carnetvipTextColor", Config.carnetvipTextColor.ToHex());
                Settings.SaveConfig("tm_urlclient", Config.urlclient);
                // alert then close app
                await DisplayAlert("Atenció !", "Configuració guardad correctament. Reinici l'aplicació", "ok");
                var closer = DependencyService.Get<Interfaces.ICloseApplication>();
                closer?.closeApplication();
            }
        }

        /// <summary>
        /// Restores a saved test client; an empty "tm_nomapp" means none was saved, so Config keeps
        /// its existing values. Sizes are read back with int.Parse and colors with Color.FromHex.
        /// </summary>
        private void GetConfigTest()
        {
            String oConfig = Settings.GetConfig("tm_nomapp");
            if (oConfig != "")
            {
                Config.nomapp = Settings.GetConfig("tm_nomapp");
                Config.pgroupcodeapp = Settings.GetConfig("tm_pgroupcodeapp");
                Config.pgroupcodetoken = Settings.GetConfig("tm_pgroupcodetoken");
                Config.logoclientb64 = Settings.GetConfig("tm_logoclientb64");
                Config.logoclientHeight =int.Parse( Settings.GetConfig("tm_logoclientHeight"));
                Config.logoclientWidth = int.Parse(Settings.GetConfig("tm_logoclientWidth"));
                Config.logoclientText = Settings.GetConfig("tm_logoclientText");
                Config.carnetnormal = Settings.GetConfig("tm_carnetnormal");
                Config.carnetvip = Settings.GetConfig("tm_carnetvip");
                Config.carnetnormalTextColor = Color.FromHex(Settings.GetConfig("tm_carnetnormalTextColor"));
                Config.carnetvipTextColor = Color.FromHex(Settings.GetConfig("tm_carnetvipTextColor"));
                Config.urlclient = Settings.GetConfig("tm_urlclient");


                // The title and logo size are refreshed because the constructor set them before
                // these overrides were loaded.
                HomePage.Title = Config.GetTitleApp(Config.GetLang("inicio"));
                logotip.HeightRequest = Config.logoclientHeight;
                logotip.WidthRequest = Config.logoclientWidth;
            }
        }
    }
}
