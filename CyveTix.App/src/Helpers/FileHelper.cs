using System;
using System.IO;
using System.Linq;
using CyveTix.DataSources.Interfaces;
using DryIoc;
using Xamarin.Essentials;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// Opening downloaded files and telling pictures from other files.
    /// </summary>
    public static class FileHelper
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tiff" };

        /// <summary>
        /// Whether the file is a picture the app can show and upload as a photo, by its extension
        /// (any case): "IMG.JPEG" is, "x.heic" and "report.pdf" are not.
        /// </summary>
        public static bool IsImage(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            var extension = Path.GetExtension(fileName);
            return ImageExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Opens the bytes in the app the device offers for the file's type. The platform's IFile
        /// does this when registered; otherwise the file is written to the temporary folder and
        /// handed to the launcher. Nothing happens without data.
        /// </summary>
        public static async void LaunchFile(byte[] data, string fileName)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }

            fileName = SafeFileName(fileName);
            var platformFile = IoC.Container?.Resolve<IFile>(IfUnresolved.ReturnDefault);
            if (platformFile != null)
            {
                platformFile.LaunchFile(fileName, data);
                return;
            }

            try
            {
                var path = Path.Combine(Path.GetTempPath(), fileName);
                File.WriteAllBytes(path, data);
                await Launcher.OpenAsync(new Uri(path));
            }
            catch (Exception ex)
            {
                CyveTix.Helpers.AnalyticsCore.SendException(ex, nameof(FileHelper), nameof(LaunchFile));
            }
        }

        private static string SafeFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return "file";
            }

            var name = Path.GetFileName(fileName);
            foreach (var invalid in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalid, '_');
            }
            return name;
        }
    }
}
