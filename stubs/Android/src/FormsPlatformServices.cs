// Stand-in for the platform services that Xamarin.Forms.Platform.Android installs in Forms.Init, so
// that Xamarin.Forms core runs headless: the main thread is the main looper's (stubs/Android
// AndroidOS.cs), timers run on it, named sizes are Android's sp sizes, and the application's
// properties are kept in a file in the app's files folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly System.Net.Http.HttpClient s_http = new System.Net.Http.HttpClient();

        readonly Handler _handler = new Handler(Looper.MainLooper);

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme =>
            (global::Android.App.Application.Context.Resources.Configuration.UiMode & global::Android.Content.Res.UiMode.NightMask) == global::Android.Content.Res.UiMode.NightYes
                ? OSAppTheme.Dark
                : OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _handler.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>Android's text sizes, in sp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    return 14;
            }
        }

        /// <summary>Nothing is measured on a headless device.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await s_http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FilesDirStorage();

        public void OpenUriAction(Uri uri) =>
            global::Android.App.Application.Context.StartActivity(new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));

        public void QuitApplication() => global::Android.App.Instrumentation.ResumedActivity?.Finish();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                {
                    _handler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
                }
            }

            _handler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
        }
    }

    /// <summary>Animation frames every 16 ms on the main thread.</summary>
    sealed class LooperTicker : Ticker
    {
        readonly Handler _handler = new Handler(Looper.MainLooper);
        bool _enabled;

        protected override void EnableTimer()
        {
            _enabled = true;
            // A fixed 16 ms delay on the main looper stands in for Xamarin.Forms' Android ticker,
            // which follows the display's frames through a repeating ValueAnimator.
            _handler.PostDelayed(Frame, 16);
        }

        protected override void DisableTimer() => _enabled = false;

        void Frame()
        {
            if (!_enabled)
            {
                return;
            }

            SendSignals();
            _handler.PostDelayed(Frame, 16);
        }
    }

    /// <summary>The app's storage for Xamarin.Forms: its files folder.</summary>
    sealed class FilesDirStorage : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(global::Android.App.Instrumentation.DataDirectory, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(global::Android.App.Instrumentation.DataDirectory);
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>The stand-in screen: 360 x 640 dp at density 2, portrait.</summary>
    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo()
        {
            // Orientation is set once and never changes in this stub, while Xamarin.Forms' Android
            // device info follows the activity's configuration.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        /// <summary>
        /// These sizes and the density are fixed values here, whereas Xamarin.Forms' Android device
        /// info reads them from the display's metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(720, 1280);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 2;
    }

    /// <summary>The system styles that Application asks for: none beyond Xamarin.Forms' own.</summary>
    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so Device.Styles keys such as TitleStyle resolve to nothing here,
        /// whereas Xamarin.Forms' Android provider builds those styles from Android's text
        /// appearances.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Keeps Application.Properties in a file in the app's files folder.</summary>
    sealed class PropertiesDeserializer : IDeserializer
    {
        const string PropertyStoreFile = "PropertyStore.forms";

        static string StorePath => Path.Combine(global::Android.App.Instrumentation.DataDirectory, PropertyStoreFile);

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(StorePath))
            {
                return Task.FromResult<IDictionary<string, object>>(null);
            }

            using (var stream = File.OpenRead(StorePath))
            {
                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                return Task.FromResult<IDictionary<string, object>>((Dictionary<string, object>)serializer.ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(global::Android.App.Instrumentation.DataDirectory);
            using (var stream = File.Create(StorePath))
            {
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
            }

            return Task.CompletedTask;
        }
    }
}
