using Android.App;
using Android.OS;
using CyveTix.App.Droid;

namespace Calvetro.HourEntry.Droid
{
    /// <summary>
    /// Android setup for Hour Entry: the shared Android registrations; the app registers no push
    /// handlers.
    /// </summary>
    public class AndroidHourEntrySetup : AndroidSetup
    {
        public AndroidHourEntrySetup(Activity activity, Bundle savedInstanceState) : base(activity, savedInstanceState)
        {
        }
    }
}
