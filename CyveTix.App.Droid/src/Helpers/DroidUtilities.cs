/*
 * Android helpers. DpToPixels converts density-independent pixels using the display metrics, so 10
 * dp at density 2.0 gives 20 px. IsAppInstalled reports whether a package lookup by name succeeds.
 */
using Android.Content;
using Android.Content.PM;
using Android.Util;

namespace CyveTix.App.Droid.Helpers
{
    public static class DroidUtilities
    {
        public static float DpToPixels(Context context, float valueInDp)
        {
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }

        public static bool IsAppInstalled(Context context, string packageName)
        {
            try
            {
                context.PackageManager.GetApplicationInfo(packageName, 0);
                return true;
            }
            catch (PackageManager.NameNotFoundException)
            {
            }
            return false;
        }
    }
}
