/*
 * Supplies the list of third-party components shown with their version, license type and license
 * link.
 */
using System.Collections.ObjectModel;

namespace CyveTix.App.Models
{
    /// <summary>
    /// Has no instance state; its only member is static.
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// Builds a new collection on every call, so callers may add, remove or reorder items
        /// without affecting later calls. Entries keep the order they are written in, because
        /// nothing sorts them. The versions and links are literal strings, not read from the loaded
        /// assemblies, so they must be edited by hand to stay accurate.
        /// </summary>
        public static ObservableCollection<LicenseInfoItem> PopulateCollection()
        {
            // Each entry is positional: name, version, license type, link, matching the
            // LicenseInfoItem constructor. The result is an ObservableCollection, so a view bound
            // to it updates if items are later added or removed.
            return new ObservableCollection<LicenseInfoItem>() {
                new LicenseInfoItem("DryIoc.dll",                    "5.4.2",               "MIT",       "https://licenses.nuget.org/MIT"),
                new LicenseInfoItem("Microsoft.AppCenter",            "5.0.3",              "MIT",       "https://licenses.nuget.org/MIT"),
                new LicenseInfoItem("Microsoft.AppCenter.Analytics",  "5.0.3",              "MIT",       "https://licenses.nuget.org/MIT"),
                new LicenseInfoItem("Microsoft.AppCenter.Crashes",    "5.0.3",              "MIT",       "https://licenses.nuget.org/MIT"),
                new LicenseInfoItem("Newtonsoft.Json",                "13.0.3",              "MIT",       "https://licenses.nuget.org/MIT"),
                new LicenseInfoItem("PCLCrypto",                      "2.0.147",             "Ms-PL",     "https://raw.githubusercontent.com/AArnott/PCLCrypto/313d8a787a/LICENSE"),
                new LicenseInfoItem("Plugin.DeviceOrientation",      "1.0.7",              "MIT",       "https://github.com/wcoder/Xamarin.Plugin.DeviceOrientation/blob/master/LICENSE"),
                new LicenseInfoItem("PropertyChanged.Fody",          "4.1.0",               "MIT",       "https://licenses.nuget.org/MIT"),
                new LicenseInfoItem("Rg.Plugins.Popup",              "2.1.0",              "MIT",       "https://github.com/rotorgames/Rg.Plugins.Popup/blob/master/LICENSE.md"),
                new LicenseInfoItem("SkiaSharp.Extended",            "1.60.0",             "MIT",       "https://github.com/mono/SkiaSharp.Extended/blob/master/LICENSE"),
                new LicenseInfoItem("SkiaSharp.Svg",                 "1.60.0",             "MIT",       "https://github.com/mono/SkiaSharp.Extended/blob/master/LICENSE"),
                new LicenseInfoItem("SkiaSharp.Views.Forms",         "2.88.7",             "MIT",       "https://github.com/mono/SkiaSharp.Extended/blob/master/LICENSE"),
                new LicenseInfoItem("sqlite-net-pcl",                "1.8.116",             "MIT",       "https://raw.githubusercontent.com/praeclarum/sqlite-net/master/LICENSE"),
                new LicenseInfoItem("Telerik.UI.for.Xamarin",        "2023.3.1010",         "",          "http://www.telerik.com/purchase/license-agreements"),
                new LicenseInfoItem("Xamarin.Azure.NotificationHubs.Android", "1.1.4.1",   "MIT",       "https://github.com/xamarin/XamarinComponents/blob/master/LICENSE"),
                new LicenseInfoItem("Xamarin.Azure.NotificationHubs.iOS",     "3.1.1",        "MIT",      "https://github.com/xamarin/XamarinComponents/blob/master/LICENSE"),
                new LicenseInfoItem("Xamarin.Controls.SignaturePad.Forms", "3.0.0",        "MIT",      "https://go.microsoft.com/fwlink/?linkid=874508"),
                new LicenseInfoItem("Xamarin.Essentials",            "1.8.1",              "MIT",       "https://github.com/xamarin/Essentials/blob/main/LICENSE"),
                new LicenseInfoItem("Xamarin.CommunityToolkit",      "2.0.6",              "MIT",       "https://licenses.nuget.org/MIT"),
                new LicenseInfoItem("Xamarin.FFImageLoading.Svg.Forms",           "2.4.11.982", "MIT",       " https://raw.githubusercontent.com/luberda-molinet/FFImageLoading/master/LICENSE.md"),
                new LicenseInfoItem("Xamarin.FFImageLoading.Transformations",     "2.4.11.982", "MIT",       " https://raw.githubusercontent.com/luberda-molinet/FFImageLoading/master/LICENSE.md"),
                new LicenseInfoItem("Xamarin.Firebase.Messaging",    "123.2.1",              "MIT",       "https://github.com/xamarin/GooglePlayServicesComponents/blob/master/LICENSE.md"),
                new LicenseInfoItem("Xamarin.Forms",                 "5.0.0.2622",         "MIT",       "https://licenses.nuget.org/MIT"),
                new LicenseInfoItem("Xamarin.Forms.Maps",                      "5.0.0.2622", "MIT",       "https://licenses.nuget.org/MIT"),
                new LicenseInfoItem("Xamarin.Google.Dagger",         "2.47.0",              "MIT",       "https://github.com/xamarin/XamarinComponents/blob/master/LICENSE"),
                new LicenseInfoItem("WindowsAzure.Messaging.Managed",     "0.1.7.9",    "MS-EULA",   "https://go.microsoft.com/fwlink/?LinkId=218949"),
                new LicenseInfoItem("ZXing.Net.Mobile.Forms",        "3.1.0-beta2",         "MIT",       "https://github.com/Redth/ZXing.Net.Mobile/blob/master/LICENSE.txt"),
                new LicenseInfoItem("Com.Airbnb.Xamarin.Forms.Lottie", "4.1.0",            "Apache 2.0", "https://github.com/Baseflow/LottieXamarin/blob/master/LICENSE"),
            };
        }
    }
}
