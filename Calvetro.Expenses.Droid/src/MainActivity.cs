/*
 * Starts the app on Android. It initializes Xamarin.Forms and the plugins, then loads an App built
 * with AndroidExpensesSetup, so IAnalytics resolves to the shared AndroidAnalytics. Permission
 * results go to the permissions plugin before the base class.
 */
using Plugin.Permissions;
using Plugin.CurrentActivity;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Content.PM;
using Java.Interop;
using Xamarin.Forms;
using CyveTix.App;
using CyveTix.App.Droid;
using ZXing.Mobile;
using Rg.Plugins.Popup;

namespace Calvetro.Expenses.Droid
{
    /// <summary>
    /// Listed orientation and screen-size changes come to this activity without it being recreated.
    /// The view filter with any host and MIME type offers the app for opening files.
    /// </summary>
    [Activity(Label = "Expenses",
        Theme = "@style/MainTheme",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        WindowSoftInputMode = Android.Views.SoftInput.AdjustResize)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
        Categories = new[] {
            Android.Content.Intent.ActionView,
            Android.Content.Intent.CategoryDefault,
            Android.Content.Intent.CategoryBrowsable,
            Android.Content.Intent.ActionSend
        },
        DataHost = "*",
        DataMimeTypes = new[] { "*/*" },
        DataPathPattern = "*.*")]

    public class MainActivity : BaseActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);

            // Forms and its plugins are initialized before LoadApplication, so their renderers
            // exist when the first page is built.
            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);
            CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();
            Popup.Init(this, bundle);
            CurrentApplication = new App(new AndroidExpensesSetup());
            LoadApplication(CurrentApplication);

            // Plugins that need the current activity get this one.
            CrossCurrentActivity.Current.Activity = this;
        }

        protected override void OnResume()
        {
            base.OnResume();
            CheckOpenIn();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Export gives the method this Java name, so UI tests can call it as a backdoor and read
        // the idiom, such as "Phone" or "Tablet".
        [Export("GetDeviceIdiomForUITest")]
        public string BackdoorGetDeviceIdiom()
        {
            return Device.Idiom.ToString();
        }
    }
}
