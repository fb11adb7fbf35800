// Each test starts the club server afresh on a loopback port, points the app at it and starts the app on the phone
// stand-in as a phone would, with empty stored settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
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
        WebApplication server;

        /// <summary>The path and query of every request the club server got.</summary>
        protected static readonly List<string> Requests = new List<string>();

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
            lock (Requests) Requests.Clear();
            server = Serve(null);
            Xamarin.Essentials.Preferences.Clear();
            Xamarin.Essentials.Browser.Opened.Clear();
            Xamarin.Essentials.Launcher.Launched.Clear();
        }

        /// <summary>Restarts the club server on a changed copy of its seed data (call it before Start).</summary>
        protected void UseData(Action<JsonObject> change)
        {
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"))).AsObject();
            change(data);
            var file = Path.GetTempFileName();
            File.WriteAllText(file, data.ToJsonString());
            server.StopAsync().Wait();
            server = Serve(file);
        }

        static WebApplication Serve(string file)
        {
            var app = FasServer.FasServer.Create(url, file);
            app.Use((context, next) => { lock (Requests) Requests.Add(context.Request.Path + context.Request.QueryString); return next(); });
            app.StartAsync().Wait();
            return app;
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

        protected static void Type(InputView input, string text) => Phone.Device.Run(() => input.Text = text);

        /// <summary>Moves the focus into an element and out of it again, as leaving a field does.</summary>
        protected static void Leave(VisualElement element)
        {
            Phone.Device.Run(() =>
            {
                ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            });
            Phone.Device.Settle();
        }

        /// <summary>Taps a view that reacts through a tap gesture.</summary>
        protected static void TapView(View view)
        {
            Phone.Device.Run(() => { foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view); });
            Phone.Device.Settle();
        }

        protected static void Tick(CheckBox box, bool ticked = true)
        {
            Phone.Device.Run(() => box.IsChecked = ticked);
            Phone.Device.Settle();
        }

        protected static void Pick(Picker picker, int index)
        {
            Phone.Device.Run(() => picker.SelectedIndex = index);
            Phone.Device.Settle();
        }

        /// <summary>Closes the popup on top with its own button.</summary>
        protected static void ClosePopup() => Tap(Find<Button>(Phone.Device.Popups.Last(), "btnClose"));

        /// <summary>Signs in on the login popup that a member page pushed, and closes the server's answer.</summary>
        protected static void Login(string user, string password, bool remember = false)
        {
            var login = Phone.Device.Popups.OfType<Bellario.views.LoginPage>().Single();
            Type(Find<Entry>(login, "txtphone"), user);
            Type(Find<Entry>(login, "txtactivationcode"), password);
            Tick(Find<CheckBox>(login, "chkSaveLogin"), remember);
            Tap(Find<Button>(login, "btnValidar"));
            if (Phone.Device.Popups.LastOrDefault() is Bellario.Messages.OkPage)
                ClosePopup();
        }

        /// <summary>Opens a member page from the menu and signs in on the popup it shows.</summary>
        protected static Page OpenAsMember(string name, string user = "anna", string password = "anna1234")
        {
            var page = Phone.Device.Open(name);
            Phone.Device.Settle();
            Login(user, password);
            return page;
        }

        /// <summary>The cells of a data grid's rows under its header, one array a row.</summary>
        protected static List<View[]> Rows(Grid grid)
        {
            return Phone.Device.Run(() => grid.Children.Where(v => Grid.GetRow(v) > 0)
                .GroupBy(Grid.GetRow).OrderBy(g => g.Key)
                .Select(g => g.OrderBy(Grid.GetColumn).ToArray()).ToList());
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
