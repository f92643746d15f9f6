// Stands in for the device side of Xamarin.Essentials (the served 1.8.1 throws off a phone):
// connectivity (always online), the main thread, the device's and the app's facts, permissions,
// geolocation, vibration, and the requests handed to other apps (launcher, browser), which the
// device writes to standard output, one line each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials.Host;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public enum ConnectionProfile
    {
        Unknown,
        Bluetooth,
        Cellular,
        Ethernet,
        WiFi
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    /// <summary>The device is on Wi-Fi with internet, and stays so: the event never fires.</summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add { }
            remove { }
        }
    }

    public static class MainThread
    {
        /// <summary>
        /// Runs the action on the UI loop of Xamarin.Forms' platform services where the device has
        /// installed them, else at once on this thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (HasPlatformServices())
                Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
            else
                action();
        }

        // Forms' getter throws until Forms.Init has installed the services.
        private static bool HasPlatformServices()
        {
            try
            {
                return Xamarin.Forms.Device.PlatformServices != null;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }

    /// <summary>Opens a URI in another app: the device prints the request.</summary>
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("launcher: " + uri);
            return Task.CompletedTask;
        }
    }

    /// <summary>Opens a web page in the browser: the device prints the request.</summary>
    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("browser: " + uri);
            return Task.CompletedTask;
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");

        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    /// <summary>A physical Android phone.</summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceType DeviceType => DeviceType.Physical;
    }

    /// <summary>The running app's version, taken from the started program's assembly.</summary>
    public static class AppInfo
    {
        private static Version Version => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version ?? new Version(1, 0);

        public static string VersionString => Version.ToString(3);

        public static string BuildString => Math.Max(Version.Revision, 0).ToString(CultureInfo.InvariantCulture);
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    /// <summary>The device grants every permission asked for.</summary>
    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The device's last fix: "latitude,longitude" in the data folder's location.txt, or null
        /// when the device has none.
        /// </summary>
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var path = System.IO.Path.Combine(DataFolder.Location, "location.txt");
            var parts = File.Exists(path) ? File.ReadAllText(path).Split(',') : new string[0];
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                return Task.FromResult(new Location(latitude, longitude));
            return Task.FromResult<Location>(null);
        }
    }

    /// <summary>The device has no motor to drive: a vibration does nothing.</summary>
    public static class Vibration
    {
        public static void Vibrate()
        {
        }

        public static void Vibrate(double duration)
        {
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }
}
