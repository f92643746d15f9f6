using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Login.Tests
{
    /// <summary>
    /// Drives an app's Android head in the test process, as a user would: starts its activity on
    /// a fresh data folder, reads the page on top, types into entries and taps what shows a text.
    /// Alerts are recorded and answered with their accept button.
    /// </summary>
    public sealed class Phone
    {
        public readonly List<string> Alerts = new List<string>();
        public Activity Activity { get; private set; }

        public static Phone Start(Type activityType)
        {
            var phone = new Phone();
            var dir = Path.Combine(Path.GetTempPath(), "login-" + Guid.NewGuid().ToString("N"));
            Xamarin.Essentials.Host.DataFolder.Location = dir;
            Instrumentation.DataDirectory = dir;
            MessagingCenter.Subscribe<Page, AlertArguments>(phone, Page.AlertSignalName, (page, alert) =>
            {
                lock (phone.Alerts)
                {
                    phone.Alerts.Add(alert.Message);
                }
                alert.SetResult(true);
            });
            phone.Activity = Instrumentation.NewActivity(activityType, null);
            Instrumentation.CallActivityOnCreate(phone.Activity, null);
            Instrumentation.CallActivityOnStart(phone.Activity);
            Instrumentation.CallActivityOnResume(phone.Activity);
            return phone;
        }

        /// <summary>Closes the popups left open (as the app closes) and stops recording alerts.</summary>
        public void Stop()
        {
            CloseDrawer();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        }

        /// <summary>Swipes the open drawers and popups away.</summary>
        public void CloseDrawer()
        {
            Instrumentation.RunOnMainSync(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync());
            Settle();
        }

        /// <summary>The page on top: the top modal page, else down through navigation and flyout detail.</summary>
        public Page Top
        {
            get
            {
                var app = Forms.CurrentApplication;
                var page = (Page)Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault() ?? app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
                while (true)
                {
                    if (page is FlyoutPage flyout) page = flyout.Detail;
                    else if (page is IPageContainer<Page> container && container.CurrentPage != null) page = container.CurrentPage;
                    else return page;
                }
            }
        }

        /// <summary>The main page, else the view model of the page on top or of a view in it, that is of the type asked for.</summary>
        public object Find(Type type) => OnMain(() => type.IsInstanceOfType(Forms.CurrentApplication.MainPage)
            ? Forms.CurrentApplication.MainPage
            : All(Top).Select(e => e.BindingContext).FirstOrDefault(type.IsInstanceOfType));

        public T Find<T>() => (T)Find(typeof(T));

        /// <summary>Waits until the page on top shows a view model of the type asked for.</summary>
        public object WaitFor(Type type, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until)
            {
                Settle();
                if (Find(type) is object found) return found;
            }
            throw new TimeoutException($"{type.Name} did not show; on top: {OnMain(() => Top.BindingContext)}; alerts: {string.Join(" | ", Alerts)}");
        }

        public T WaitFor<T>() => (T)WaitFor(typeof(T));

        /// <summary>Waits until an alert shows and returns its message.</summary>
        public string WaitForAlert(int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until)
            {
                Settle();
                lock (Alerts)
                {
                    if (Alerts.Count > 0) return Alerts[Alerts.Count - 1];
                }
            }
            throw new TimeoutException("no alert showed");
        }

        public void Type(params string[] texts) => OnMain(() =>
        {
            var entries = All(Top).OfType<Entry>().ToList();
            for (int i = 0; i < texts.Length; i++) entries[i].Text = texts[i];
            return 0;
        });

        /// <summary>Taps the element that shows the text: its own command, else its nearest tappable parent's.</summary>
        public void Tap(string text) => OnMain(() =>
        {
            var shown = All(Top).FirstOrDefault(e => (e as Label)?.Text == text || (e as Button)?.Text == text)
                ?? throw new InvalidOperationException($"'{text}' is not on {Top.BindingContext}");
            for (Element e = shown; e != null; e = e.Parent)
            {
                if (e is Button button && button.Command != null)
                {
                    button.Command.Execute(button.CommandParameter);
                    return 0;
                }
                if (e is View view && !(e is Button) && view.InputTransparent == false && Property(e, "Command") is ICommand command)
                {
                    command.Execute(Property(e, "CommandParameter"));
                    return 0;
                }
                if (e is View tapped && tapped.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    tap.SendTapped(tapped);
                    return 0;
                }
            }
            throw new InvalidOperationException($"'{text}' can't be tapped");
        });

        /// <summary>Sends the app to sleep (the activity stops) and back (it starts again).</summary>
        public void Sleep()
        {
            Instrumentation.CallActivityOnPause(Activity);
            Instrumentation.CallActivityOnStop(Activity);
            Settle();
        }

        public void Wake()
        {
            Instrumentation.CallActivityOnStart(Activity);
            Instrumentation.CallActivityOnResume(Activity);
        }

        static object Property(Element element, string name) =>
            element.GetType().GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) is BindableProperty property
                ? element.GetValue(property)
                : null;

        static IEnumerable<Element> All(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                foreach (var descendant in All(child)) yield return descendant;
            }
        }

        public static T OnMain<T>(Func<T> read)
        {
            T result = default;
            Instrumentation.RunOnMainSync(() => result = read());
            return result;
        }

        /// <summary>
        /// Lets the main thread run what is queued. The host has no renderers, so pages are marked
        /// as shown on a platform here, which lets their alerts out.
        /// </summary>
        public static void Settle()
        {
            Thread.Sleep(200);
            Instrumentation.RunOnMainSync(() => typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .SetValue(Forms.CurrentApplication.MainPage, true));
            Instrumentation.WaitForIdleSync();
        }
    }
}
