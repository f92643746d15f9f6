using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using CyveTix.App.Droid;
using Xamarin.Forms;

namespace Calvetro.HourEntry.Droid
{
    /// <summary>
    /// The launcher activity of Hour Entry: builds the app on its Android setup and loads it.
    /// </summary>
    [Activity(Label = "Hour Entry",
        MainLauncher = true,
        LaunchMode = LaunchMode.SingleTop,
        Exported = true,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        WindowSoftInputMode = SoftInput.AdjustResize)]
    public class MainActivity : BaseActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Forms.Init(this, bundle);
            CurrentApplication = new App(new AndroidHourEntrySetup(this, bundle));
            LoadApplication(CurrentApplication);
        }
    }
}
