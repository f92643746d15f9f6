// Stand-in for Mono.Android's Android.App: activities with their lifecycle, the application, the
// manifest attributes, services, the activity manager, notifications and the date and time dialogs.
// Instrumentation is the host's side: the device (stubs/Device) creates activities and drives their
// lifecycle through it on the main thread, and learns of every activity the app starts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataHost { get; set; }
        public string[] DataMimeTypes { get; set; }
        public string DataPathPattern { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public enum Importance
    {
        Foreground = 100,
        Cached = 400,
    }

    /// <summary>The app's process: its package name and the application context.</summary>
    public class Application : ContextWrapper
    {
        static readonly Application s_context = new Application();

        public static Context Context => s_context;

        public static SynchronizationContext SynchronizationContext => Looper.MainLooper.SynchronizationContext;

        public override string PackageName => Instrumentation.PackageName;

        public override Context ApplicationContext => this;

        public override Java.Lang.Object GetSystemService(string name) => name switch
        {
            NotificationService => NotificationManager.Instance,
            InputMethodService => Android.Views.InputMethods.InputMethodManager.Instance,
            AccessibilityService => Android.Views.Accessibility.AccessibilityManager.Instance,
            _ => null,
        };
    }

    public class ContextThemeWrapper : ContextWrapper
    {
    }

    public class Activity : ContextThemeWrapper
    {
        public Intent Intent { get; set; } = new Intent();

        public Window Window { get; } = new Window();

        public Application Application => (Application)Application.Context;

        public int ThemeResId { get; private set; }

        public bool IsFinishing { get; private set; }

        public virtual void SetTheme(int resId)
        {
            // Only records the resource id; Android would also apply the theme to the activity,
            // which nothing in this stub does.
            ThemeResId = resId;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            OnCreate(savedInstanceState);
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public void Finish()
        {
            // Only marks the activity and raises ActivityFinished. On Android, finishing also
            // brings onPause, onStop and onDestroy; here these run only if the host calls the
            // matching CallActivityOn methods.
            IsFinishing = true;
            Instrumentation.RaiseFinished(this);
        }

        /// <summary>
        /// Only reports the request through ActivityStartRequested; unlike Android, no activity
        /// starts unless a subscriber starts one, and with no subscriber the call does nothing.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => Instrumentation.RequestStart(this, intent, requestCode);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                new Handler(Looper.MainLooper).Post(action);
            }
        }

        /// <summary>The stand-in device grants every permission.</summary>
        public Permission CheckSelfPermission(string permission) => Permission.Granted;

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => CheckSelfPermission(p)).ToArray();
            // No prompt is shown, unlike Android: the results go straight to
            // OnRequestPermissionsResult in a message posted to the main looper.
            new Handler(Looper.MainLooper).Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public abstract class Service : ContextWrapper
    {
    }

    public class ActivityManager : Java.Lang.Object
    {
        /// <summary>The app's process is in the foreground while one of its activities is resumed.</summary>
        public static void GetMyMemoryState(RunningAppProcessInfo outState)
        {
            outState.Importance = Instrumentation.ResumedActivity != null ? Importance.Foreground : Importance.Cached;
        }

        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public Importance Importance { get; set; }
        }
    }

    /// <summary>The shown notifications, by id; the device lists and taps them.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        readonly Dictionary<int, Notification> _active = new Dictionary<int, Notification>();

        public IReadOnlyDictionary<int, Notification> ActiveNotifications
        {
            get
            {
                lock (_active)
                {
                    return new Dictionary<int, Notification>(_active);
                }
            }
        }

        readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
            {
                _channels[channel.Id] = channel;
            }
        }

        /// <summary>
        /// Records the notification whether or not its channel was created, while Android 8 and
        /// later does not show a notification posted to a channel that does not exist.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (_active)
            {
                _active[id] = notification;
            }
        }

        public void Cancel(int id)
        {
            lock (_active)
            {
                _active.Remove(id);
            }
        }

        public void CancelAll()
        {
            lock (_active)
            {
                _active.Clear();
            }
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public string Description { get; set; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000,
    }

    /// <summary>An intent to be started later on the app's behalf, as a tapped notification does.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Context context, Intent intent)
        {
            Context = context;
            Intent = intent;
        }

        public Context Context { get; }

        public Intent Intent { get; }

        /// <summary>
        /// requestCode and flags are ignored and each call gives a new object. Android instead
        /// returns the existing PendingIntent for a matching intent and request code and, with
        /// UpdateCurrent, replaces its extras.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);

        public void Send() => Instrumentation.RequestStart(Context, Intent, -1);
    }

    /// <summary>A notification as the app built it.</summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }

        public string ContentTitle { get; internal set; }

        public string ContentText { get; internal set; }

        public int SmallIcon { get; internal set; }

        public Android.Graphics.Bitmap LargeIcon { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }

        public bool AutoCancel { get; internal set; }

        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title) => Set(n => n.ContentTitle = title);

            public Builder SetContentText(string text) => Set(n => n.ContentText = text);

            public Builder SetSmallIcon(int icon) => Set(n => n.SmallIcon = icon);

            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => Set(n => n.LargeIcon = icon);

            public Builder SetContentIntent(PendingIntent intent) => Set(n => n.ContentIntent = intent);

            public Builder SetAutoCancel(bool autoCancel) => Set(n => n.AutoCancel = autoCancel);

            Builder Set(Action<Notification> set)
            {
                set(_notification);
                return this;
            }

            public Notification Build() => _notification;
        }
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    /// <summary>A dialog window; here it only records whether it is showing.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public bool IsShowing { get; private set; }

        public virtual void Show() => IsShowing = true;

        public void Dismiss() => IsShowing = false;

        public void Cancel() => IsShowing = false;
    }

    public class AlertDialog : Dialog
    {
        readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> _buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

        public AlertDialog(Context context) : base(context)
        {
        }

        /// <summary>
        /// Only stores the text and handler; nothing in this stub draws the buttons or calls a
        /// handler, while Android shows them and calls the handler when one is clicked.
        /// </summary>
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            _buttons[whichButton] = (text, handler);
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        readonly EventHandler<DateSetEventArgs> _callback;

        /// <summary>Month runs 0 to 11, as on Android.</summary>
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callback, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            // The callback is kept but never called here, unlike Android, which calls it when the
            // user sets a date.
            _callback = callback;
            DatePicker = new Android.Widget.DatePicker(context) { DateTime = new DateTime(year, monthOfYear + 1, dayOfMonth) };
        }

        public Android.Widget.DatePicker DatePicker { get; }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date)
            {
                Date = date;
            }

            public DateTime Date { get; }
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        readonly IOnTimeSetListener _listener;

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            // The listener is kept but never called, and is24HourView is ignored; Android calls
            // the listener with the chosen time when the user confirms.
            _listener = listener;
            TimePicker = new Android.Widget.TimePicker(context) { Hour = hourOfDay, Minute = minute };
        }

        public Android.Widget.TimePicker TimePicker { get; }

        public interface IOnTimeSetListener
        {
            void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute);
        }
    }

    /// <summary>
    /// The host's side of the activity lifecycle. Each call runs on the main thread, as Android runs
    /// them; the device creates the launcher activity, drives it through its lifecycle and starts the
    /// activities that the app asks for.
    /// </summary>
    public class Instrumentation : Java.Lang.Object
    {
        static string s_dataDirectory;

        /// <summary>
        /// The device's data folder, which holds the app's files: as the device sets it, else as the
        /// CYVETIX_DATA environment variable names it (as for Xamarin.Essentials), else a folder under
        /// the temp folder.
        /// </summary>
        public static string DataDirectory
        {
            get => s_dataDirectory
                ?? System.Environment.GetEnvironmentVariable("CYVETIX_DATA")
                ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cyvetix-device");
            set => s_dataDirectory = value;
        }

        static string s_packageName;

        /// <summary>The program of the app: the assembly of the first activity created.</summary>
        public static System.Reflection.Assembly ApplicationAssembly { get; private set; }

        /// <summary>The app's package name; by default its program's name in lower case.</summary>
        public static string PackageName
        {
            get => s_packageName ?? (ApplicationAssembly ?? System.Reflection.Assembly.GetEntryAssembly())?.GetName().Name?.ToLowerInvariant() ?? "app";
            set => s_packageName = value;
        }

        /// <summary>The activity in the foreground, if any.</summary>
        public static Activity ResumedActivity { get; private set; }

        /// <summary>Raised when the app starts an activity: the caller, the intent and the request code (-1 for none).</summary>
        public static event Action<Context, Intent, int> ActivityStartRequested;

        public static event Action<Activity> ActivityFinished;

        internal static void RequestStart(Context caller, Intent intent, int requestCode) => ActivityStartRequested?.Invoke(caller, intent, requestCode);

        internal static void RaiseFinished(Activity activity) => ActivityFinished?.Invoke(activity);

        public static Activity NewActivity(Type activityType, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(activityType);
            activity.Intent = intent ?? new Intent(Application.Context, activityType);
            return activity;
        }

        public static void CallActivityOnCreate(Activity activity, Bundle icicle)
        {
            ApplicationAssembly ??= activity.GetType().Assembly;
            RunOnMainSync(() => activity.PerformCreate(icicle));
        }

        public static void CallActivityOnStart(Activity activity) => RunOnMainSync(activity.PerformStart);

        public static void CallActivityOnResume(Activity activity) => RunOnMainSync(() =>
        {
            ResumedActivity = activity;
            activity.PerformResume();
        });

        public static void CallActivityOnPause(Activity activity) => RunOnMainSync(() =>
        {
            activity.PerformPause();
            if (ResumedActivity == activity)
            {
                ResumedActivity = null;
            }
        });

        public static void CallActivityOnStop(Activity activity) => RunOnMainSync(activity.PerformStop);

        public static void CallActivityOnDestroy(Activity activity) => RunOnMainSync(activity.PerformDestroy);

        public static void CallActivityOnNewIntent(Activity activity, Intent intent) => RunOnMainSync(() => activity.PerformNewIntent(intent));

        public static void CallActivityOnActivityResult(Activity activity, int requestCode, Result resultCode, Intent data) =>
            RunOnMainSync(() => activity.PerformActivityResult(requestCode, resultCode, data));

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public static void RunOnMainSync(Action action) => Looper.MainLooper.SynchronizationContext.Send(_ => action(), null);

        /// <summary>True while the main thread runs a message or has one due.</summary>
        public static bool IsMainThreadBusy => Looper.MainLooper.IsBusy;

        /// <summary>The async void methods (commands, event handlers) started on the main thread that are still running.</summary>
        public static int PendingAsyncOperations => Looper.MainLooper.PendingOperations;

        /// <summary>Waits until the main thread has no message to run.</summary>
        public static void WaitForIdleSync()
        {
            while (Looper.MainLooper.IsBusy)
            {
                Thread.Sleep(10);
            }
        }
    }
}
