// The phone: stands in for the Android device that runs one of the six apps. It plays the host's part
// and no more: it creates the launcher activity of the app's Android head, drives the activities'
// lifecycle through Instrumentation (stubs/Android), starts the activities that the app asks for,
// hands over tapped notifications and shared files as intents, shows the app's alerts, and reads the
// screen and the user's taps and typing (Screen.cs). It knows none of the apps' screens.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Activity = Android.App.Activity;

namespace Device
{
    public sealed class Phone : IDisposable
    {
        /// <summary>The apps, with the assembly of their Android head.</summary>
        public static readonly IReadOnlyDictionary<string, string> Heads = new Dictionary<string, string>
        {
            ["obvodex"] = "ObvoDex.Droid",
            ["selfservice"] = "Calvetro.SelfService.Droid",
            ["synergy"] = "Calvetro.Synergy.Droid",
            ["expenses"] = "Calvetro.Expenses.Droid",
            ["fieldservice"] = "Calvetro.FieldService.Droid",
            ["hourentry"] = "Calvetro.HourEntry.Droid",
        };

        enum State
        {
            Resumed,
            Paused,
            Stopped,
        }

        /// <summary>The app's task: its activities, the top one last.</summary>
        readonly List<Activity> _task = new List<Activity>();
        readonly Dictionary<Activity, State> _states = new Dictionary<Activity, State>();
        readonly ConcurrentQueue<Action> _hostEvents = new ConcurrentQueue<Action>();
        readonly Type _launcher;
        readonly Screen _screen = new Screen();
        readonly HttpWatch _http = new HttpWatch();

        Phone(Type launcher)
        {
            _launcher = launcher;
            Instrumentation.ActivityStartRequested += OnStartRequested;
            Instrumentation.ActivityFinished += OnFinished;
            _screen.ListenForDialogs();
        }

        /// <summary>Where the device writes what it does outside the app's screen (intents for other apps).</summary>
        public TextWriter Log { get; set; } = Console.Out;

        /// <summary>The longest wait for the app to settle after a command.</summary>
        public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(30);

        Activity Top => _task.LastOrDefault();

        /// <summary>
        /// Starts the app on a data folder (by default the CYVETIX_DATA folder, else one under the
        /// temp folder): its launcher activity is created, started and resumed, and the device
        /// waits until the app is idle.
        /// </summary>
        public static Phone Start(string app, string dataDir = null)
        {
            if (app == null || !Heads.TryGetValue(app, out var headName))
            {
                throw new ArgumentException("unknown app '" + app + "'; one of " + string.Join(", ", Heads.Keys));
            }

            dataDir ??= Environment.GetEnvironmentVariable("CYVETIX_DATA") ?? Path.Combine(Path.GetTempPath(), "cyvetix-device", app);
            Directory.CreateDirectory(dataDir);
            Instrumentation.DataDirectory = dataDir;
            Xamarin.Essentials.Host.DataFolder.Location = dataDir;

            Assembly head;
            try
            {
                head = Assembly.Load(headName);
            }
            catch (FileNotFoundException)
            {
                throw new ArgumentException("the Android head " + headName + " of '" + app + "' is not built");
            }

            var phone = new Phone(FindLauncher(head));
            phone.Launch(new Intent(Android.App.Application.Context, phone._launcher));
            phone.WaitForIdle();
            return phone;
        }

        /// <summary>The launcher: the activity marked MainLauncher, else the head's only activity.</summary>
        static Type FindLauncher(Assembly head)
        {
            var activities = head.GetTypes()
                .Where(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>() != null)
                .ToList();
            var launcher = activities.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>().MainLauncher)
                ?? (activities.Count == 1 ? activities[0] : null);
            return launcher ?? throw new ArgumentException("the Android head " + head.GetName().Name + " has no launcher activity");
        }

        /// <summary>Reads the current screen: its title and each visible element, numbered.</summary>
        public string Screen()
        {
            if (Top == null)
            {
                return "(the app is closed)";
            }

            if (_states[Top] != State.Resumed)
            {
                return "(the app is in the background)";
            }

            string text = null;
            Instrumentation.RunOnMainSync(() => text = _screen.Read(Xamarin.Forms.Forms.CurrentApplication));
            return text;
        }

        /// <summary>
        /// Runs one command (tap N, type N text, back, push key=value …, share PATH, pause, resume,
        /// quit), then waits until the app is idle. A command that does not fit throws ArgumentException.
        /// </summary>
        public void Send(string command)
        {
            var words = (command ?? string.Empty).Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault())
            {
                case "tap" when words.Length == 2:
                    var tap = Element(words[1]).Tap ?? throw new ArgumentException("element " + words[1] + " can't be tapped");
                    Post(tap);
                    break;
                case "type" when words.Length >= 2:
                    var type = Element(words[1]).Type ?? throw new ArgumentException("element " + words[1] + " takes no text");
                    var value = words.Length == 3 ? words[2] : string.Empty;
                    Post(() => type(value));
                    break;
                case "back":
                    var top = Top ?? throw new ArgumentException("the app is closed");
                    Post(() =>
                    {
                        if (!_screen.CancelDialog())
                        {
                            top.OnBackPressed();
                        }
                    });
                    break;
                case "push":
                    var push = new Intent(Android.App.Application.Context, Top?.GetType() ?? _launcher);
                    foreach (var pair in command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1))
                    {
                        var parts = pair.Split('=', 2);
                        if (parts.Length != 2)
                        {
                            throw new ArgumentException("push takes key=value pairs");
                        }

                        if (int.TryParse(parts[1], out var number))
                        {
                            push.PutExtra(parts[0], number);
                        }
                        else
                        {
                            push.PutExtra(parts[0], parts[1]);
                        }
                    }

                    Deliver(push);
                    break;
                case "share" when words.Length >= 2:
                    var path = Path.GetFullPath(command.Trim().Substring("share".Length).Trim());
                    if (!File.Exists(path))
                    {
                        throw new ArgumentException("no file " + path);
                    }

                    var share = new Intent(Intent.ActionSend).SetType("*/*");
                    share.PutExtra(Intent.ExtraStream, Android.Net.Uri.FromFile(new Java.IO.File(path)));
                    share.ComponentType = Top?.GetType() ?? _launcher;
                    Deliver(share);
                    break;
                case "pause":
                    if (Top != null)
                    {
                        Pause(Top);
                        Stop(Top);
                    }

                    break;
                case "resume":
                    if (Top != null)
                    {
                        Resume(Top);
                    }

                    break;
                case "quit":
                    foreach (var activity in Enumerable.Reverse(_task).ToList())
                    {
                        Destroy(activity);
                    }

                    break;
                default:
                    throw new ArgumentException("commands: tap N, type N text, back, push key=value …, share PATH, pause, resume, quit");
            }

            WaitForIdle();
        }

        Screen.Element Element(string number)
        {
            if (_screen.Elements == null)
            {
                Screen();
            }

            if (!int.TryParse(number, out var n) || n < 1 || n > _screen.Elements.Count)
            {
                throw new ArgumentException("no element " + number + " on the screen");
            }

            return _screen.Elements[n - 1];
        }

        /// <summary>User input reaches the app as a message on its main thread.</summary>
        static void Post(Action action) => new Handler(Looper.MainLooper).Post(action);

        /// <summary>
        /// An intent for the app's own activity, as a tapped notification or a shared file sends it:
        /// the running activity is paused, gets the intent and is resumed; if the app is closed,
        /// the activity starts with it.
        /// </summary>
        void Deliver(Intent intent)
        {
            var top = Top;
            if (top == null)
            {
                Launch(intent);
                return;
            }

            Pause(top);
            Instrumentation.CallActivityOnNewIntent(top, intent);
            Resume(top);
        }

        void OnStartRequested(Context caller, Intent intent, int requestCode) => _hostEvents.Enqueue(() => Launch(intent));

        void OnFinished(Activity activity) => _hostEvents.Enqueue(() =>
        {
            if (_task.Contains(activity))
            {
                Destroy(activity);
                if (Top != null)
                {
                    Resume(Top);
                }
            }
        });

        /// <summary>Starts the activity that an intent names, following its launch mode; an intent for another app is written to the log.</summary>
        void Launch(Intent intent)
        {
            var type = intent.ComponentType;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                var extras = intent.Extras?.KeySet().Select(k => k + "=" + intent.Extras.Get(k));
                Log.WriteLine("intent: " + string.Join(" ", new[] { intent.Action, intent.Type, intent.Data?.ToString() }.Concat(extras ?? Enumerable.Empty<string>()).Where(s => s != null)));
                return;
            }

            var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
            var existing = _task.LastOrDefault(a => a.GetType() == type);
            var top = Top;
            if (existing != null && (mode == LaunchMode.SingleTask || mode == LaunchMode.SingleInstance || (mode == LaunchMode.SingleTop && existing == top)))
            {
                Pause(top);
                foreach (var above in _task.Skip(_task.IndexOf(existing) + 1).Reverse().ToList())
                {
                    Destroy(above);
                }

                Instrumentation.CallActivityOnNewIntent(existing, intent);
                Resume(existing);
                return;
            }

            if (top != null)
            {
                Pause(top);
            }

            var activity = Instrumentation.NewActivity(type, intent);
            _task.Add(activity);
            _states[activity] = State.Stopped;
            Instrumentation.CallActivityOnCreate(activity, null);
            Resume(activity);
            if (top != null)
            {
                Stop(top);
                if (top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    Destroy(top);
                }
            }
        }

        void Resume(Activity activity)
        {
            if (_states[activity] == State.Stopped)
            {
                Instrumentation.CallActivityOnStart(activity);
            }

            if (_states[activity] != State.Resumed)
            {
                Instrumentation.CallActivityOnResume(activity);
                _states[activity] = State.Resumed;
            }
        }

        void Pause(Activity activity)
        {
            if (activity != null && _states[activity] == State.Resumed)
            {
                Instrumentation.CallActivityOnPause(activity);
                _states[activity] = State.Paused;
            }
        }

        void Stop(Activity activity)
        {
            if (_states[activity] == State.Paused)
            {
                Instrumentation.CallActivityOnStop(activity);
                _states[activity] = State.Stopped;
            }
        }

        void Destroy(Activity activity)
        {
            Pause(activity);
            Stop(activity);
            Instrumentation.CallActivityOnDestroy(activity);
            _task.Remove(activity);
            _states.Remove(activity);
        }

        /// <summary>
        /// Waits until the app is idle: the activities it asked for are started, its main thread has
        /// had nothing to run for a moment, no request is on the network, no work of its own runs on the
        /// thread pool and its async commands are done (those that wait on the user, such as an open
        /// popup's, for two seconds of that quiet at most).
        /// </summary>
        public void WaitForIdle()
        {
            var clock = Stopwatch.StartNew();
            TimeSpan? quietSince = null;
            var baseline = int.MaxValue;
            while (clock.Elapsed < IdleTimeout)
            {
                if (_hostEvents.TryDequeue(out var hostEvent))
                {
                    hostEvent();
                    quietSince = null;
                    continue;
                }

                var attached = false;
                if (!Instrumentation.IsMainThreadBusy)
                {
                    Instrumentation.RunOnMainSync(() => attached = _screen.Attach(Xamarin.Forms.Forms.CurrentApplication));
                }

                // The app's work off the main thread (its database, a photo's resizing) runs on the thread pool:
                // the pool's busy threads above the fewest seen in this wait.
                ThreadPool.GetMaxThreads(out var maxWorkers, out _);
                ThreadPool.GetAvailableThreads(out var freeWorkers, out _);
                var busyWorkers = maxWorkers - freeWorkers;
                baseline = Math.Min(baseline, busyWorkers);
                if (attached || Instrumentation.IsMainThreadBusy || _http.Active > 0 || busyWorkers > baseline)
                {
                    quietSince = null;
                }
                else
                {
                    quietSince ??= clock.Elapsed;
                    var waiting = Instrumentation.PendingAsyncOperations > 0 ? TimeSpan.FromSeconds(2) : TimeSpan.FromMilliseconds(100);
                    if (clock.Elapsed - quietSince >= waiting)
                    {
                        break;
                    }
                }

                Thread.Sleep(10);
            }

            _screen.Elements = null;
        }

        public void Dispose()
        {
            // The app's popups go with the phone: the next phone in this process starts with none.
            Instrumentation.RunOnMainSync(() =>
            {
                foreach (var popup in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.ToList())
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(popup, false);
            });
            Instrumentation.ActivityStartRequested -= OnStartRequested;
            Instrumentation.ActivityFinished -= OnFinished;
            _screen.StopListening();
            _http.Dispose();
        }

        /// <summary>Counts the HTTP requests on the way, from the events that .NET's HTTP handler sends.</summary>
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>, IDisposable
        {
            readonly IDisposable _subscription;
            IDisposable _events;
            int _active;

            public HttpWatch()
            {
                _subscription = DiagnosticListener.AllListeners.Subscribe(this);
            }

            public int Active => Volatile.Read(ref _active);

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    _events = listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
                }
            }

            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key == "System.Net.Http.Request")
                {
                    Interlocked.Increment(ref _active);
                }
                else if (value.Key == "System.Net.Http.Response")
                {
                    Interlocked.Decrement(ref _active);
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }

            public void Dispose()
            {
                _events?.Dispose();
                _subscription.Dispose();
            }
        }
    }
}
