using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bellario.views
{
    /// <summary>
    /// QR scanner popup used where the ZXing scanner page is not (iOS). The page that pushes it
    /// also removes it, from OnQRDetected or OnBackButton.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerPage : PopupPage
    {
        public event EventHandler OnBackButton;
        public event EventHandler<string> OnQRDetected;

        public ScannerPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            scanner.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            scanner.IsScanning = false;
            base.OnDisappearing();
        }

        void scanner_OnScanResult(ZXing.Result result)
        {
            // Only the first code counts: scanning stops before the page is told.
            scanner.IsScanning = false;
            Device.BeginInvokeOnMainThread(() => OnQRDetected?.Invoke(this, result.Text));
        }

        private void btnClose_Clicked(object sender, EventArgs e)
        {
            OnBackButton?.Invoke(sender, e);
        }

        protected override bool OnBackButtonPressed()
        {
            OnBackButton?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
