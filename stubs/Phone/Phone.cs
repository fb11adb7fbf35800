// Stand-in for the phone's app head: it starts Xamarin.Forms on the phone stand-in, creates the app, shows its pages
// the way a renderer would (a page appears when its tab is shown) and tells what a screen shows.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Bellario;
using Bellario.Interfaces;
using Poz1.NFCForms.Abstract;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static class Device
    {
        static PlatformServices services;
        static Page shown;

        public static MainThread Main { get; private set; }
        public static NfcReader Nfc { get; } = new NfcReader();
        public static App App { get; private set; }

        /// <summary>How many times the app asked to quit.</summary>
        public static int Quits => services.Quits;

        /// <summary>Starts Xamarin.Forms on a phone of the given platform, creates the app and shows its first page.</summary>
        public static App Start(string platform = "Android")
        {
            Main = Main ?? new MainThread();
            services = new PlatformServices(Main, platform);
            return Run(() =>
            {
                Xamarin.Forms.Device.PlatformServices = services;
                Xamarin.Forms.Device.Info = new PhoneDeviceInfo();
                Xamarin.Forms.Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.Register<ICloseApplication, CloseApplication>();
                DependencyService.RegisterSingleton<INfcForms>(Nfc);
                // The push service's token for this phone, which the platform keeps in secure storage.
                Xamarin.Essentials.SecureStorage.SetAsync("deviceID", "push-" + Guid.NewGuid().ToString("N"));
                // The phone's documents folder, where the app writes the documents it opens.
                System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify));
                shown = null;
                App = new App();
                // A new main page is shown once the code that set it has returned, as a phone's renderer does.
                App.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Main.Post(_ => ShowFirstPage(), null); };
                App.SendStart();
                ShowFirstPage();
                return App;
            });
        }

        public static Shell Shell => (Shell)App.MainPage;

        /// <summary>The page on screen under the popups.</summary>
        public static Page Page => shown;

        public static IReadOnlyList<Rg.Plugins.Popup.Pages.PopupPage> Popups => PopupNavigation.Instance.PopupStack;

        public static T Run<T>(Func<T> work)
        {
            T result = default(T);
            Main.Send(_ => result = work(), null);
            return result;
        }

        public static void Run(Action work) => Main.Send(_ => work(), null);

        /// <summary>Waits until the main thread has nothing to do and no loading overlay shows, for a while on end.</summary>
        public static void Settle(int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                if (!Main.Idle || Acr.UserDialogs.UserDialogs.Showing > 0)
                    quiet.Restart();
                else if (quiet.ElapsedMilliseconds > 300)
                    return;
                Thread.Sleep(20);
            }
        }

        /// <summary>Waits until a condition on the screen holds; false if it never did.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                if (Run(condition))
                    return true;
                Thread.Sleep(50);
            }
            return false;
        }

        static void ShowFirstPage()
        {
            if (App.MainPage is Shell shell)
                Show(shell.CurrentItem.CurrentItem.CurrentItem);
        }

        /// <summary>Shows the page of a shell item, as tapping it in the menu or tab bar does.</summary>
        public static Page Open(string name)
        {
            return Run(() => Show(Shell.FindByName<ShellContent>(name)));
        }

        static Page Show(ShellContent content)
        {
            var section = (ShellSection)content.Parent;
            var item = (ShellItem)section.Parent;
            if (shown != null)
                ((IPageController)shown).SendDisappearing();
            item.CurrentItem = section;
            section.CurrentItem = content;
            Shell.CurrentItem = item;
            shown = ((IShellContentController)content).GetOrCreateContent();
            ((IPageController)shown).SendAppearing();
            return shown;
        }

        /// <summary>The titles of the menu entries that show.</summary>
        public static List<string> Menu()
        {
            return Run(() => Shell.Items.Where(i => i.IsVisible)
                .SelectMany(i => i.Items).Where(s => s.IsVisible)
                .SelectMany(s => s.Items).Where(c => c.IsVisible)
                .Select(c => c.Title).ToList());
        }

        /// <summary>The texts a screen shows, one line an element, in the order they are laid out.</summary>
        public static string Describe(Element screen)
        {
            return Run(() =>
            {
                var text = new StringBuilder();
                Describe(screen, text);
                return text.ToString();
            });
        }

        static void Describe(Element element, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Page page when !string.IsNullOrEmpty(page.Title):
                    text.AppendLine("== " + page.Title);
                    break;
                case Label label when !string.IsNullOrEmpty(label.Text):
                    text.AppendLine(label.Text);
                    break;
                case Image image:
                    text.AppendLine("(image)");
                    break;
                case Button button:
                    text.AppendLine("[" + button.Text + "]");
                    break;
                case Entry entry:
                    text.AppendLine("<" + (string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text) + ">");
                    break;
                case Editor editor:
                    text.AppendLine("<" + editor.Text + ">");
                    break;
                case Picker picker:
                    text.AppendLine(picker.Title + ": " + picker.SelectedItem + " (" + string.Join(", ", picker.Items) + ")");
                    break;
                case DatePicker date:
                    text.AppendLine("<" + date.Date.ToString(date.Format) + ">");
                    break;
                case Xamarin.Forms.CheckBox check:
                    text.AppendLine(check.IsChecked ? "[x]" : "[ ]");
                    break;
                case Plugin.InputKit.Shared.Controls.CheckBox check:
                    text.AppendLine(check.IsChecked ? "[x]" : "[ ]");
                    return;
                case Xamarin.Forms.Switch toggle:
                    text.AppendLine(toggle.IsToggled ? "(on)" : "(off)");
                    break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Describe(child, text);
        }
    }
}
