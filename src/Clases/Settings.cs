using Xamarin.Essentials;

namespace Bellario.Clases
{
    /// <summary>
    /// The app's stored settings, kept across restarts. A key never saved reads as "", never null.
    /// </summary>
    public static class Settings
    {
        public static string GetConfig(string key)
        {
            return Preferences.Get(key, "");
        }

        public static void SaveConfig(string key, string value)
        {
            Preferences.Set(key, value ?? "");
        }
    }
}
