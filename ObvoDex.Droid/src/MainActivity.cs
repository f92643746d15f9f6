/*
 * Hosts the Xamarin.Forms CRM app as a single-instance Android activity and turns
 * push-notification intents into navigation. A push payload, made of the type, id and postid
 * extras, goes to ProcessPush either when the activity is created or when a new intent arrives.
 * Navigation runs at once only while the activity is started. Otherwise a flag defers it, and the
 * next OnStart or OnResume performs it. OnCreate must set CurrentApplication before any of these
 * paths use it.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using CyveTix.App.Droid;
using CyveTix.Synergy;
using Java.Interop;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using CyveTix.App;
using System.Collections.Generic;

namespace ObvoDex.Droid
{
	[Activity(LaunchMode = LaunchMode.SingleInstance, Label = "CRM", Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = Android.Views.SoftInput.AdjustResize)]
	[IntentFilter(new[] { Android.Content.Intent.ActionView,
		Android.Content.Intent.ActionSend },
         Categories = new[] { Android.Content.Intent.ActionView,
           Android.Content.Intent.CategoryDefault,
           Android.Content.Intent.CategoryBrowsable,
           Android.Content.Intent.ActionSend},
         DataMimeTypes = new[] { "*/*" }, 
         DataPathPattern = "*.*",
         DataHost = "*")]
    public class MainActivity : BaseActivity
    {
        // True from OnStart or OnResume until OnStop, and decides whether push navigation can run
        // immediately.
        bool _isRunning = false;
        // Set when a push arrives while the activity is stopped, and cleared before navigating, so
        // a deferred navigation runs only once.
        bool _shouldNavigate = false;

        override protected void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);

            // Only intents that carry a type extra are treated as pushes, and id and postid may go
            // into the dictionary as null.
            if (intent.GetStringExtra("type") != null)
            {
                Dictionary<string, string> data = new Dictionary<string, string> { { "type", intent.GetStringExtra("type") }, { "id", intent.GetStringExtra("id") }, { "postid", intent.GetStringExtra("postid") } };
                this.CurrentApplication.ProcessPush(data);

                if (_isRunning)
                {
                    this.CurrentApplication.NavigateFromPush();
                }
                else
                {
                    _shouldNavigate = true;
                }
            }
        }


        override protected void OnResume()
		{
			base.OnResume();

            _isRunning = true;
            CheckOpenIn();

            // Both OnStart and OnResume check the flag and reset it before navigating, so
            // whichever runs first navigates and the other skips.
            if (_shouldNavigate)
            {
                _shouldNavigate = false;
                this.CurrentApplication.NavigateFromPush();
            }

		}

		protected override void OnStart()
		{
			base.OnStart();
			_isRunning = true;

            if (_shouldNavigate)
            {
                _shouldNavigate = false;
                this.CurrentApplication.NavigateFromPush();
            }
		}

		protected override void OnStop()
		{
			base.OnStop();
			_isRunning = false;
		}

		protected override void OnCreate(Bundle bundle)
		{
            base.OnCreate(bundle);

			global::Xamarin.Forms.Forms.Init(this, bundle);

            CurrentApplication = new App(new AndroidCRMSetup(this, bundle));
			LoadApplication(CurrentApplication);

            // Unlike in OnNewIntent, a push that launches the activity is only processed here, and
            // no navigation is scheduled.
            if (this.Intent.GetStringExtra("type") != null)
            {
                Dictionary<string, string> data = new Dictionary<string, string> { { "type", this.Intent.GetStringExtra("type") }, { "id", this.Intent.GetStringExtra("id") }, { "postid", this.Intent.GetStringExtra("postid") } };
                this.CurrentApplication.ProcessPush(data);
            }

			CrossCurrentActivity.Current.Activity = this;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        [Export("GetDeviceIdiomForUITest")]
        public string BackdoorGetDeviceIdiom()
        {
            return Device.Idiom.ToString();
        }
	}
}
