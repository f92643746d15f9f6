/*
 * Exercises the Android side's handling of a file shared into the app, a file shared out through a
 * chooser, and a push notification whose tap starts the activity again. Navigation and activity
 * starts are captured instead of carried out. A DispatchProxy records INavigationService calls,
 * and handlers on Instrumentation.ActivityStartRequested collect started intents. Those handlers
 * are removed in finally blocks so that later tests do not collect them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using CyveTix.App;
using CyveTix.App.Droid;
using CyveTix.App.Droid.Helpers;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels;
using DryIoc;
using Xunit;

namespace CyveTix.App.Droid.Tests
{
    /// <summary>
    /// The Android side's jobs on the host stand-in: a file shared into the app, a file shared out
    /// of it, and a push notification that is tapped.
    /// </summary>
    [Collection("Device")]
    public class AndroidJobsTests
    {
        /// <summary>
        /// An empty subclass gives the tests a concrete BaseActivity to create and to name as the
        /// notification's target.
        /// </summary>
        private sealed class MainActivity : BaseActivity
        {
        }

        /// <summary>
        /// Records the navigation calls made through INavigationService.
        /// </summary>
        public class NavigationRecorder : DispatchProxy
        {
            /// <summary>
            /// Keeps the MethodInfo and the arguments so a test can check generic arguments and
            /// payloads, not only method names.
            /// </summary>
            public List<(MethodInfo Method, object[] Args)> Calls { get; } = new List<(MethodInfo, object[])>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Calls.Add((targetMethod, args));
                return targetMethod.ReturnType == typeof(Task) ? Task.CompletedTask : null;
            }
        }

        [Fact]
        public void SharedFileOpensTheOpenInScreenOnce()
        {
            // A unique folder lets the file keep the name report.pdf, which the attachment must
            // carry.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "report.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            var navigation = DispatchProxy.Create<INavigationService, NavigationRecorder>();
            var container = new Container();
            container.RegisterInstance<INavigationService>(navigation);
            // The recorder goes into the global container, where CheckOpenIn must find the
            // navigation service.
            IoC.Container = container;

            var intent = new Intent(Intent.ActionSend).SetType("application/pdf");
            intent.PutExtra(Intent.ExtraStream, Android.Net.Uri.FromFile(new Java.IO.File(path)));
            var activity = new MainActivity { Intent = intent };
            // CheckOpenIn runs twice on the same intent, yet only one NavigateTo may follow, so a
            // shared file is handled only once.
            activity.CheckOpenIn();
            activity.CheckOpenIn();

            var call = Assert.Single(((NavigationRecorder)(object)navigation).Calls);
            Assert.Equal(nameof(INavigationService.NavigateTo), call.Method.Name);
            Assert.Equal(typeof(IOpenInViewModel), call.Method.GetGenericArguments().Single());
            // The first argument is the attachment list; the file name comes from the path and the
            // bytes from the file.
            var attachment = Assert.Single((List<AttachmentData>)call.Args[0]);
            Assert.Equal("report.pdf", attachment.FileName);
            Assert.Equal(new byte[] { 1, 2, 3 }, attachment.Attachment);
        }

        [Fact]
        public void SharedOutFileRunsTheOkCommandWhenTheChooserSucceeds()
        {
            var requests = new List<(Intent Intent, int RequestCode)>();
            Action<Context, Intent, int> onStart = (caller, startIntent, requestCode) => requests.Add((startIntent, requestCode));
            Instrumentation.ActivityStartRequested += onStart;
            try
            {
                var activity = Instrumentation.NewActivity(typeof(MainActivity), null);
                Instrumentation.CallActivityOnCreate(activity, null);
                int ok = 0, cancelled = 0;
                // Share gets an OK command and a cancel command, and the counters show which one
                // ran.
                new AndroidShare().Share("Share", "Invoice", "/tmp/invoice.pdf", new Xamarin.Forms.Command(() => ok++), new Xamarin.Forms.Command(() => cancelled++));

                var request = Assert.Single(requests);
                // The chooser is started with ShareId as its request code, which lets the activity
                // result come back to these commands.
                Assert.Equal(BaseActivity.ShareId, request.RequestCode);
                // The started intent is a chooser that wraps the send intent in ExtraIntent.
                var send = (Intent)request.Intent.GetParcelableExtra(Intent.ExtraIntent);
                Assert.Equal(Intent.ActionSend, send.Action);
                Assert.Equal("application/pdf", send.Type);
                Assert.Equal("Invoice", send.GetStringExtra(Intent.ExtraSubject));

                // An OK result and then a cancelled result arrive for the same code; the cancel
                // command never runs, giving (1, 0).
                Instrumentation.CallActivityOnActivityResult(activity, BaseActivity.ShareId, Result.Ok, null);
                Instrumentation.CallActivityOnActivityResult(activity, BaseActivity.ShareId, Result.Canceled, null);
                Assert.Equal((1, 0), (ok, cancelled));
            }
            finally
            {
                Instrumentation.ActivityStartRequested -= onStart;
            }
        }

        [Fact]
        public void TappedPushNotificationStartsTheActivityWithThePushData()
        {
            var started = new List<Intent>();
            Action<Context, Intent, int> onStart = (caller, startIntent, requestCode) => started.Add(startIntent);
            Instrumentation.ActivityStartRequested += onStart;
            try
            {
                var data = new Dictionary<string, string> { { "type", "request" }, { "id", "4f1c" } };
                // The data pairs must reach the tap intent as string extras.
                PushHelper.SendNotification("New Request", "Approve leave", data, new AndroidPushIcons(7, null), "app_Request", "App Requests", typeof(MainActivity));

                var manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
                var shown = manager.ActiveNotifications.Single(n => n.Value.ContentText == "Approve leave");
                Assert.Equal("New Request", shown.Value.ContentTitle);
                Assert.Equal("app_Request", shown.Value.ChannelId);

                // Sending the content intent does what a tap on the notification would do.
                shown.Value.ContentIntent.Send();

                var intent = Assert.Single(started);
                Assert.Equal(typeof(MainActivity), intent.ComponentType);
                Assert.Equal("request", intent.GetStringExtra("type"));
                Assert.Equal("4f1c", intent.GetStringExtra("id"));
                // The intent must carry the id of the notification shown, under the key
                // notificationid.
                Assert.Equal(shown.Key, intent.GetIntExtra("notificationid", 0));
            }
            finally
            {
                // Removing the handler in finally means a failed assertion cannot leave it
                // collecting starts from other tests.
                Instrumentation.ActivityStartRequested -= onStart;
            }
        }
    }
}
