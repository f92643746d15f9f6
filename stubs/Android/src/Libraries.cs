// Stand-ins for the Android libraries the heads call: AndroidX (FileProvider, NotificationManagerCompat,
// SwipeRefreshLayout), Firebase Messaging and Iid, Azure Notification Hubs (WindowsAzure.Messaging),
// Plugin.CurrentActivity, the AndroidPdfViewer binding and Google Play Services Maps. There is no push
// service or map server here: the hubs keep the installation's templates and tags, the map keeps its
// markers and circles, and the device hands in push messages through the Firebase services.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace AndroidX.Core.Content
{
    /// <summary>
    /// Any file gets a uri built from its full path here, whereas AndroidX maps the file through
    /// the provider's configured paths and throws IllegalArgumentException for a file outside them.
    /// </summary>
    public static class FileProvider
    {
        /// <summary>A content uri for a file under the authority; its path is the file's path.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + new Uri(System.IO.Path.GetFullPath(file.Path)).AbsolutePath);
    }
}

namespace AndroidX.Core.App
{
    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        readonly NotificationManager _manager;

        NotificationManagerCompat(NotificationManager manager)
        {
            _manager = manager;
        }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));

        public void CancelAll() => _manager.CancelAll();
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : Android.Views.ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context)
        {
        }

        public int[] ColorSchemeColors { get; private set; }

        public void SetColorSchemeColors(params int[] colors) => ColorSchemeColors = colors;
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    /// <summary>Receives the app's push messages; the device hands them in.</summary>
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }

    /// <summary>This installation's push token, made once per run.</summary>
    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        FirebaseInstanceId()
        {
        }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>
        /// A random hex string rather than a token issued by Firebase, and a new one on every run.
        /// </summary>
        public string Token { get; } = Guid.NewGuid().ToString("N");
    }
}

namespace WindowsAzure.Messaging
{
    public static class ConnectionString
    {
        public static string CreateUsingSharedAccessKeyWithListenAccess(Java.Net.URI endPoint, string listenAccessKey) =>
            $"Endpoint={endPoint};SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey={listenAccessKey}";
    }

    /// <summary>The hub's older client; with no hub to reach, unregistering has nothing to remove.</summary>
    public class NotificationHub : Java.Lang.Object
    {
        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            Path = notificationHubPath;
            ConnectionString = connectionString;
        }

        public string Path { get; }

        public string ConnectionString { get; }

        public void UnregisterAll(string pnsHandle)
        {
        }
    }
}

namespace WindowsAzure.Messaging.NotificationHubs
{
    public interface INotificationMessage
    {
        IDictionary<string, string> Data { get; }
    }

    public interface INotificationListener
    {
        void OnPushNotificationReceived(Context context, INotificationMessage message);
    }

    public class InstallationTemplate : Java.Lang.Object
    {
        readonly List<string> _tags = new List<string>();

        public string Body { get; set; }

        public IReadOnlyList<string> Tags => _tags;

        public void AddTag(string tag) => _tags.Add(tag);

        public void AddTags(IEnumerable<string> tags) => _tags.AddRange(tags);
    }

    /// <summary>This installation of the app on the hub: its push channel and its templates by name.</summary>
    public static class NotificationHub
    {
        static readonly Dictionary<string, InstallationTemplate> s_templates = new Dictionary<string, InstallationTemplate>();

        public static string PushChannel { get; private set; }

        public static string HubName { get; private set; }

        public static IReadOnlyDictionary<string, InstallationTemplate> Templates
        {
            get
            {
                lock (s_templates)
                {
                    return new Dictionary<string, InstallationTemplate>(s_templates);
                }
            }
        }

        /// <summary>The listener that the hub hands each push message to.</summary>
        public static INotificationListener Listener { get; private set; }

        public static void SetListener(INotificationListener listener) => Listener = listener;

        /// <summary>
        /// Only the hub name and this run's token are recorded; the application and connection
        /// string are ignored and nothing is registered, whereas the Notification Hubs client
        /// registers the installation with the hub, and template changes made later are not sent
        /// anywhere either.
        /// </summary>
        public static void Start(Application application, string hubName, string connectionString)
        {
            HubName = hubName;
            PushChannel = Firebase.Iid.FirebaseInstanceId.Instance.Token;
        }

        public static void SetTemplate(string name, InstallationTemplate template)
        {
            lock (s_templates)
            {
                s_templates[name] = template;
            }
        }

        public static void RemoveTemplate(string name)
        {
            lock (s_templates)
            {
                s_templates.Remove(name);
            }
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        Context AppContext { get; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            public Context AppContext => Application.Context;

            /// <summary>
            /// Only this activity is recorded; the plugin also registers activity lifecycle
            /// callbacks so that Activity follows whichever activity is current, which does not
            /// happen here.
            /// </summary>
            public void Init(Activity activity, Bundle bundle) => Activity = activity;
        }

        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }
}

namespace Com.Github.Barteksc.Pdfviewer.Util
{
    public enum FitPolicy
    {
        Width,
        Height,
        Both,
    }
}

namespace Com.Github.Barteksc.Pdfviewer
{
    /// <summary>The PDF view: it keeps the loaded document and its settings; nothing is rendered.</summary>
    public class PDFView : Android.Views.View
    {
        public PDFView(Context context, Android.Util.IAttributeSet set) : base(context)
        {
        }

        public float MaxZoom { get; set; } = 3f;

        public float MinZoom { get; set; } = 1f;

        public byte[] Document { get; private set; }

        public Configurator FromBytes(byte[] bytes) => new Configurator(this, bytes);

        public sealed class Configurator : Java.Lang.Object
        {
            readonly PDFView _view;
            readonly byte[] _bytes;

            internal Configurator(PDFView view, byte[] bytes)
            {
                _view = view;
                _bytes = bytes;
            }

            public bool AnnotationRendering { get; private set; }

            public int SpacingDp { get; private set; }

            public Util.FitPolicy FitPolicy { get; private set; }

            public Configurator EnableAnnotationRendering(bool annotationRendering)
            {
                AnnotationRendering = annotationRendering;
                return this;
            }

            public Configurator Spacing(int spacing)
            {
                SpacingDp = spacing;
                return this;
            }

            public Configurator PageFitPolicy(Util.FitPolicy pageFitPolicy)
            {
                FitPolicy = pageFitPolicy;
                return this;
            }

            /// <summary>
            /// The bytes are only kept as Document, whereas the library parses and renders them at
            /// this point, so a bad file raises no error in this stub.
            /// </summary>
            public void Load() => _view.Document = _bytes;
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor(image);
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }

        public string Title { get; private set; }

        public string Snippet { get; private set; }

        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions options)
        {
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
        }

        public LatLng Position { get; set; }

        public string Title { get; }

        public string Snippet { get; }

        public Java.Lang.Object Tag { get; set; }

        public float ZIndex { get; set; }

        public bool IsInfoWindowShown { get; private set; }

        public void ShowInfoWindow() => IsInfoWindowShown = true;
    }

    public sealed class CircleOptions : Java.Lang.Object
    {
        public LatLng Center { get; private set; }

        public double Radius { get; private set; }

        public int FillColor { get; private set; }

        public int StrokeColor { get; private set; }

        public float StrokeWidth { get; private set; }

        public CircleOptions InvokeCenter(LatLng center)
        {
            Center = center;
            return this;
        }

        public CircleOptions InvokeRadius(double radius)
        {
            Radius = radius;
            return this;
        }

        public CircleOptions InvokeFillColor(int color)
        {
            FillColor = color;
            return this;
        }

        public CircleOptions InvokeStrokeColor(int color)
        {
            StrokeColor = color;
            return this;
        }

        public CircleOptions InvokeStrokeWidth(float width)
        {
            StrokeWidth = width;
            return this;
        }
    }

    public sealed class Circle : Java.Lang.Object
    {
        internal Circle(CircleOptions options)
        {
            Options = options;
        }

        public CircleOptions Options { get; }
    }

    public sealed class MapStyleOptions : Java.Lang.Object
    {
        MapStyleOptions(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }

        /// <summary>
        /// Only the resource id is kept, whereas Google Maps reads the raw resource's JSON here and
        /// throws Resources.NotFoundException when it is missing.
        /// </summary>
        public static MapStyleOptions LoadRawResourceStyle(Context context, int resourceId) => new MapStyleOptions(resourceId);
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(LatLng target)
        {
            Target = target;
        }

        public LatLng Target { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLng(LatLng latLng) => new CameraUpdate(latLng);
    }

    public sealed class UiSettings : Java.Lang.Object
    {
        public bool ZoomControlsEnabled { get; set; } = true;

        public bool ZoomGesturesEnabled { get; set; } = true;
    }

    /// <summary>A map that keeps what is put on it: markers, circles, the camera's target and the style.</summary>
    public sealed class GoogleMap : Java.Lang.Object
    {
        readonly List<Marker> _markers = new List<Marker>();
        readonly List<Circle> _circles = new List<Circle>();
        IOnMarkerClickListener _markerClickListener;

        public UiSettings UiSettings { get; } = new UiSettings();

        public IReadOnlyList<Marker> Markers => _markers;

        public IReadOnlyList<Circle> Circles => _circles;

        public LatLng CameraTarget { get; private set; }

        public MapStyleOptions Style { get; private set; }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            _markers.Add(marker);
            return marker;
        }

        public Circle AddCircle(CircleOptions options)
        {
            var circle = new Circle(options);
            _circles.Add(circle);
            return circle;
        }

        public void MoveCamera(CameraUpdate update) => CameraTarget = update.Target;

        public void Clear()
        {
            _markers.Clear();
            _circles.Clear();
        }

        public bool SetMapStyle(MapStyleOptions style)
        {
            Style = style;
            // Always reports success, whereas Google Maps returns false when the style cannot be
            // parsed.
            return true;
        }

        public void SetOnMarkerClickListener(IOnMarkerClickListener listener) => _markerClickListener = listener;

        public interface IOnMarkerClickListener
        {
            bool OnMarkerClick(Marker marker);
        }
    }
}
