/*
 * Receives Firebase push messages and passes each one to the request, social and chat push
 * handlers. When the process is not in the foreground, the payload first goes through
 * SynergyApplication.CheckAllowPush, and each handler gets its own notification icons. When the
 * process is in the foreground, the raw payload goes to each handler's ShowAndSaveNotification on
 * the main thread.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using CyveTix.App.Droid;
using CyveTix.App.Droid.Helpers;
using CyveTix.Synergy;
using CyveTix.Synergy.Android;
using TorveDor.Request.Droid;
using TorveDor.Social.Droid;
using Calvetro.Synergy.Droid;
using Firebase.Messaging;
using Java.Lang;
using Java.Net;
using System.Collections.Generic;
using Xamarin.Essentials;
using Exception = System.Exception;

namespace Calvetro.Synergy.Droid
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class CalvetroMessagingService : FirebaseMessagingService
    {
        public CalvetroMessagingService() : base()
        {
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            // Passes the application context because the static processing method still uses it
            // after its awaits.
            ProcessMessageReceived(ApplicationContext, message.Data);
        }

        private static async void ProcessMessageReceived(Context context, IDictionary<string, string> data)
        {
            if (IsApplicationInBackground())
            {
                // In this branch only the dictionary returned here reaches the handlers; the
                // original data is not used below.
                IDictionary<string, string> newDic = await SynergyApplication.CheckAllowPush(data);

                SynergyApplicationInfo appInfo = new SynergyApplicationInfo();

                // Each handler has its own try block. An exception from decoding the icon or from
                // one handler is logged, and the next handler still runs.
                try
                {
                    Bitmap largeicon = await BitmapFactory.DecodeResourceAsync(context.Resources, Resource.Drawable.exactlogo);
                    AndroidPushIcons pushIcons = new AndroidPushIcons(Resource.Drawable.notificationicon, largeicon);
                    AndroidRequestPushHandler.OnPushReceived(appInfo, pushIcons, newDic, typeof(MainActivity));
                }
                catch (Exception ex)
                {
                    Log.Error("PUSHIT", "OnMessageReceived Request: " + ex.Message + " ");
                }

                try
                {
                    Bitmap largeicon = await BitmapFactory.DecodeResourceAsync(context.Resources, Resource.Drawable.exactlogo);
                    AndroidPushIcons pushIcons = new AndroidPushIcons(Resource.Drawable.notificationicon, largeicon);
                    AndroidSocialPushHandler.OnSocialPushReceivedAsync(appInfo, pushIcons, newDic, typeof(MainActivity));
                }
                catch (Exception ex)
                {
                    Log.Error("PUSHIT", "OnMessageReceived Social: " + ex.Message + " ");
                }

                try
                {
                    // Chat notifications use different large and small icons from the request and
                    // social ones.
                    Bitmap largeicon = await BitmapFactory.DecodeResourceAsync(context.Resources, Resource.Drawable.mobileicon);
                    AndroidPushIcons pushIcons = new AndroidPushIcons(Resource.Drawable.mobilebit, largeicon);
                    AndroidChatPushHandler.OnChatPushReceived(appInfo, pushIcons, newDic, typeof(MainActivity));
                }
                catch (Exception ex)
                {
                    Log.Error("PUSHIT", "OnMessageReceived Social: " + ex.Message + " ");
                }
            }
            else
            {
                try
                {
                    // The handlers run on the main thread in the order social, request, chat, and
                    // they get the unfiltered payload. This try catches only exceptions raised
                    // while the call is scheduled, because the lambda runs later.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        AndroidSocialPushHandler.ShowAndSaveNotification(data);
                        AndroidRequestPushHandler.ShowAndSaveNotification(data);
                        AndroidChatPushHandler.ShowAndSaveNotification(data);
                    });
                }
                catch (Exception)
                { }
            }
        }

        // Reports background unless the process importance is exactly Foreground, so states such
        // as visible or service also count as background. If the query throws, the result stays
        // true, and the message takes the filtered background path.
        private static bool IsApplicationInBackground()
        {
            bool isInBackground = true;

            try
            {
                ActivityManager.RunningAppProcessInfo myProcess = new ActivityManager.RunningAppProcessInfo();

                ActivityManager.GetMyMemoryState(myProcess);
                isInBackground = myProcess.Importance != Importance.Foreground;
            }
            catch
            { }

            return isInBackground;
        }
    }
}
