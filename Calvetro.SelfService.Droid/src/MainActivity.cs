/*
 * Hosts the Xamarin.Forms app in a single-task activity. It turns the type, id and postid extras
 * of the launching or a later intent into a dictionary for ProcessPush. A running flag, set on
 * start and resume and cleared on stop, decides whether a new intent also triggers
 * NavigateFromPush at once.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using CyveTix.App;
using Android.Views;
using CyveTix.App.Droid;
using Plugin.Permissions;
using Xamarin.Forms;
using Java.Interop;
using CyveTix.Synergy.Android;


namespace Calvetro.SelfService.Droid
{
	/// <summary>
	/// With SingleTask, later launches reach the existing instance through OnNewIntent, not
	/// OnCreate. Handling screen-size and orientation changes here keeps rotation from recreating
	/// the activity.
	/// </summary>
	[Activity(
        LaunchMode = LaunchMode.SingleTask,
        Label = "Self Service",
        ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation,
        WindowSoftInputMode = SoftInput.AdjustResize,
        // Intent filter allows user to share documents with Self Service App.
        Theme = "@style/MainTheme")]
    [IntentFilter(new[] { Intent.ActionView, Intent.ActionSend },
        Categories = new[] { Intent.ActionView, Intent.CategoryDefault, Intent.CategoryBrowsable, Intent.ActionSend },
        DataHost = "*",
        DataPathPattern = "*.*",
        DataMimeTypes = new[] { "*/*" } )]
	public class MainActivity : BaseActivity
	{
        // True after OnStart or OnResume until OnStop, and false before the first start.
        bool _isRunning;

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // Only the type extra gates this, so id and postid may be added as null values.
            if(intent.GetStringExtra("type") != null)
            {
                var data = new Dictionary<string, string>();
				data.Add("type", intent.GetStringExtra("type"));
				data.Add("id", intent.GetStringExtra("id"));
				data.Add("postid", intent.GetStringExtra("postid"));
				CurrentApplication.ProcessPush(data);

                // While the activity is stopped, only ProcessPush runs and navigation is left for
                // later.
                if (_isRunning)
                {
                    CurrentApplication.NavigateFromPush();
                }
            }
        }

		protected override void OnResume()
		{
			base.OnResume();
			CheckOpenIn();
            _isRunning = true;
		}

        protected override void OnStart()
        {
            base.OnStart();
            _isRunning = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _isRunning = false;
        }

		protected override void OnCreate(Bundle bundle)
		{
            base.OnCreate(bundle);

			Forms.Init(this, bundle);
  
			// The App is built with the self-service setup, so its registrations include both push
			// handlers.
			CurrentApplication = new App(new AndroidSelfServiceSetup(this, bundle));
            LoadApplication(CurrentApplication);

            // On a cold start from a notification, the extras are handled as in OnNewIntent but
            // without NavigateFromPush.
            if (this.Intent.GetStringExtra("type") != null)
            {
                var data = new Dictionary<string, string>();
                data.Add("type", this.Intent.GetStringExtra("type"));
				data.Add("id", this.Intent.GetStringExtra("id"));
				data.Add("postid", this.Intent.GetStringExtra("postid"));
				CurrentApplication.ProcessPush(data);
			}
		}

		// Results are forwarded to the permissions plugin so it can complete its requests, and
		// base is not called.
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

        // Exported to Java under this name so UI tests can call it and read the Forms device
        // idiom, such as Phone or Tablet.
        [Export("GetDeviceIdiomForUITest")]
        public string BackdoorGetDeviceIdiom()
        {
            return Device.Idiom.ToString();
        }
	}
}
