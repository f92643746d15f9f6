/*
 * Supplies what the view-model tests run on. Fake<T> turns any interface into a recorder: each
 * call is logged, answered from Answers by method name, remembered if it is a property setter, and
 * otherwise given a default. Host.Start fills the static Xamarin.Forms state with a fake platform
 * whose main-thread dispatch runs inline, registers a resource provider, builds an Application
 * with the theme dictionaries, and captures every alert. Within keeps an awaited task from hanging
 * a test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CyveTix.Synergy.Tests
{
    /// <summary>
    /// A stand-in for an interface: records each call and answers from Answers by member name;
    /// properties keep what is set; anything else gets the default value (completed tasks).
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        /// <summary>
        /// Property reads and writes are logged here too, in call order.
        /// </summary>
        public List<(MethodInfo Method, object[] Args)> Calls { get; } = new List<(MethodInfo, object[])>();
        /// <summary>
        /// Answers are keyed by method name alone, so every overload shares one answer, and a
        /// property is answered through its accessor name, such as get_Url.
        /// </summary>
        public Dictionary<string, Func<object[], object>> Answers { get; } = new Dictionary<string, Func<object[], object>>();
        /// <summary>
        /// Holds values written through setters, keyed by property name; a matching Answers entry
        /// is checked first and wins over it.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public T Object { get; private set; }

        /// <summary>
        /// DispatchProxy.Create returns one object that is both T and Fake&lt;T&gt;. The cast goes
        /// through object because the compiler sees no relation between the two, and Object keeps
        /// the T view for the code under test.
        /// </summary>
        public static Fake<T> Create()
        {
            var proxy = DispatchProxy.Create<T, Fake<T>>();
            var fake = (Fake<T>)(object)proxy;
            fake.Object = proxy;
            return fake;
        }

        /// <summary>
        /// A typeArgument is compared with the method's first generic argument. For example,
        /// NavigateTo&lt;ILoginCredentialViewModel&gt; matches typeof(ILoginCredentialViewModel). A
        /// non-generic method yields null there, so it never matches once a type is given.
        /// </summary>
        public bool Called(string name, Type typeArgument = null) =>
            Calls.Any(c => c.Method.Name == name && (typeArgument == null || c.Method.GetGenericArguments().FirstOrDefault() == typeArgument));

        protected override object Invoke(MethodInfo method, object[] args)
        {
            // The call is recorded before any answer runs, so Calls also holds calls whose answer
            // throws.
            Calls.Add((method, args));
            if (Answers.TryGetValue(method.Name, out var answer))
                return answer(args);
            if (method.Name.StartsWith("set_"))
            {
                // Substring(4) drops the accessor prefix, so set_UseDemo stores its argument under
                // UseDemo.
                _values[method.Name.Substring(4)] = args[0];
                return null;
            }
            // A getter whose property was never set falls through to the default below, so an
            // unset bool reads false and a string reads null.
            if (method.Name.StartsWith("get_") && _values.TryGetValue(method.Name.Substring(4), out var value))
                return value;

            var type = method.ReturnType;
            if (type == typeof(void))
                return null;
            if (type == typeof(Task))
                return Task.CompletedTask;
            // T is only known at run time, so Task.FromResult is built by reflection and completed
            // with default(T). Task<bool> completes with false, and Task<ServerInfo> completes
            // with null.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var result = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                    .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// The phone the view models run on: a Forms application whose main thread is the caller and
    /// whose alerts are answered "No" and kept in Alerts.
    /// </summary>
    public class Host
    {
        private class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// Forms looks this provider up through DependencyService; an empty dictionary is
            /// enough for it.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        public List<string> Alerts { get; } = new List<string>();

        /// <summary>
        /// Completes with the first alert's message only; TrySetResult ignores later alerts, which
        /// still reach Alerts.
        /// </summary>
        public TaskCompletionSource<string> Alerted { get; } = new TaskCompletionSource<string>();

        public static Host Start()
        {
            var platform = Fake<IPlatformServices>.Create();
            // Running the action inline makes work sent to the main thread run on the caller
            // before the call returns.
            platform.Answers["BeginInvokeOnMainThread"] = args => { ((Action)args[0])(); return null; };
            platform.Answers["GetAssemblies"] = _ => AppDomain.CurrentDomain.GetAssemblies();
            platform.Answers["get_RuntimePlatform"] = _ => Device.Android;
            // The platform services and idiom are installed before the Application is created
            // below.
            Device.PlatformServices = platform.Object;
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();

            var host = new Host();
            var app = new Application();
            // The framework's own resources, as SynergyApplication merges them.
            app.Resources.MergedDictionaries.Add(new CyveTix.App.Themes.Values());
            app.Resources.MergedDictionaries.Add(new CyveTix.App.Themes.LightTheme());
            app.Resources.MergedDictionaries.Add(new CyveTix.App.Themes.FixedColors());
            app.Resources.MergedDictionaries.Add(new CyveTix.App.Themes.CommonStyles());
            app.MainPage = new ContentPage { IsPlatformEnabled = true };
            // Each alert is answered false, the "No" button, so code awaiting the alert carries on
            // without a user.
            MessagingCenter.Subscribe<Page, AlertArguments>(host, Page.AlertSignalName, (page, alert) =>
            {
                host.Alerts.Add(alert.Message);
                host.Alerted.TrySetResult(alert.Message);
                alert.SetResult(false);
            });
            return host;
        }
    }

    public static class TaskExtensions
    {
        /// <summary>
        /// The task is raced against a delay. On timeout a TimeoutException fails the test instead
        /// of blocking it. Otherwise awaiting the task again returns its result or rethrows its
        /// exception.
        /// </summary>
        public static async Task<T> Within<T>(this Task<T> task, int seconds = 10)
        {
            if (await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(seconds))) != task)
                throw new TimeoutException();
            return await task;
        }
    }
}
