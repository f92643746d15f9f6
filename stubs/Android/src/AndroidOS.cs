// Stand-in for Mono.Android's Android.Runtime and Android.OS: the binding attributes, the generated
// resource ids' hook, bundles, the build version of the stand-in device (API 33), and the main
// looper: one UI thread with a message queue, as on a phone.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>The generated Resource classes call this; the ids in them are already final here.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public enum BuildVersionCodes
    {
        Froyo = 8,
        N = 24,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The version is fixed at API 33 (Tiramisu), whatever the machine, whereas on a device
            /// SdkInt reports that device's own API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    /// <summary>A key-value bag, as intents' extras and saved state.</summary>
    public class BaseBundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public ICollection<string> KeySet() => Values.Keys;

        public object Get(string key) => Values.TryGetValue(key, out var value) ? value : null;

        public string GetString(string key) => Get(key) as string;

    }

    public sealed class Bundle : BaseBundle, IParcelable
    {
    }

    public sealed class PersistableBundle : BaseBundle
    {
    }

    /// <summary>The message loop of a thread. The main looper runs on the app's own UI thread.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        /// <summary>
        /// The main looper is created on first use and runs on a new background thread named
        /// "main", not on the thread that started the process as on Android, so
        /// MainLooper.IsCurrentThread is false for the caller that first reads it.
        /// </summary>
        static readonly Lazy<Looper> s_main = new Lazy<Looper>(StartMain);

        [ThreadStatic]
        static Looper s_current;

        readonly List<(DateTime Due, long Order, Action Action)> _queue = new List<(DateTime, long, Action)>();
        long _order;
        bool _busy;

        public static Looper MainLooper => s_main.Value;

        public static Looper MyLooper() => s_current;

        public Thread Thread { get; private set; }

        internal SynchronizationContext SynchronizationContext { get; private set; }

        public bool IsCurrentThread => Thread.CurrentThread == Thread;

        static Looper StartMain()
        {
            var looper = new Looper();
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                looper.Thread = Thread.CurrentThread;
                s_current = looper;
                looper.SynchronizationContext = new LooperSynchronizationContext(looper);
                SynchronizationContext.SetSynchronizationContext(looper.SynchronizationContext);
                ready.Set();
                looper.Loop();
            })
            { Name = "main", IsBackground = true };
            thread.Start();
            ready.Wait();
            return looper;
        }

        internal void Enqueue(Action action, TimeSpan delay)
        {
            lock (_queue)
            {
                _queue.Add((DateTime.UtcNow + delay, _order++, action));
                Monitor.PulseAll(_queue);
            }
        }

        /// <summary>True while the loop runs a message or has one due.</summary>
        internal bool IsBusy
        {
            get
            {
                lock (_queue)
                {
                    var now = DateTime.UtcNow;
                    return _busy || _queue.Exists(m => m.Due <= now);
                }
            }
        }

        /// <summary>The async void methods started on this looper's thread that have not finished yet.</summary>
        internal int PendingOperations;

        /// <summary>Raised on the looper's thread each time it has run all due messages.</summary>
        internal event Action Idle;

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // An exception on a phone's UI thread ends the app; here it is reported and the loop goes on.
                Console.Error.WriteLine("Unhandled exception on the main thread: " + ex);
            }
        }

        void Loop()
        {
            while (true)
            {
                Action next;
                lock (_queue)
                {
                    while (true)
                    {
                        var now = DateTime.UtcNow;
                        int index = -1;
                        for (int i = 0; i < _queue.Count; i++)
                        {
                            if (index < 0 || _queue[i].Due < _queue[index].Due || (_queue[i].Due == _queue[index].Due && _queue[i].Order < _queue[index].Order))
                            {
                                index = i;
                            }
                        }

                        if (index >= 0 && _queue[index].Due <= now)
                        {
                            next = _queue[index].Action;
                            _queue.RemoveAt(index);
                            _busy = true;
                            break;
                        }

                        var wait = index < 0 ? Timeout.InfiniteTimeSpan : _queue[index].Due - now;
                        Monitor.Wait(_queue, wait);
                    }
                }

                Run(next);
                lock (_queue)
                {
                    _busy = false;
                }

                if (!IsBusy)
                {
                    Run(() => Idle?.Invoke());
                }
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            _looper.Enqueue(action, TimeSpan.Zero);
            // Always true, since this stub's looper never quits; on Android, Post returns false
            // once the looper is exiting.
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            _looper.Enqueue(action, TimeSpan.FromMilliseconds(Math.Max(0, delayMillis)));
            return true;
        }
    }

    /// <summary>Sends awaited continuations on the UI thread back to its looper.</summary>
    sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper _looper;

        public LooperSynchronizationContext(Looper looper)
        {
            _looper = looper;
        }

        public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state), TimeSpan.Zero);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (_looper.IsCurrentThread)
            {
                d(state);
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _looper.Enqueue(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, TimeSpan.Zero);
                done.Wait();
            }

            if (error != null)
            {
                throw error;
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref _looper.PendingOperations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _looper.PendingOperations);
    }
}
