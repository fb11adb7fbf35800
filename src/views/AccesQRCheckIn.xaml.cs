/*
 * Once a user is logged in, the page shows their name and active club and offers a button that
 * scans a QR code, sends the text to cWSValnoria.CHECKIN and shows the service reply in a popup.
 * OnAppearing either runs Cargar or pushes a LoginPage popup, and the login's register event
 * removes that popup and then runs Cargar. On Android the scan uses a ZXingScannerPage pushed on
 * the navigation stack, and on other platforms a ScannerPage popup; both paths end in
 * ComprovarAcces. Cargar reads the device location at most once per page instance and stores it as
 * text.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Acr.UserDialogs;
using Bellario.Clases;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace Bellario.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccesQRCheckIn : ContentPage
    {
        /// <summary>
        /// Kept so OnDisappearing can cancel a pending location request; each GetCurrentLocation
        /// call replaces it.
        /// </summary>
        CancellationTokenSource cts;
        /// <summary>
        /// These fields hold the popup that is currently open, so its close handler removes that
        /// same instance; null means this page has none of that kind open.
        /// </summary>
        Bellario.Messages.OkPage pageOK = null;
        Bellario.Messages.ErrorPage pageError = null;
        LoginPage login = null;
        ScannerPage scanpage = null;
        /// <summary>
        /// Coordinates as text, set to "0" before a lookup; they stay "0" if geolocation is off,
        /// fails or returns no location.
        /// </summary>
        string latitude = "";
        string longitude = "";
        /// <summary>
        /// True until the first Cargar call, so the location lookup runs only once even though
        /// OnAppearing runs every time the page is shown.
        /// </summary>
        bool bFirst = true;
        public AccesQRCheckIn()
        {
            InitializeComponent();
            AccesQRCheckInPage.Title = Config.GetTitleApp(Config.GetLang("checkinactivitats"));
            lblInfo.Text = Config.GetLang("clickbutton");
        }
        protected override void OnAppearing()
        {
            // Hidden on every appearance and shown again only by Cargar, so the scan button is
            // unavailable until a user is logged in.
            grdPerson.IsVisible = false;
            btnQR.IsVisible = false;

            if (Config.UserLogged)
            {
                Cargar();
            }
            else
            {
                // OnAppearing fires again when the page reappears, and this check stops a second
                // login popup from being pushed while one is still open.
                if (login == null)
                {
                    login = new LoginPage();
                    login.OnBackButton += Login_OnBackButton;
                    login.OnRegister += Login_OnRegister;
                    PopupNavigation.Instance.PushAsync(login, true);
                }
            }
        }

        /// <summary>
        /// Callers don't await this method, so the user details appear at once and the coordinates
        /// are filled in later.
        /// </summary>
        async void Cargar()
        {
            lblperson.Text = Config.UserName;
            lblactiveclub.Text = Config.UserActiveClub;
            grdPerson.IsVisible = true;
            btnQR.IsVisible = true;
            if (bFirst == true)
            {
                bFirst = false;
                latitude = "0";
                longitude = "0";
                // A lookup is made only when Config.GeolocalizationStatus is true; otherwise both
                // coordinates stay "0".
                if (Config.GeolocalizationStatus == true)
                {
                    try
                    {
                        await GetCurrentLocation();
                    }
                    catch
                    {  //las cosas de fcility... geolocaliacion apagat o algo
                        latitude = "0";
                        longitude = "0";
                    }
                }
            }
        }
        async void btnQR_Clicked(System.Object sender, System.EventArgs e)
        {
            // Permission is requested only when it isn't already granted; if the user denies it,
            // no scanner opens and nothing else happens.
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }
            if (status == PermissionStatus.Granted)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    var options = new MobileBarcodeScanningOptions
                    {
                        PossibleFormats = new List<BarcodeFormat>()
                        {
                            //Whatever barcode scanning formats you need to scan
                            BarcodeFormat.QR_CODE
                        },
                    };
                    ZXingScannerPage scan = new ZXingScannerPage(options);
                    scan.Title = "reading QR....";
                    await Navigation.PushAsync(scan);
                    // The scanner can report a code more than once, so IsScanning is checked and
                    // cleared on the main thread; only the first result pops the page and calls
                    // ComprovarAcces.
                    scan.OnScanResult += (result) =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (!scan.IsScanning) return;
                            scan.IsScanning = false;
                            await Navigation.PopAsync();
                            var qrresult = result.Text;
                            ComprovarAcces(qrresult);
                        });
                    };

                }
                else
                {
                    scanpage = new ScannerPage();
                    scanpage.OnBackButton += Scanpage_OnBackButton;
                    scanpage.OnQRDetected += Scanpage_OnQRDetected;
                    await PopupNavigation.Instance.PushAsync(scanpage, true);
                }
            }
        }

        /// <summary>
        /// The scanner popup is removed without awaiting and the field is cleared before the code
        /// is checked, so a later scan creates a fresh ScannerPage.
        /// </summary>
        private void Scanpage_OnQRDetected(object sender, string e)
        {
            PopupNavigation.Instance.RemovePageAsync(scanpage, true);
            scanpage = null;
            ComprovarAcces(e);
        }

        private void Scanpage_OnBackButton(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(scanpage, true);
            scanpage = null;
        }
        /// <summary>
        /// The outcome is read from cWSValnoria's static message fields after CHECKIN returns, so the
        /// popup always shows the last service reply whatever CHECKIN returned.
        /// </summary>
        async void ComprovarAcces(string data)
        {
            try
            {
                using (UserDialogs.Instance.Loading())
                {
                    // With this delay the loading dialog stays visible for at least one second
                    // plus the time CHECKIN takes.
                    await Task.Delay(1000);
                    if (cWSValnoria.CHECKIN(data))
                    {

                    }
                    ShowWsResult();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The field is cleared so that a later OnAppearing without a logged user can push a new
        /// login popup; Cargar then shows the user data.
        /// </summary>
        private void Login_OnRegister(object sender, EventArgs e)
        {
            try
            {
                PopupNavigation.Instance.RemovePageAsync(login, true);
            }
            catch { }
            login = null;
            Cargar();
        }
        /// <summary>
        /// Back only closes the login popup, so the page stays with grdPerson and btnQR hidden.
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
        /// A message type of 0 shows OkPage with happy false, 1 shows ErrorPage and 2 shows OkPage
        /// with happy true; any other value shows nothing.
        /// </summary>
        void ShowWsResult()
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
       async void ShowError (string str)
        {
            pageError = new Bellario.Messages.ErrorPage(str);
            pageError.OnBack += pageError_OnBack;
            await PopupNavigation.Instance.PushAsync(pageError, true);
        }
        async void ShowInfo(string str, bool happy)
        {

            pageOK = new Bellario.Messages.OkPage(str, happy);
            pageOK.OnBack += pageOK_OnBack;
            await PopupNavigation.Instance.PushAsync(pageOK, true);
        }
        void pageError_OnBack(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(pageError, true);
            pageError = null;
        }
        void pageOK_OnBack(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(pageOK, true);
            pageOK = null;
        }
        /// <summary>
        /// The hardware back button closes any open result popup, and returning true stops this
        /// page from being popped.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {  //quan apretu el boto android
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

        async Task GetCurrentLocation()
        {
            try
            {
                // Medium accuracy with a 10 second timeout; cts also lets OnDisappearing end the
                // request sooner.
                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                cts = new CancellationTokenSource();
                var location = await Geolocation.GetLocationAsync(request, cts.Token);
                // The loading dialog is shown for half a second only after the location has been
                // returned.
                using (UserDialogs.Instance.Loading())
                {
                    await Task.Delay(500);
                }

                if (location != null)
                {
                    // ToString uses the current culture, so 41.38 can become "41,38" where the
                    // decimal separator is a comma.
                    latitude = location.Latitude.ToString().Trim();
                    longitude = location.Longitude.ToString().Trim();
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Handle not enabled on device exception
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
            }
            catch (Exception ex)
            {
                // Unable to get location
            }
        }
      
        protected override void OnDisappearing()
        {
            // A request still pending when the page leaves is cancelled; Cargar won't retry it
            // because bFirst is already false.
            if (cts != null && !cts.IsCancellationRequested)
                cts.Cancel();
            base.OnDisappearing();
        }

    }
}
