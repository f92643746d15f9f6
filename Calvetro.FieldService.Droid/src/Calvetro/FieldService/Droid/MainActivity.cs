/*
 * Hosts the Xamarin.Forms field service app on Android. On create it sets the layouts, initialises
 * Forms, then builds and loads the App from the field service setup. Rotation is handled in place
 * and forwarded to the orientation plugin.
 */
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Calvetro.FieldService.Droid;
using Java.Interop;
using Plugin.DeviceOrientation;
using Xamarin.Forms;

namespace Calvetro.FieldService.Droid
{
    /// <summary>
    /// Declaring these config changes makes Android call OnConfigurationChanged instead of
    /// recreating the activity on rotation or resize.
    /// </summary>
    [Activity(
        Label = "Field Service",
        Theme = "@style/LightTheme",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        WindowSoftInputMode = Android.Views.SoftInput.AdjustResize,
        Exported = false)]
    public class MainActivity : CyveTix.App.Droid.BaseActivity
    {
        #region Protected Methods

        /// <summary>See <see cref="Activity.OnCreate(Bundle)" /></summary>
        protected override void OnCreate(Bundle bundle)
        {
            // Set before base.OnCreate so both layouts are in place when the base activity starts.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            // Forms must be initialised before the App is created and loaded.
            Xamarin.Forms.Forms.Init(this, bundle);

            // The App is kept in CurrentApplication and passed to LoadApplication.
            CurrentApplication = new App(new AndroidFieldServiceSetup(this, bundle));
            LoadApplication(CurrentApplication);
        }

        /// <summary>
        /// This method is executed when the configuration of the device changes.
        /// Needed to set correct Portrait or Landscape orientation.
        /// </summary>
        /// <param name="newConfig">New configuration.</param>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // The activity is not recreated on rotation, so the plugin only learns of the change
            // through this call.
            DeviceOrientationImplementation.NotifyOrientationChange(newConfig.Orientation, true);
        }

        /// <summary>
        /// Export makes this callable by name from Java, so UI tests can read the Forms idiom name,
        /// such as Phone or Tablet.
        /// </summary>
        [Export("GetDeviceIdiomForUITest")]
        public string BackdoorGetDeviceIdiom()
        {
            return Device.Idiom.ToString();
        }

        #endregion
    }
}
