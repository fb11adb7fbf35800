/*
 * Checks door access and the member pages that show codes: a door QR scanned on Android and on
 * iOS, an unknown code refused, a fresh personal QR on each request, a door opened by NFC only
 * inside a reading window, and the member card's drawing. Each test starts the app on the
 * simulated phone, opens a page as a member, drives its controls, then reads the resulting popup
 * or image. Screen state is read through Phone.Device.Run, and after a scan or a tag the tests
 * wait with Settle or WaitFor before looking at popups.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Bellario.Clases;
using Bellario.Messages;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace Bellario.Tests
{
    public class AccessTests : PhoneTest
    {
        /// <summary>
        /// Gets an image's drawn bytes by reading its source on the device thread, which must be a
        /// StreamImageSource or the cast throws. The stream is opened synchronously and copied
        /// whole, so two calls can be compared byte for byte.
        /// </summary>
        static byte[] Picture(Image image)
        {
            var source = (StreamImageSource)Phone.Device.Run(() => image.Source);
            using (var stream = source.Stream(CancellationToken.None).Result)
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        /// <summary>Opens the door QR page, scans a code and waits for the answer.</summary>
        static void ScanDoor(Page page, string code)
        {
            // Camera.Show returns false when no scanner is watching, so this assert also checks
            // that tapping btnQR opened one.
            Tap(Find<Button>(page, "btnQR"));
            Assert.True(Camera.Show(code));
            Phone.Device.Settle();
        }

        [Fact]
        public void AndroidOpensADoorByQr()
        {
            Start();
            var page = OpenAsMember("qr");
            ScanDoor(page, "DOOR-01-MAIN");

            Assert.IsType<OkPage>(Phone.Device.Popups.Single());
            Assert.Contains("Access granted: Main entrance, Club Centre", TopPopup());
            // With no location in the answer there is no position text, unlike the iOS test, where
            // the position is sent.
            Assert.DoesNotContain("(at", TopPopup());
        }

        [Fact]
        public void IosOpensADoorByQrSendingTheLocationWhenTheServerAsks()
        {
            UseData(d => d["SETTINGS"]["GEOLOCALISATION_STATUS"] = true);
            // Geolocation.Current is static, so the finally resets it to null for the tests that
            // expect no fix.
            Xamarin.Essentials.Geolocation.Current = new Xamarin.Essentials.Location(41.5, 2.25);
            try
            {
                Start("iOS");
                var page = OpenAsMember("qr", "jordi", "jordi1234");
                Tap(Find<Button>(page, "btnQR"));
                Assert.IsType<views.ScannerPage>(Phone.Device.Popups.Single());
                Camera.Show("DOOR-02-MAIN");
                Phone.Device.Settle();

                Assert.IsType<OkPage>(Phone.Device.Popups.Single());
                Assert.Contains("Access granted: Main entrance, Club Nord (at 41.5 2.25)", TopPopup());
            }
            finally { Xamarin.Essentials.Geolocation.Current = null; }
        }

        [Fact]
        public void UnknownDoorCodeIsRefused()
        {
            Start();
            var page = OpenAsMember("qr");
            ScanDoor(page, "DOOR-99");

            Assert.IsType<ErrorPage>(Phone.Device.Popups.Single());
            Assert.Contains("(9040) Invalid access code", TopPopup());
        }

        [Fact]
        public void EachRequestGivesANewPersonalQr()
        {
            Start();
            var page = OpenAsMember("qrgen");
            var image = Find<Image>(page, "imgQR");
            Assert.False(image.IsVisible);

            Tap(Find<Button>(page, "btnRead"));
            Assert.True(image.IsVisible);
            Assert.Contains("Anna Puig Serra - " + DateTime.Today.ToString("yyyy-MM-dd"), Screen(page));
            var first = Picture(image);
            Tap(Find<Button>(page, "btnRead"));
            // Each tap must draw a code with new content, so the second picture's bytes differ
            // from the first.
            Assert.NotEqual(first, Picture(image));
        }

        [Fact]
        public void NfcTagOpensTheDoorOnlyWhileReading()
        {
            Start();
            var page = OpenAsMember("nfc");
            Phone.Device.Nfc.Touch("DOOR-01-POOL");   // the reading window is closed
            Phone.Device.Settle();
            Assert.Empty(Phone.Device.Popups);

            var read = Find<Button>(page, "btnNFC");
            Phone.Device.Run(() => ((IButtonController)read).SendClicked());   // opens a 10 s reading window
            Phone.Device.Nfc.Touch("DOOR-01-POOL");
            Assert.True(Phone.Device.WaitFor(() => Phone.Device.Popups.Count > 0));
            Assert.IsType<OkPage>(Phone.Device.Popups.Single());
            Assert.Contains("Access granted: Pool, Club Centre", TopPopup());
            ClosePopup();
            Phone.Device.Nfc.Touch("DOOR-01-MAIN");   // one tag a reading
            Phone.Device.Settle();
            Assert.Empty(Phone.Device.Popups);
        }

        [Fact]
        public void MemberCardShowsTheCardNameIdAndAReadableQr()
        {
            Start();
            var page = OpenAsMember("carnet");
            var screen = Screen(page);
            Assert.Contains("Anna Puig Serra", screen);
            Assert.Contains("100234", screen);
            Assert.IsType<StreamImageSource>(Phone.Device.Run(() => Find<Image>(page, "imgcarnet").Source));

            var bmp = Picture(Find<ZXingBarcodeImageView>(page, "QRCodeView"));
            // The stub writes a 54-byte BMP header with the width at offset 18 and the height,
            // negated for top-down rows, at offset 22, so pixels start at byte 54. For example,
            // 150 by 150 pixels give 90000 BGRA bytes.
            int width = BitConverter.ToInt32(bmp, 18), height = -BitConverter.ToInt32(bmp, 22);
            var pixels = new ZXing.RGBLuminanceSource(bmp.Skip(54).ToArray(), width, height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32);
            // Decoding the bitmap proves that it is a readable QR whose text is Config.QR_CARNET
            // followed by the member id.
            Assert.Equal(Config.QR_CARNET + "100234", new ZXing.BarcodeReaderGeneric().Decode(pixels).Text);
        }

        [Fact]
        public void MemberCardWithoutKnownStatusHasNoCardImage()
        {
            // The third member's status is set to B, a value for which the card page shows no
            // stream image.
            UseData(d => d["MEMBERS"][2]["STATUS"] = "B");
            Start();
            var page = OpenAsMember("carnet", "marta", "marta1234");
            Assert.Contains("Marta Lopez Garcia", Screen(page));
            Assert.IsNotType<StreamImageSource>(Phone.Device.Run(() => Find<Image>(page, "imgcarnet").Source));
        }
    }
}
