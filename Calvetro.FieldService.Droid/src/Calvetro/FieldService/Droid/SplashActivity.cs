/*
 * Shows the splash theme on launch and hands off to MainActivity whenever this activity resumes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Calvetro.FieldService.Droid
{
    /// <summary>
    /// NoHistory drops this activity from the back stack once MainActivity starts, so the splash is
    /// not shown again when the user goes back.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);
        }

        protected override void OnResume()
        {
            base.OnResume();
            StartActivity(new Intent(Application.Context, typeof(MainActivity)));
        }

        /// <summary>
        /// Back presses are ignored while the splash is visible.
        /// </summary>
        public override void OnBackPressed() { }
    }
}
