/*
 * Gates QR access on sign-in, then lets the member scan a QR code and shows the outcome. If no
 * user is logged in, OnAppearing opens a login popup, and a successful registration calls Cargar
 * to show the member panel. Scanning uses a QR-only ZXing page on Android and a ScannerPage popup
 * on other platforms; both paths end in ComprovarAcces. ComprovarAcces fills the shared latitude
 * and longitude fields when geolocation is enabled and passes them, with the scanned text, to
 * cWSValnoria.CAC. ShowWsResult then opens an OkPage or ErrorPage popup based on cWSValnoria's
 * returned message type.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using Xamarin.Essentials;
using ZXing;
using Bellario.Clases;
using Rg.Plugins.Popup.Services;
using ZXing.Net.Mobile.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile;

namespace Bellario.views
{
	public partial class AccesQR : ContentPage
	{
		/// <summary>
		/// Token source for the most recent location request, so OnDisappearing can cancel a lookup
		/// that is still pending.
		/// </summary>
		CancellationTokenSource cts;
		Messages.OkPage pageOK = null;
		Messages.ErrorPage pageError = null;
		/// <summary>
		/// Popup references let each handler remove the exact instance it opened; null means that
		/// popup is not open.
		/// </summary>
		LoginPage login = null;
		ScannerPage scanpage = null;

		/// <summary>
		/// Coordinates shared by GetCurrentLocation and ComprovarAcces; "0" is sent when no reading
		/// was obtained.
		/// </summary>
		string latitude = "";
		string longitude = "";


		bool bFirst = true;

		public AccesQR ()
		{
			InitializeComponent ();

			AccesQRPage.Title = Clases.Config.GetTitleApp (Clases.Config.GetLang ("accesoqr"));
			lblInfo.Text = Clases.Config.GetLang ("clickbutton");
		}

		protected override void OnAppearing ()
		{
			// The member panel and scan button stay hidden until Cargar runs for a logged-in user.
			grdPerson.IsVisible = false;
			btnQR.IsVisible = false;

			if (Config.UserLogged) {
				Cargar ();
			} else {
				// The null check stops a second login popup being pushed each time the page
				// reappears.
				if (login == null) {
					login = new LoginPage ();
					login.OnBackButton += Login_OnBackButton;
					login.OnRegister += Login_OnRegister;
					PopupNavigation.Instance.PushAsync (login);
				}
			}
		}

		async void Cargar()
		{
			lblperson.Text = Clases.Config.UserName;
			lblactiveclub.Text = Config.UserActiveClub;
			grdPerson.IsVisible = true;
			btnQR.IsVisible = true;

			// bFirst limits the first location read to the first time the page loads for a
			// signed-in member; later appearances only refresh the labels.
			if (bFirst) {
				bFirst = false;

				latitude = "0";
				longitude = "0";

				if (Config.GeolocalizationStatus) {
					try {
						await GetCurrentLocation ();

					} catch {
						latitude = "0";
						longitude = "0";
					}
				}
			}
		}

		async void btnQR_Clicked(object sender, EventArgs e)
		{
			var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
			if (status != PermissionStatus.Granted)
			{
				status = await Permissions.RequestAsync<Permissions.Camera>();
			}

			if (status == PermissionStatus.Granted)
			{
				// Android pushes a ZXing page onto the navigation stack; other platforms open the
				// ScannerPage popup.
				if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android) {
					var options = new ZXing.Mobile.MobileBarcodeScanningOptions();
					options.PossibleFormats = new System.Collections.Generic.List<ZXing.BarcodeFormat>() {
						ZXing.BarcodeFormat.QR_CODE
					};
					var scan = new ZXing.Net.Mobile.Forms.ZXingScannerPage(options);


					scan.Title = "reading QR....";
					await Navigation.PushAsync(scan);

					scan.OnScanResult += (result) =>
					{
						// Stop analysis until we navigate away so we don't keep reading barcodes
						Device.BeginInvokeOnMainThread(async () =>
						{
							// Scan callbacks can arrive repeatedly, so only the first one on the
							// main thread proceeds; later ones see IsScanning false and return,
							// and ComprovarAcces runs once per scan.
							if (!scan.IsScanning) return;
							scan.IsScanning = false;
							await Navigation.PopAsync();
							string qrresult = result.Text;
							ComprovarAcces(qrresult);
						});
					};
				} else {
					scanpage = new ScannerPage();
					scanpage.OnBackButton += Scanpage_OnBackButton;
					scanpage.OnQRDetected += Scanpage_OnQRDetected;
					await PopupNavigation.Instance.PushAsync(scanpage);
				}
			}
		}

		void Scanpage_OnQRDetected(object sender, string e)
		{
			PopupNavigation.Instance.RemovePageAsync(scanpage);
			scanpage = null;

			ComprovarAcces(e);
		}

		void Scanpage_OnBackButton(object sender, EventArgs e)
		{
			PopupNavigation.Instance.RemovePageAsync(scanpage);
			scanpage = null;
		}

		async void ComprovarAcces(string data)
		{
			// Reset before each check so a disabled or failed lookup sends "0" rather than an
			// earlier reading.
			latitude = "0";
			longitude = "0";

			if (Config.GeolocalizationStatus) {
				try {
					await GetCurrentLocation ();

				} catch {
					latitude = "0";
					longitude = "0";
				}
			}

			try
			{
				using (UserDialogs.Instance.Loading("", null, null, true, MaskType.Black))
				{
					// Keeps the loading overlay visible for at least one second before the call.
					await Task.Delay(1000);

					if (cWSValnoria.CAC(data, latitude, longitude))
					{
					}

					// Reads the message type cWSValnoria holds after CAC; if anything throws
					// first, the empty catch means no popup appears.
					ShowWsResult();
				}
			}
			catch { }
		}

		void Login_OnRegister(object sender, EventArgs e)
		{
			try
			{
				PopupNavigation.Instance.RemovePageAsync(login);
			}
			catch { }

			// Clearing login lets a later OnAppearing open a fresh popup if the user is still not
			// logged in.
			login = null;
			Cargar();
		}

		void Login_OnBackButton(object sender, EventArgs e)
		{
			try
			{
				PopupNavigation.Instance.RemovePageAsync(login);
			}
			catch { }

			login = null;
		}

		void ShowWsResult()
		{
			// Types 0 and 2 both open OkPage, with happy set to false and true respectively; type
			// 1 opens ErrorPage; any other value shows nothing.
			switch (cWSValnoria.wsReturnedMessageType)
			{
				case 0: ShowInfo(cWSValnoria.wsReturnedMessage, false); break;
				case 1: ShowError(cWSValnoria.wsReturnedMessage); break;
				case 2: ShowInfo(cWSValnoria.wsReturnedMessage, true); break;
			}
		}

		async void ShowError(string str)
		{
			pageError = new Messages.ErrorPage(str);
			pageError.OnBack += pageError_OnBack;
			await PopupNavigation.Instance.PushAsync(pageError);
		}

		async void ShowInfo(string str, bool happy)
		{
			pageOK = new Messages.OkPage(str, happy);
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

			// Returning true consumes the hardware back press, so this page is not popped by it;
			// only an open result popup is removed.
			return true;
		}

		private async Task GetCurrentLocation()
		{
			try
			{
				// Medium accuracy with a 10-second timeout. A null location leaves the fields
				// unchanged, and every exception is caught here.
				var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
				cts = new CancellationTokenSource();
				var location = await Geolocation.GetLocationAsync(request, cts.Token);
				using (UserDialogs.Instance.Loading("", null, null, true, MaskType.Black))
				{
					await Task.Delay(500);

				}
				if (location != null)
				{
					// ToString uses the current culture, so on a comma-decimal locale a value is
					// written like "41,38".
					latitude = location.Latitude.ToString().Trim();
					longitude = location.Longitude.ToString().Trim();

				}
			}
			catch (FeatureNotSupportedException fnsEx)
			{

			}
			catch (FeatureNotEnabledException fneEx)
			{

			}
			catch (PermissionException pEx)
			{

			}
			catch (Exception ex)
			{

			}
		}

		protected override void OnDisappearing()
		{
			if (cts != null && !cts.IsCancellationRequested)
				cts.Cancel();

			base.OnDisappearing();
		}

	}
}
