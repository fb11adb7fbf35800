// Stand-in for ZXing.Net.Mobile.Forms (not served here). The barcode view draws its code with ZXing.Net into a
// bitmap image; the scanner page and view stand in for the camera: Camera.Show hands them what the camera sees.
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    /// <summary>The phone's camera: the newest scanner that is scanning gets the code put before it.</summary>
    public static class Camera
    {
        static readonly List<Action<Result>> scanners = new List<Action<Result>>();

        internal static void Watch(Action<Result> scanner, bool scanning)
        {
            lock (scanners)
            {
                scanners.Remove(scanner);
                if (scanning)
                    scanners.Add(scanner);
            }
        }

        /// <summary>Shows a QR code to the camera; false when no scanner is open.</summary>
        public static bool Show(string text)
        {
            Action<Result> scanner;
            lock (scanners)
            {
                if (scanners.Count == 0)
                    return false;
                scanner = scanners[scanners.Count - 1];
            }
            scanner(new Result(text, null, null, BarcodeFormat.QR_CODE));
            return true;
        }
    }

    public class ZXingScannerPage : ContentPage
    {
        readonly MobileBarcodeScanningOptions options;
        bool scanning;

        public event ScanResultDelegate OnScanResult;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null)
        {
            this.options = options;
            // Scanning starts as soon as the page is built, whereas ZXing.Net.Mobile.Forms starts
            // the camera only when the page appears.
            IsScanning = true;
        }

        public bool IsScanning
        {
            get => scanning;
            set => Camera.Watch(Scanned, scanning = value);
        }

        void Scanned(Result result)
        {
            if (options?.PossibleFormats?.Contains(result.BarcodeFormat) != false)
                OnScanResult?.Invoke(result);
        }
    }

    public class ZXingScannerView : View
    {
        bool scanning;

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => scanning;
            set => Camera.Watch(Scanned, scanning = value);
        }

        void Scanned(Result result) => OnScanResult?.Invoke(result);
    }

    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeFormatProperty = BindableProperty.Create(
            nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE, propertyChanged: Redraw);
        public static readonly BindableProperty BarcodeValueProperty = BindableProperty.Create(
            nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), "", propertyChanged: Redraw);
        public static readonly BindableProperty BarcodeOptionsProperty = BindableProperty.Create(
            nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView), null, propertyChanged: Redraw);

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        public EncodingOptions BarcodeOptions
        {
            get => (EncodingOptions)GetValue(BarcodeOptionsProperty);
            set => SetValue(BarcodeOptionsProperty, value);
        }

        static void Redraw(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ZXingBarcodeImageView)bindable;
            if (string.IsNullOrEmpty(view.BarcodeValue))
                return;
            var writer = new BarcodeWriterPixelData { Format = view.BarcodeFormat, Options = view.BarcodeOptions ?? new EncodingOptions { Width = 150, Height = 150 } };
            var pixels = writer.Write(view.BarcodeValue);
            var bitmap = Bitmap(pixels.Width, pixels.Height, pixels.Pixels);
            view.Source = ImageSource.FromStream(() => new MemoryStream(bitmap));
        }

        /// <summary>A 32-bit top-down BMP file of BGRA pixels.</summary>
        static byte[] Bitmap(int width, int height, byte[] bgra)
        {
            var file = new MemoryStream();
            var w = new BinaryWriter(file);
            w.Write((byte)'B'); w.Write((byte)'M'); w.Write(54 + bgra.Length); w.Write(0); w.Write(54);
            w.Write(40); w.Write(width); w.Write(-height); w.Write((short)1); w.Write((short)32);
            w.Write(0); w.Write(bgra.Length); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
            w.Write(bgra);
            return file.ToArray();
        }
    }
}
