/*
 * Reports whether the device is in dark mode by masking the night bits of the app's current UI
 * mode configuration; the async form wraps the same synchronous result.
 */
using System;
using CyveTix.App.Interfaces;
using Plugin.CurrentActivity;
using Android.OS;
using System.Threading.Tasks;
using Android.Content.Res;

namespace CyveTix.App.Droid
{
    public class Environment_Android : IEnvironment
    {
        public bool IsDarkTheme()
        {
            // Below this SDK level, no check is made and the light theme is assumed.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Froyo)
            {
                UiMode mode = CrossCurrentActivity.Current.AppContext.Resources.Configuration.UiMode & UiMode.NightMask;
                switch (mode)
                {
                    case UiMode.NightNo:
                        return false;
                    case UiMode.NightYes:
                        return true;
                    default:
                        // Any other masked value, such as NightUndefined, throws instead of
                        // picking a theme.
                        throw new NotSupportedException($"UiMode {mode} not supported");
                }
            }
            else
            {
                return false;
            }
        }

        public Task<bool> IsDarkThemeAsync()
        {
            return Task.FromResult(IsDarkTheme());
        }
    }
}
