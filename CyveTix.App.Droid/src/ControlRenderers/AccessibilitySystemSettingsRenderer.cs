/*
 * Reports whether Android's high text contrast accessibility setting is on. The method gets the
 * system accessibility manager, looks up its isHighTextContrastEnabled method by reflection,
 * invokes it on that manager and unwraps the Java Boolean that comes back.
 */
using Android.Content;
using Android.Views.Accessibility;

using CyveTix.App.Interfaces;

using Xamarin.Essentials;

namespace CyveTix.App.Droid.ControlRenderers
{
    public class AccessibilitySystemSettingsRenderer : IAccessibilitySystemSettings
    {
        public bool SystemIsHighContrast()
        {
            try
            {
                // The application context from Xamarin.Essentials is used, so no activity has to
                // be passed in.
                AccessibilityManager accessibilityManager =
                    ((AccessibilityManager)Platform.AppContext.GetSystemService(Context.AccessibilityService));
                // isHighTextContrastEnabled is called by reflection because it is not in the
                // public binding. Any failure or a non-Boolean result reads as not high contrast.
                var managerClass = Java.Lang.Class.ForName("android.view.accessibility.AccessibilityManager");
                // Giving only a name matches the public method that takes no arguments.
                var highTextContrastMethod = managerClass.GetMethod("isHighTextContrastEnabled");
                Java.Lang.Object resultContrast = null;
                resultContrast = highTextContrastMethod.Invoke(accessibilityManager);
                if (resultContrast != null)
                {
                    if (resultContrast is global::Java.Lang.Boolean)
                    {
                        // The wrapped Java Boolean is unboxed into a C# bool.
                        return ((global::Java.Lang.Boolean)resultContrast).BooleanValue();
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }
    }
}
