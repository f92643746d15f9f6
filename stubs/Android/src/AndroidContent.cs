// Stand-in for Mono.Android's Android.Content (Context, Intent, ClipData, the package manager), its
// Res and PM namespaces, and Android.Net.Uri: what the Android heads call, holding real values. The
// device (stubs/Device) sees each activity an app starts through Instrumentation.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AccessibilityService = "accessibility";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";

        public virtual Res.Resources Resources => Res.Resources.System;

        public virtual PM.PackageManager PackageManager => PM.PackageManager.Instance;

        public virtual string PackageName => Android.App.Application.Context.PackageName;

        public virtual Context ApplicationContext => Android.App.Application.Context;

        /// <summary>The app's private files folder, inside the device's data folder.</summary>
        public virtual Java.IO.File FilesDir => new Java.IO.File(Android.App.Instrumentation.DataDirectory);

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// Values are stored as strings and parsed on read. So a "5" saved with PutString reads
        /// back through GetInt as 5, and a value of the wrong type gives the default. Android
        /// throws ClassCastException for a type mismatch instead.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public virtual Java.Lang.Object GetSystemService(string name) => Android.App.Application.Context.GetSystemService(name);

        public virtual void StartActivity(Intent intent) => Android.App.Instrumentation.RequestStart(this, intent, -1);
    }

    /// <summary>Opens the content behind a file or content uri: on this device each is a file path.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => System.IO.File.OpenRead(uri.Path);
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);

        string GetString(string key, string defValue);

        bool GetBoolean(string key, bool defValue);

        int GetInt(string key, int defValue);

        long GetLong(string key, long defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor Clear();

        void Apply();

        bool Commit();
    }

    /// <summary>A named preferences file, kept as JSON in shared_prefs under the device's data folder.</summary>
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> s_open = new Dictionary<string, SharedPreferences>();

        readonly string _path;
        readonly Dictionary<string, string> _values;

        SharedPreferences(string path)
        {
            _path = path;
            _values = System.IO.File.Exists(path)
                ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        public static SharedPreferences Open(string name)
        {
            var path = System.IO.Path.Combine(Android.App.Instrumentation.DataDirectory, "shared_prefs", name + ".json");
            lock (s_open)
            {
                if (!s_open.TryGetValue(path, out var preferences))
                {
                    preferences = s_open[path] = new SharedPreferences(path);
                }

                return preferences;
            }
        }

        string Get(string key)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) ? value : null;
            }
        }

        public bool Contains(string key) => Get(key) != null;

        public string GetString(string key, string defValue) => Get(key) ?? defValue;

        public bool GetBoolean(string key, bool defValue) => bool.TryParse(Get(key), out var value) ? value : defValue;

        public int GetInt(string key, int defValue) => int.TryParse(Get(key), out var value) ? value : defValue;

        public long GetLong(string key, long defValue) => long.TryParse(Get(key), out var value) ? value : defValue;

        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _preferences;
            readonly List<Action<Dictionary<string, string>>> _changes = new List<Action<Dictionary<string, string>>>();

            public Editor(SharedPreferences preferences)
            {
                _preferences = preferences;
            }

            ISharedPreferencesEditor Change(Action<Dictionary<string, string>> change)
            {
                _changes.Add(change);
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Change(v => { if (value == null) v.Remove(key); else v[key] = value; });

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Change(v => v[key] = value.ToString());

            public ISharedPreferencesEditor PutInt(string key, int value) => Change(v => v[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture));

            public ISharedPreferencesEditor PutLong(string key, long value) => Change(v => v[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture));

            public ISharedPreferencesEditor Remove(string key) => Change(v => v.Remove(key));

            public ISharedPreferencesEditor Clear() => Change(v => v.Clear());

            /// <summary>
            /// This writes to disk before returning, unlike Android's apply, which commits in
            /// memory and writes in the background.
            /// </summary>
            public void Apply() => Commit();

            /// <summary>
            /// Changes run in the order the editor calls came in, so a Clear after a Put erases
            /// that Put, whereas Android always applies clear first. A failed write throws here
            /// instead of returning false.
            /// </summary>
            public bool Commit()
            {
                lock (_preferences._values)
                {
                    foreach (var change in _changes)
                    {
                        change(_preferences._values);
                    }

                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_preferences._path));
                    System.IO.File.WriteAllText(_preferences._path, System.Text.Json.JsonSerializer.Serialize(_preferences._values));
                }

                return true;
            }
        }
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    /// <summary>A request to start an activity, with its action, data, type and extras.</summary>
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraBcc = "android.intent.extra.BCC";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly Bundle _extras = new Bundle();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri data)
        {
            Action = action;
            Data = data;
        }

        /// <summary>
        /// packageContext is ignored. ResolveActivity takes the package from Application.Context,
        /// not from the given context as Android does.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        /// <summary>The activity class this intent names, if any.</summary>
        public Type ComponentType { get; set; }

        public Bundle Extras => _extras.Values.Count == 0 ? null : _extras;

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, string[] value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) => Put(name, value.ToList());

        Intent Put(string name, object value)
        {
            _extras.Values[name] = value;
            return this;
        }

        /// <summary>
        /// Any stored value gives its ToString, so an int extra 5 reads as "5". Android returns
        /// null for an extra that is not a string.
        /// </summary>
        public string GetStringExtra(string name) => _extras.Get(name)?.ToString();

        /// <summary>
        /// A string extra that parses as an int is returned as that int. Android returns
        /// defaultValue for any extra that is not an int.
        /// </summary>
        public int GetIntExtra(string name, int defaultValue) => _extras.Get(name) switch
        {
            int i => i,
            string s when int.TryParse(s, out var parsed) => parsed,
            _ => defaultValue,
        };

        public Java.Lang.Object GetParcelableExtra(string name) => _extras.Get(name) as Java.Lang.Object;

        public IList<IParcelable> GetParcelableArrayListExtra(string name) => _extras.Get(name) as IList<IParcelable>;

        /// <summary>The activity that would handle this intent: the named class, or the device's resolver for an action.</summary>
        public ComponentName ResolveActivity(PM.PackageManager packageManager)
        {
            if (ComponentType != null)
            {
                return new ComponentName(Android.App.Application.Context.PackageName, ComponentType.FullName);
            }

            // packageManager is never consulted. Any intent with an action resolves to the system
            // resolver, so an action nothing handles still gets a component here, where Android
            // would return null.
            return Action == null ? null : new ComponentName("android", "com.android.internal.app.ResolverActivity");
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }
    }

    /// <summary>Clipboard or drag data.</summary>
    public class ClipData : Java.Lang.Object
    {
        public ClipData(string label, Item item)
        {
            Label = label;
            FirstItem = item;
        }

        public string Label { get; }

        public Item FirstItem { get; }

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, new Item(text));

        public class Item : Java.Lang.Object
        {
            public Item(string text)
            {
                Text = text;
            }

            public string Text { get; }
        }
    }

    public interface IDialogInterface
    {
        void Cancel();

        void Dismiss();
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public sealed class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }
    }

    public sealed class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    /// <summary>The installed packages: on the stand-in device only the app itself.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public const string FeatureFingerprint = "android.hardware.fingerprint";

        /// <summary>The device has no camera, sensors or other hardware features to offer.</summary>
        public bool HasSystemFeature(string featureName) => false;

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Android.App.Application.Context.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }

            return new ApplicationInfo { PackageName = packageName };
        }

        /// <summary>The app's package; its version is the version of the app's program.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            GetApplicationInfo(packageName, flags);
            var version = (Android.App.Instrumentation.ApplicationAssembly ?? System.Reflection.Assembly.GetEntryAssembly())?.GetName().Version ?? new Version(1, 0);
            return new PackageInfo { PackageName = packageName, VersionName = version.ToString(3) };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode
    {
        NightNo = 0x10,
        NightYes = 0x20,
        NightMask = 0x30,
        TypeNormal = 0x1,
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    /// <summary>The device configuration: portrait, normal screen, light (not night) mode.</summary>
    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;

        public UiMode UiMode { get; set; } = UiMode.TypeNormal | UiMode.NightNo;
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources System = new Resources();

        public Configuration Configuration { get; } = new Configuration();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            States = states;
            Colors = colors;
        }

        public int[][] States { get; }

        public int[] Colors { get; }
    }
}

namespace Android.Util
{
    /// <summary>The stand-in screen's density: 2 pixels a dp, and a font scale of 1.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2f;

        public float ScaledDensity { get; set; } = 2f;
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, IParcelable
    {
        readonly string _uri;

        Uri(string uri)
        {
            _uri = uri;
        }

        /// <summary>
        /// A null string gives null here, whereas Android's Uri.parse throws for null.
        /// </summary>
        public static Uri Parse(string uriString) => uriString == null ? null : new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(System.IO.Path.GetFullPath(file.Path)).AbsoluteUri);

        /// <summary>The decoded path of the uri, for file uris the file's path.</summary>
        public string Path => System.Uri.TryCreate(_uri, UriKind.Absolute, out var parsed) ? System.Uri.UnescapeDataString(parsed.AbsolutePath) : _uri;

        public string LastPathSegment => Path?.Split('/').LastOrDefault(s => s.Length > 0);

        public override string ToString() => _uri;

        public override bool Equals(object obj) => obj is Uri other && other._uri == _uri;

        public override int GetHashCode() => _uri.GetHashCode();
    }
}
