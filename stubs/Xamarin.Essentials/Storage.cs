// Stands in for Xamarin.Essentials' Preferences and SecureStorage, which the served 1.8.1 only
// has on a phone. Both keep their values in a JSON file in the device's data folder.
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials.Host;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly JsonStore Store = new JsonStore("preferences.json");

        public static int Get(string key, int defaultValue) =>
            int.TryParse(Store.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public static bool Get(string key, bool defaultValue) =>
            bool.TryParse(Store.Get(key), out var value) ? value : defaultValue;

        public static void Set(string key, int value) => Store.Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, bool value) => Store.Set(key, value.ToString());
    }

    /// <summary>The phone's keystore; here a file of its own in the data folder.</summary>
    public static class SecureStorage
    {
        private static readonly JsonStore Store = new JsonStore("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Store.Remove(key);

        public static void RemoveAll() => Store.Clear();
    }
}
