// Stand-in for the phone: what Xamarin.Forms asks of a platform (main thread, timers, sizes, quit) and the
// platform's own services that the app gets from DependencyService (closing the app, the NFC reader).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Bellario.Interfaces;
using Poz1.NFCForms.Abstract;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>The phone's main thread: one thread that runs every posted piece of work in turn.</summary>
    public class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int busy;

        public MainThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;
        public bool Idle => queue.Count == 0 && Volatile.Read(ref busy) == 0;

        /// <summary>Exceptions that reached the main loop (an async void handler that threw).</summary>
        public ConcurrentQueue<Exception> Errors { get; } = new ConcurrentQueue<Exception>();

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
                done.Wait();
            }
            if (error != null)
                throw new TargetInvocationException(error);
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (d, state) in queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref busy);
                // Exceptions from posted work are kept in Errors and the loop goes on, whereas on
                // a real phone an unhandled exception on the main thread ends the app.
                try { d(state); }
                catch (Exception e) { Errors.Enqueue(e); }
                finally { Interlocked.Decrement(ref busy); }
            }
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly MainThread main;

        public PlatformServices(MainThread main, string platform)
        {
            this.main = main;
            RuntimePlatform = platform;
        }

        public int Quits;

        public bool IsInvokeRequired => !main.IsCurrent;
        /// <summary>
        /// The theme is always light here, whereas a phone reports the theme the user chose.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform { get; }

        public void BeginInvokeOnMainThread(Action action) => main.Post(_ => action(), null);

        public Ticker CreateTicker() => new PhoneTicker(main);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Title: return 22;
                case NamedSize.Header: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Every view measures 100 by 40 here, whatever it is and whatever the constraints, whereas
        /// a platform measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri);

        /// <summary>
        /// This throws here, whereas a platform returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => Xamarin.Essentials.Launcher.OpenAsync(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => main.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }

        /// <summary>
        /// This only counts the request and the app keeps running, unlike a phone, which closes it.
        /// </summary>
        public void QuitApplication() => Interlocked.Increment(ref Quits);
    }

    class PhoneTicker : Ticker
    {
        readonly MainThread main;
        Timer timer;

        public PhoneTicker(MainThread main) => this.main = main;

        protected override void EnableTimer() => timer = new Timer(_ => main.Post(__ => SendSignals(), null), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// These sizes are fixed here, whereas a phone reports its own display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(360, 780);
        public override double ScalingFactor => 3;
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The platform's way to close the app: it asks the app to quit.</summary>
    class CloseApplication : ICloseApplication
    {
        public void closeApplication() => Application.Current.Quit();
    }

    /// <summary>The phone's NFC reader: Touch holds a tag with one NDEF text record to it; the tag comes on the main thread.</summary>
    public class NfcReader : INfcForms
    {
        public event EventHandler<NfcFormsTag> NewTag;

        public void Touch(string payload)
        {
            var tag = new NfcFormsTag { IsNdefSupported = true };
            tag.NdefMessage.Add(new NdefRecord { Payload = Encoding.ASCII.GetBytes(payload) });
            Device.Run(() => NewTag?.Invoke(this, tag));
        }
    }
}
