/*
 * Returns the text of an HTML file embedded as an assembly resource, with the EULA's file name
 * chosen per platform, or an empty string when no resource matches.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using CyveTix.App.Interfaces;
using Xamarin.Forms;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// Reads the legal pages shipped inside the app as HTML: the app's own copy when it embeds one,
    /// else the framework's.
    /// </summary>
    public static class FileReader
    {
        public static string LoadEula(ICoreApplicationInfo applicationInfo)
        {
            // iOS and UWP have their own names and every other platform uses the Android one; an
            // empty name falls back to EULA.html.
            var fileName = Device.RuntimePlatform == Device.iOS ? applicationInfo.iOSEULAFilename
                : Device.RuntimePlatform == Device.UWP ? applicationInfo.UWPEULAFilename
                : applicationInfo.AndroidEULAFilename;
            return Load(applicationInfo, string.IsNullOrEmpty(fileName) ? "EULA.html" : fileName);
        }

        public static string LoadPrivacyStatement(ICoreApplicationInfo applicationInfo)
        {
            return Load(applicationInfo, "PrivacyStatement.html");
        }

        private static string Load(ICoreApplicationInfo applicationInfo, string fileName)
        {
            // The assembly that defines the application-info type is searched before this one, so
            // an app's embedded copy wins over the framework's.
            foreach (var assembly in new[] { applicationInfo.GetType().Assembly, typeof(FileReader).Assembly })
            {
                // Matching is by suffix because resource names carry a namespace prefix; any
                // resource ending in the file name matches, and the first one listed is taken.
                var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(fileName));
                if (resourceName != null)
                {
                    using (var reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            return string.Empty;
        }
    }
}
