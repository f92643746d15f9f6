/*
 * Immutable holder for a notification's small icon resource id and large bitmap, exposed through
 * IAndroidPushIcons.
 */
using Android.Graphics;

using CyveTix.App;

namespace CyveTix.App.Droid.Helpers
{
    public class AndroidPushIcons : IAndroidPushIcons
    {
        public AndroidPushIcons(int smallIcon, Bitmap largeIcon)
        {
            SmallIcon = smallIcon;
            LargeIcon = largeIcon;
        }

        public int SmallIcon { get; }
        public Bitmap LargeIcon { get; }
    }
}
