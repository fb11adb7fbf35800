/*
 * Lets the user pick a club and shows its name, web, mail, phone and address, plus an embedded map
 * when the club has map data. OnAppearing gives Centres a new empty list and hides the details;
 * Cargar then fills it. Cargar calls cWSValnoria.ActiveClubsGet when Config.CentresInfo is empty,
 * parses that string, binds the page to itself and refreshes the details for the current
 * selection. Tapping the web, mail or phone labels or the navigate button opens a URL with
 * Browser.OpenAsync. Popup message pages are kept in pageOK and pageError so the back button can
 * close them.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RestSharp;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ZXing.Net.Mobile.Forms;
using Poz1.NFCForms.Abstract;
using Acr.UserDialogs;
using Bellario.Clases;
using Bellario.Controls;
using Xamarin.Essentials;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClubsValrinex : ContentPage
    {
        /// <summary>
        /// Replaced by a new empty list on every OnAppearing and filled by Cargar. It is exposed
        /// for binding once BindingContext is set to the page.
        /// </summary>
        public IList<CentresClient> Centres { get; private set; }
        /// <summary>
        /// Holds the info popup while it is open. ShowInfo sets it and pageOK_OnBack clears it back
        /// to null.
        /// </summary>
        Messages.OkPage pageOK = null;
        Messages.ErrorPage pageError = null;

        public ClubsValrinex()
        {
            InitializeComponent();
            ClubsValrinexPage.Title = Config.GetTitleApp(Config.GetLang("clubs"));
            lblcentro.Text = Config.GetLang("club");

            // Selects the first entry when the picker has items and nothing is selected. Cargar
            // later refreshes the details anyway.
            if (lstCentres.SelectedIndex == -1 && lstCentres.Items.Count > 0)
            {
                lstCentres.SelectedIndex = 0;
            }

            var tapGestureRecognizerWeb = new TapGestureRecognizer
            {
                Command = new Command(() => OnWebClicked())
            };
            lblweb.GestureRecognizers.Add(tapGestureRecognizerWeb);
            var tapGestureRecognizerMail = new TapGestureRecognizer
            {
                Command = new Command(() => OnMailClicked())
            };
            lblmail.GestureRecognizers.Add(tapGestureRecognizerMail);
            var tapGestureRecognizerPhone = new TapGestureRecognizer
            {
                Command = new Command(() => OnTelClicked())
            };
            lblphone.GestureRecognizers.Add(tapGestureRecognizerPhone);
            btnNavegar.Text = Config.GetLang("navegar");
        }

		private void Cargar()
        {
            grdPerson.IsVisible = false;
            grdinfo.IsVisible = false;
            // The second check reads Config.CentresInfo again after the fetch. If it is still
            // empty, the list is not rebuilt and BindingContext is not set.
            if (Config.CentresInfo == "")
            {
                cWSValnoria.ActiveClubsGet();
            }

            if (Config.CentresInfo != "")
            {
                // Records are split on '»' and fields on '«'. Each record needs at least ten
                // fields, in the order code, description, web, mail, phone, geo, address, city,
                // zip, geoapp. With fewer fields the indexing throws, and Cargar does not catch
                // it. For example, "01«Name«w«m«p«g«a«c«z«ga" becomes one CentresClient with Codi
                // "01" and GeoApp "ga".
                string[] infoCentres = Config.CentresInfo.Split('»');
                // Clearing avoids duplicate entries if Cargar runs again on the same list.
                Centres.Clear();
                for (int i = 0; i < infoCentres.Length;i++)
                {
                    string codi = infoCentres[i].Split('«')[0];
                    string descripcio = infoCentres[i].Split('«')[1];
                    string web = infoCentres[i].Split('«')[2];
                    string mail = infoCentres[i].Split('«')[3];
                    string phone = infoCentres[i].Split('«')[4];
                    string geo = infoCentres[i].Split('«')[5];
                    string adress = infoCentres[i].Split('«')[6];
                    string city = infoCentres[i].Split('«')[7];
                    string zip = infoCentres[i].Split('«')[8];
                    string geoapp = infoCentres[i].Split('«')[9];
                    Centres.Add(new CentresClient {Codi = codi ,Descripcio = descripcio,WebPage = web,Adress= adress, Mail =mail,Phone = phone,Geo = geo,City = city,Zip = zip, GeoApp = geoapp });

                }

                // The binding is set only after the list is complete, because a plain List raises
                // no change notifications.
                BindingContext = this;
            }
            // Called directly to show the details for the picker's current index. The handler
            // never reads its arguments, so null is fine.
            lstCentres_SelectedIndexChanged(null, null);

        }

        private async void OnWebClicked()
        {
            string url = lblweb.Text;
            await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }

        private async void OnMailClicked()
        {
            // The mailto: and tel: schemes let the system hand the address to a mail or phone app.
            string url = "mailto:" + lblmail.Text;
            await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }

        private async void OnTelClicked()
        {
            string url = "tel:" + lblphone.Text;
            await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }

        private void lstCentres_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Hiding everything first means a club with an empty Geo never shows the previous
			// club's map or navigate button.
			Ocultar();
            // Any exception while filling the details is swallowed. If it happens before grdinfo
            // is shown, the detail area stays hidden.
            try
            {
                if (lstCentres.SelectedIndex != -1)
                {
                    CentresClient cc = (CentresClient)lstCentres.SelectedItem;
                    lblclubname.Text = cc.Descripcio;
                    lblweb.Text = cc.WebPage;
                    lblmail.Text = cc.Mail;
                    lblphone.Text = cc.Phone;
                    lbladress.Text = cc.Adress;
                    // For example, Zip "08001" and City "Town" give "08001 Town".
                    lblcity.Text = cc.Zip + " " + cc.City;
                    if(cc.Geo != "")
                    {
                        btnNavegar.IsVisible = true;
                        // The GeoApp URL is kept in ClassId so btnNavegar_Clicked can open it
                        // later.
                        btnNavegar.ClassId = cc.GeoApp;
                        string AncWeb = "400", AltWeb = "400";
                        // iOS gets a 1000x1000 iframe, while other platforms use 400x400.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            AncWeb = "1000";
                            AltWeb = "1000";
                        }

                        var Web = new HtmlWebViewSource
                        {
                            Html = "<html><head></head><body><iframe src='" + cc.Geo + "' width='" + AncWeb + "' height='" + AltWeb + "' frameborder='0' allow='autoplay'></iframe></body></html>"
                        };
                        webView.Source = Web;
                        webView.IsVisible = true;
                    }
                    grdinfo.IsVisible = true;
                    grdinfo.ResolveLayoutChanges();


                }
            }
            catch
            {

            }
		}

        async void btnNavegar_Clicked(System.Object sender, System.EventArgs e)
        {
            // The URL comes from the GeoApp value stored when the club was selected.
            string url = btnNavegar.ClassId;
            await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }
        protected override void OnAppearing()
        {
            // A fresh list on each appearance, so the club data is rebuilt every time the page is
            // shown.
            Centres = new List<CentresClient>();
            Ocultar();

			Cargar();
		}

		void Ocultar()
		{
			grdinfo.IsVisible = false;
			webView.IsVisible = false;
			btnNavegar.IsVisible = false;
		}

		private void ShowWsResult()
		{
			// Type 0 shows an info popup with happy false, 1 shows an error, and 2 shows info with
			// happy true. Any other value shows nothing.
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

			pageError = new Bellario.Messages.ErrorPage(str);
			// The popup's back event removes it and clears pageError.
			pageError.OnBack += pageError_OnBack;
			await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageError, true);
		}

		private async void ShowInfo(string str, bool happy)
        {

            pageOK = new Bellario.Messages.OkPage(str, happy);
            pageOK.OnBack += pageOK_OnBack;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageOK, true);

        }

        private void pageError_OnBack(object sender, EventArgs e)
        {
            // Removal is not awaited, so the field is cleared before the popup has finished
            // closing.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageError, true);
            pageError = null;
        }

        private void pageOK_OnBack(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageOK, true);
            pageOK = null;
        }

        /// <summary>
        /// Closes any open popup and returns true, so the hardware back button never leaves this
        /// page itself. The fields are not reset here, and errors from removal are ignored.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                if (pageError != null)
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageError, true);
                }
            }
            catch{}


            try
            {
                if (pageOK != null)
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageOK, true);
                }
            }
            catch{}

            return true;
        }

    }
}
