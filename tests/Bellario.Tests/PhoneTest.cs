// Each test starts the club server afresh on a loopback port, points the app at it and starts the app on the phone
// stand-in as a phone would, with empty stored settings.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Bellario.Clases;
using Microsoft.AspNetCore.Builder;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Phone;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bellario.Tests
{
    public abstract class PhoneTest : IDisposable
    {
        static readonly string url;
        readonly WebApplication server;

        static PhoneTest()
        {
            var home = Directory.CreateTempSubdirectory("bellario-").FullName;
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("FAS_SERVER_URL", url);
        }

        protected PhoneTest()
        {
            server = FasServer.FasServer.Create(url);
            server.StartAsync().Wait();
            Xamarin.Essentials.Preferences.Clear();
            Xamarin.Essentials.Browser.Opened.Clear();
            Xamarin.Essentials.Launcher.Launched.Clear();
        }

        /// <summary>Starts the app with these stored settings, as a phone would, and waits for Home to settle.</summary>
        protected App Start(string platform = "Android", params (string key, string value)[] settings)
        {
            foreach (var (key, value) in settings)
                Settings.SaveConfig(key, value);
            if (Phone.Device.Main != null)
                Phone.Device.Run(() => { foreach (var popup in PopupNavigation.Instance.PopupStack) PopupNavigation.Instance.RemovePageAsync(popup); });
            var app = Phone.Device.Start(platform);
            Phone.Device.Settle();
            return app;
        }

        protected static T Find<T>(Element page, string name) where T : Element => Phone.Device.Run(() => page.FindByName<T>(name));

        protected static void Tap(Button button)
        {
            Phone.Device.Run(() => ((IButtonController)button).SendClicked());
            Phone.Device.Settle();
        }

        protected static string Screen(Element page) => Phone.Device.Describe(page);

        /// <summary>What the popup on top shows; "" when none shows.</summary>
        protected static string TopPopup() => Phone.Device.Popups.Count == 0 ? "" : Phone.Device.Describe(Phone.Device.Popups.Last());

        public void Dispose()
        {
            Phone.Device.Settle();
            server.StopAsync().Wait();
            server.DisposeAsync().AsTask().Wait();
        }
    }
}
