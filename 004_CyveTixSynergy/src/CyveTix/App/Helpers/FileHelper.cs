using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// Opens a downloaded file in the app that handles its type, and tells pictures from other
    /// files by their name.
    /// </summary>
    public static class FileHelper
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".heic", ".webp" };

        public static bool IsImage(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) && ImageExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant());
        }

        /// <summary>
        /// The file is written under its own name to the temporary folder and that copy is opened;
        /// no data opens nothing.
        /// </summary>
        public static async Task LaunchFile(byte[] data, string fileName)
        {
            if (data == null)
            {
                return;
            }

            var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(string.IsNullOrWhiteSpace(fileName) ? "file" : fileName));
            File.WriteAllBytes(path, data);
            await Launcher.OpenAsync(new Uri(path));
        }
    }
}
