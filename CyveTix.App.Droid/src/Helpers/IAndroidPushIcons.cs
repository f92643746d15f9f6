/*
 * Provides the two icons an Android push notification uses: SmallIcon as an int and LargeIcon as a
 * Bitmap.
 */
using Android.Graphics;

namespace CyveTix.App.Droid.Helpers
{
  public interface IAndroidPushIcons
  {
    int SmallIcon { get; }

    Bitmap LargeIcon { get; }
  }
}
