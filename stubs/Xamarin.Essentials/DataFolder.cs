// Stands in for the phone's app-private storage that Xamarin.Essentials writes to: the device's
// data folder, and the small JSON files in it that keep Preferences and SecureStorage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials.Host
{
    /// <summary>
    /// The device's data folder. The device sets it; else the CYVETIX_DATA environment variable
    /// names it; else it is a folder under the temp folder.
    /// </summary>
    public static class DataFolder
    {
        private static string _location;

        public static string Location
        {
            get
            {
                var location = _location
                    ?? Environment.GetEnvironmentVariable("CYVETIX_DATA")
                    ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cyvetix-device");
                Directory.CreateDirectory(location);
                return location;
            }
            set => _location = value;
        }
    }

    /// <summary>A string-to-string store kept as one JSON file in the data folder.</summary>
    internal sealed class JsonStore
    {
        private readonly string _fileName;
        private readonly object _lock = new object();

        public JsonStore(string fileName)
        {
            _fileName = fileName;
        }

        private string FilePath => System.IO.Path.Combine(DataFolder.Location, _fileName);

        public string Get(string key)
        {
            lock (_lock)
            {
                return Read().TryGetValue(key, out var value) ? value : null;
            }
        }

        public void Set(string key, string value)
        {
            lock (_lock)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }
        }

        public bool Remove(string key)
        {
            lock (_lock)
            {
                var values = Read();
                var removed = values.Remove(key);
                if (removed)
                    Write(values);
                return removed;
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                Write(new Dictionary<string, string>());
            }
        }

        private Dictionary<string, string> Read()
        {
            var path = FilePath;
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                ?? new Dictionary<string, string>();
        }

        private void Write(Dictionary<string, string> values) =>
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
    }
}
