/*
 * Starts the Xamarin.Forms app on Android, connects it to the notification hub and handles
 * notification taps. A tap can arrive in two ways. It can come in the launch intent, handled in
 * OnCreate. With SingleTop launch mode, it can also come as a new intent to the existing activity,
 * handled in OnNewIntent. Both paths build the same type, id and postid dictionary, pass it to
 * ProcessPush and lower the stored badge count by one. _isRunning is raised in OnStart and
 * OnResume and cleared in OnStop. OnNewIntent reads it to decide whether to navigate at once.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using CyveTix.App.Droid;
using CyveTix.App.Droid.Helpers;
using CyveTix.Synergy;
using TorveDor.Request.Droid;
using TorveDor.Social.Droid;
using System.Collections.Generic;
using WindowsAzure.Messaging.NotificationHubs;
using Xamarin.Essentials;
using Xamarin.Forms;
using ConnectionString = WindowsAzure.Messaging.ConnectionString;
using CyveTix.Synergy.Android;

namespace Calvetro.Synergy.Droid
{
    [Activity(Label = "Synergy",
        Theme = "@style/LightTheme",
        LaunchMode = LaunchMode.SingleTop,
        Exported = true,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        WindowSoftInputMode = SoftInput.AdjustResize)]
    [IntentFilter(new[] { Intent.ActionView, Intent.ActionSend },
                  Categories = new[] { Intent.ActionView, Intent.CategoryDefault, Intent.CategoryBrowsable, Intent.ActionSend },
                  DataHost = "*",
                  DataMimeTypes = new[] { "*/*" },
                  DataPathPattern = "*.*")]

    public class MainActivity : BaseActivity 
    {
        private bool _isRunning = false;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            // Forms must be initialised before App is constructed and before LoadApplication hands
            // it to the activity.
            Forms.Init(this, bundle);
            CurrentApplication = new App(new AndroidSynergySetup(this, bundle));
            string accessKey = CurrentApplication.ApplicationInfo.PushHubAccessKey;
            // Builds the hub connection string from the access key in the application info with
            // listen access and a fixed namespace URI.
            string connectionString = ConnectionString.CreateUsingSharedAccessKeyWithListenAccess(
                                            new Java.Net.URI("sb://pushhub-ns.example/"),
                                            accessKey);

            this.LoadApplication(CurrentApplication);

            NotificationHub.SetListener(new NotificationListener());
            NotificationHub.Start(this.Application, CurrentApplication.ApplicationInfo.PushHubPath, connectionString);
            // The push channel is read straight after Start, so the app gets whatever value the
            // hub holds at that moment.
            CurrentApplication.PushIdentifier = NotificationHub.PushChannel;

            // A "type" extra marks an intent that came from a notification. id and postid are
            // copied as they are, so they are null when the extra is absent.
            if (Intent.GetStringExtra("type") != null)
            {
                Dictionary<string, string> push = new Dictionary<string, string>();
                push.Add("type", Intent.GetStringExtra("type"));
                push.Add("id", Intent.GetStringExtra("id"));
                push.Add("postid", Intent.GetStringExtra("postid"));

                // Each opened push takes one from the badge count. Nothing here stops it going
                // below zero, so 0 becomes -1.
                int badgeCount = Preferences.Get("BadgeCount", 0);
                badgeCount--;
                Preferences.Set("BadgeCount", badgeCount);

                CurrentApplication.ProcessPush((Dictionary<string, string>)push);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            _isRunning = true;

            CheckOpenIn();
        }

        protected override void OnStart()
        {
            base.OnStart();

            _isRunning = true;

            // The POST_NOTIFICATIONS runtime permission exists only from API 33, so older versions
            // skip the request.
            if ((int)Android.OS.Build.VERSION.SdkInt < 33) return;
            string[] permissions = new[] { Android.Manifest.Permission.PostNotifications };
            if (CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Android.Content.PM.Permission.Granted)
                RequestPermissions(permissions, 0);
        }

        protected override void OnStop()
        {
            base.OnStop();

            _isRunning = false;
        }

        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);

            if (intent.GetStringExtra("type") != null)
            {
                Dictionary<string, string> push = new Dictionary<string, string>();
                push.Add("type", intent.GetStringExtra("type"));
                push.Add("id", intent.GetStringExtra("id"));
                push.Add("postid", intent.GetStringExtra("postid"));
                CurrentApplication.ProcessPush(push);

                // Without a "notificationid" extra, id 0 is cancelled.
                int notificationid = intent.GetIntExtra("notificationid", 0);
                var manager = GetSystemService(Context.NotificationService) as NotificationManager;
                manager?.Cancel(notificationid);

                int badgeCount = Preferences.Get("BadgeCount", 0);
                badgeCount--;

                Preferences.Set("BadgeCount", badgeCount);

                // The push is always processed, but navigation happens only while the activity is
                // between OnStart and OnStop.
                if (_isRunning)
                {
                    CurrentApplication.NavigateFromPush();
                }
            }
        }

        // The method is exported to Java under this name so UI test tooling can call it and read
        // the device idiom as text.
        [Java.Interop.Export("GetDeviceIdiomForUITest")]
        public string BackdoorGetDeviceIdiom()
        {
            return Device.Idiom.ToString();
        }
    }
}
