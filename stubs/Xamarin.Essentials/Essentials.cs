// Stand-in for Xamarin.Essentials, whose served netstandard build throws on every device call. These are the
// phone's devices as the app uses them: what a device would sense (a location, a picked file, the user's answer to
// a permission) is handed in by its caller; what the app asks of it (an opened address, a launched file) is recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        /// <summary>Every address the app opened in the browser, oldest first.</summary>
        public static List<string> Opened { get; } = new List<string>();

        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            lock (Opened) Opened.Add(uri);
            return Task.CompletedTask;
        }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        /// <summary>Every address and file the app handed to other apps, oldest first.</summary>
        public static List<string> Launched { get; } = new List<string>();

        public static Task OpenAsync(Uri uri)
        {
            lock (Launched) Launched.Add(uri.ToString());
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            if (!System.IO.File.Exists(request.File.FullPath))
                throw new FileNotFoundException(request.File.FullPath);
            lock (Launched) Launched.Add(request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public static class VersionTracking
    {
        static Version Version => Xamarin.Forms.Application.Current?.GetType().Assembly.GetName().Version ?? new Version(1, 0, 0, 0);
        public static string CurrentVersion => Version.ToString(3);
        public static string CurrentBuild => Version.Revision.ToString();
    }

    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Bellario");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    /// <summary>Values kept in a file of the app's data folder, so they survive a restart.</summary>
    public static class Preferences
    {
        static readonly object gate = new object();
        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.xml");

        static Dictionary<string, string> Load()
        {
            if (!System.IO.File.Exists(FilePath))
                return new Dictionary<string, string>();
            return XDocument.Load(FilePath).Root.Elements("entry").ToDictionary(e => (string)e.Attribute("key"), e => e.Value);
        }

        static void Save(Dictionary<string, string> values)
        {
            new XElement("preferences", values.Select(kv => new XElement("entry", new XAttribute("key", kv.Key), kv.Value))).Save(FilePath);
        }

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                // A null value is saved as an empty entry, so a later Get gives an empty string
                // rather than its default; Xamarin.Essentials removes the key instead.
                values[key] = value;
                Save(values);
            }
        }

        public static void Clear()
        {
            lock (gate) Save(new Dictionary<string, string>());
        }
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values live only in memory and are lost when the process ends, unlike
        /// Xamarin.Essentials, which keeps them in the platform's secure store across restarts.
        /// </summary>
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            lock (values) return Task.FromResult(values.TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            lock (values) values[key] = value;
            return Task.CompletedTask;
        }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        static readonly Dictionary<Type, PermissionStatus> statuses = new Dictionary<Type, PermissionStatus>();

        /// <summary>What the user answers when the app asks for a permission.</summary>
        public static PermissionStatus UserAnswer { get; set; } = PermissionStatus.Granted;

        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (statuses) return Task.FromResult(statuses.TryGetValue(typeof(TPermission), out var status) ? status : PermissionStatus.Unknown);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (statuses) return Task.FromResult(statuses[typeof(TPermission)] = UserAnswer);
        }
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }

    public static class Geolocation
    {
        /// <summary>Where the phone is; null while it has no fix.</summary>
        public static Location Current { get; set; }

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            // The requested accuracy, the timeout and the cancellation token are all ignored here;
            // Xamarin.Essentials honours them.
            return Task.FromResult(Current);
        }
    }

    public class FilePickerFileType
    {
        public static readonly FilePickerFileType Pdf = new FilePickerFileType();
    }

    public class PickOptions
    {
        public FilePickerFileType FileTypes { get; set; }
        public string PickerTitle { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FileName { get; }
        public string FullPath { get; }
    }

    public static class FilePicker
    {
        /// <summary>The file the user will pick next; null cancels the pick.</summary>
        public static string NextPick { get; set; }

        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            var path = NextPick;
            NextPick = null;
            return Task.FromResult(path == null ? null : new FileResult(path));
        }
    }
}
