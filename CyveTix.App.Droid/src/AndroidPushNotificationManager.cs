/*
 * Clears every notification the app has shown by asking the compat notification manager, bound to
 * the application context, to cancel all of them.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using CyveTix.App.Interfaces;

namespace CyveTix.App.Droid
{
  public class AndroidPushNotificationManager : IPushNotificationManager
  {
   public void ClearAllDeliveredNotifications()
   {
    NotificationManagerCompat.From(Android.App.Application.Context).CancelAll();
   }
  }
}
