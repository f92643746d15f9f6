/*
 * Two Firebase services feed push data into the app. The registration service takes each refreshed
 * instance token and hands it to the running application. The messaging service checks whether the
 * process is in the foreground. In the background it filters the payload through CheckAllowPush
 * and passes the result to the request, social and chat handlers in turn. In the foreground it has
 * each handler show and save a notification from the raw payload on the UI thread.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;

using Firebase.Iid;
using Firebase.Messaging;
using CyveTix.App.Droid.Helpers;
using CyveTix.Synergy;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.Droid;
using TorveDor.Social.Droid;
using CyveTix.App.Droid;
using CyveTix.App;
using CyveTix.Synergy.Android;
using Android.Graphics;
using Xamarin.Forms;

namespace Calvetro.SelfService.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseRegistrationService : FirebaseInstanceIdService
    {
        // Reads the current token from FirebaseInstanceId and forwards it.
        public override void OnTokenRefresh()
        {
            Log.Info("PUSHIT", "OnTokenRefresh");

            var refreshedToken = FirebaseInstanceId.Instance.Token;
            SetRegistrationToken(refreshedToken);
        }

        private void SetRegistrationToken(string token)
        {
            // The token is dropped when there is no activity instance or its CurrentApplication is
            // null, and this method keeps no copy to retry later.
            if (BaseActivity.Instance != null)
            {
                CalvetroApplication app = BaseActivity.Instance.CurrentApplication;
                app?.SetIdentifier(token);
            }
        }
    }

    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        // Returns false only when this process's importance is exactly Foreground, and any
        // exception leaves the default of true, so a failed check takes the background path.
        bool isApplicationInTheBackground()
        {
            bool isBackground = true;

            try
            {
                var process = new ActivityManager.RunningAppProcessInfo();
                // GetMyMemoryState fills the passed info object with this process's state.
                ActivityManager.GetMyMemoryState(process);
                isBackground = process.Importance != Importance.Foreground;
            }
            catch
            { 

            }

            return isBackground;
        }

        public override async void OnMessageReceived(RemoteMessage message)
        {
            Log.Info("PUSHIT", "OnMessageReceived Start");

            var payload = message.Data;
            
            if (isApplicationInTheBackground())
            {
                // The handlers receive the result of CheckAllowPush, not the raw Data map.
                var data = await SynergyApplication.CheckAllowPush(payload);

                AndroidPushIcons icons = new AndroidPushIcons(Resource.Drawable.calvetro_notification_icon_status, BitmapFactory.DecodeResource(Resources, Resource.Drawable.calvetro_notification_icon_large));
                SelfServiceApplicationInfo info = new SelfServiceApplicationInfo();

                // Each handler runs in its own try, so a failure in one is only logged and does
                // not stop the next.
                try
                {
                    AndroidRequestPushHandler.OnPushReceived(info, icons, data, typeof(MainActivity));
                }
                catch(Exception ex)
                {
                    Log.Error("PUSHIT", $"OnMessageReceived Request: {ex.Message} ");
                }
                
                try
                {
                    // Each handler gets its own AndroidPushIcons built from the same status and
                    // large drawables.
                    AndroidPushIcons iconsSocial = new AndroidPushIcons(Resource.Drawable.calvetro_notification_icon_status, BitmapFactory.DecodeResource(Resources, Resource.Drawable.calvetro_notification_icon_large));
                    AndroidSocialPushHandler.OnSocialPushReceivedAsync(info, iconsSocial, data, typeof(MainActivity));
                }
                catch(Exception ex)
                {
                    Log.Error("PUSHIT", $"OnMessageReceived Social: {ex.Message} ");
                }

                try
                {
                    AndroidPushIcons iconsChat = new AndroidPushIcons(Resource.Drawable.calvetro_notification_icon_status, BitmapFactory.DecodeResource(Resources, Resource.Drawable.calvetro_notification_icon_large));
                    AndroidChatPushHandler.OnChatPushReceived(info, iconsChat, data, typeof(MainActivity));
                }
                catch(Exception ex)
                {
                    Log.Error("PUSHIT", $"OnMessageReceived Chat: {ex.Message} ");
                }

            }
            else
            {
                // If the payload has no msg key, the indexer throws and the empty catch skips all
                // three handlers.
                try
                {
                    string msg = payload["msg"];
                    string summary = "New Request";
                    if(payload.ContainsKey("summary")) 
                    {
                        summary = payload["summary"];
                    }

                    // The handlers run on the UI thread in the order social, request, chat, each
                    // given the unfiltered payload.
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        AndroidSocialPushHandler.ShowAndSaveNotification(payload);

                        AndroidRequestPushHandler.ShowAndSaveNotification(payload);

                        AndroidChatPushHandler.ShowAndSaveNotification(payload);

                    });

                }
                catch(Exception)
                {

                }

            }
           
        }
    }

}
