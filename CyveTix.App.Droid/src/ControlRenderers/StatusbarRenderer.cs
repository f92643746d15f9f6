/*
 * Styles the status bar of the current activity for the app theme: it picks the light or dark app
 * style, paints the bar with the TrayBackgroundColor resource, and chooses dark or light status
 * bar icons. Dark is used for the Dark theme, or for the system-following theme when the system
 * night mode is on; every other theme counts as light. Nothing happens below API 21, and the icon
 * color is applied only from API 23.
 */
using Android.App;
using Android.OS;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AApplication = Android.App.Application;

namespace CyveTix.App.Droid.ControlRenderers
{
    public class StatusbarRenderer : IStatusBar
    {

        public StatusbarRenderer()
        {
        }

        public void UpdateStatusBarForTheme(ThemeHelper.Theme theme)
        {
            // Status bar coloring needs API 21.
            if ((int)Build.VERSION.SdkInt < 21)
            {
                return;
            }

            // Light themes set the light-status-bar flag, which draws dark icons on a light bar.
            var statusBarVisibility = (Android.Views.StatusBarVisibility)Android.Views.SystemUiFlags.LightStatusBar;
            var statusBarColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["TrayBackgroundColor"];

            string theName = "LightTheme";

            // SameAsSystem follows the system night mode setting.
            if (theme == ThemeHelper.Theme.Dark || (theme is ThemeHelper.Theme.ZenvaviaSameAsSystem
                && (AApplication.Context.Resources.Configuration.UiMode & Android.Content.Res.UiMode.NightMask) == Android.Content.Res.UiMode.NightYes))
            {
                // Visible drops that flag, so dark themes get light icons on a dark bar.
                statusBarVisibility = Android.Views.StatusBarVisibility.Visible;
                theName = "DarkTheme";
            }

            // Failures inside, such as no current activity or a style name that cannot be found,
            // are swallowed and leave the bar unchanged.
            try
            {

                var activity = CrossCurrentActivity.Current.Activity;
                var window = activity.Window;

                activity.SetTheme(ResourceManager.GetStyleByName(theName));
                window.SetStatusBarColor(statusBarColor.ToAndroid());

                // The light-status-bar flag exists only from API 23.
                if ((int)Build.VERSION.SdkInt >= 23)
                {
                    window.DecorView.SystemUiVisibility = statusBarVisibility;
                }
            }
            catch (System.Exception)
            {
            }

        }

    }
}
