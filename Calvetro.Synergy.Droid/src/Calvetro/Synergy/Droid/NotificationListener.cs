/*
 * Receives push messages from Azure Notification Hubs and routes each payload to the request,
 * social and chat handlers. While the process is not in the foreground, the payload is first
 * passed through SynergyApplication.CheckAllowPush, and each handler gets its own small and large
 * icon pair plus MainActivity as the activity to open. In the foreground, the unfiltered payload
 * goes to each handler's ShowAndSaveNotification on the main thread. The choice between the two
 * paths rests on the process importance that ActivityManager reports.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using CyveTix.App.Droid.Helpers;
using CyveTix.Synergy;
using CyveTix.Synergy.Android;
using TorveDor.Request.Droid;
using TorveDor.Social.Droid;
using Java.Lang;
using WindowsAzure.Messaging.NotificationHubs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Activity = Android.App.Activity;
using Log = Android.Util.Log;
using Exception = System.Exception;
using String = System.String;
using Xamarin.Essentials;

namespace Calvetro.Synergy.Droid
{
    /// <summary>
    /// Registered as a Java object so the Notification Hubs SDK can call it through
    /// INotificationListener.
    /// </summary>
    class NotificationListener : Java.Lang.Object, INotificationListener
    {
        /// <summary>
        /// Being async void, this returns to the SDK at its first await, and the remaining steps
        /// finish afterwards with no caller to observe them.
        /// </summary>
        async void INotificationListener.OnPushNotificationReceived(Context context, INotificationMessage message)
        {
            Log.Info("PUSHIT", "OnMessageReceived Start");            
            IDictionary<string, string> data = message.Data;
            if (IsApplicationInBackground() == true)
            {
                // All three background handlers receive this returned dictionary, not the raw
                // message data.
                IDictionary<string, string> newDic = await SynergyApplication.CheckAllowPush(data);
                SynergyApplicationInfo appInfo = new SynergyApplicationInfo();
                // Each handler gets its own try block so a failure in one still lets the social
                // and chat handlers run.
                try
                {
                    // The large icon is decoded again for each handler rather than shared between
                    // them.
                    var requestLargeIcon = await BitmapFactory.DecodeResourceAsync(context.Resources, Resource.Drawable.synergy_gray);
                    AndroidPushIcons androidPushIcons = new AndroidPushIcons(Resource.Drawable.ic_lightning_white, requestLargeIcon);
                    AndroidRequestPushHandler.OnPushReceived(appInfo, androidPushIcons, newDic, typeof(MainActivity));
                }
                catch (Exception ex)
                {
                    Log.Error("PUSHIT", "OnMessageReceived Request: " + ex.Message + " ");
                }

                try
                {
                    var socialLargeIcon = await BitmapFactory.DecodeResourceAsync(context.Resources, Resource.Drawable.synergy_gray); 
                    AndroidPushIcons androidSocialPushIcons = new AndroidPushIcons(Resource.Drawable.ic_lightning_white, socialLargeIcon);
                    // Only the social handler is awaited, so it completes before the chat icon is
                    // decoded.
                    await AndroidSocialPushHandler.OnSocialPushReceivedAsync(appInfo, androidSocialPushIcons, newDic, typeof(MainActivity));
                }
                catch (Exception ex)
                {
                    Log.Error("PUSHIT", "OnMessageReceived Social: " + ex.Message + " ");
                }

                try
                {
                    // Chat notifications use their own chat-specific small and large drawables.
                    var chatLargeIcon = await BitmapFactory.DecodeResourceAsync(context.Resources, Resource.Drawable.synergy_gray_chat); 
                    AndroidPushIcons androidChatPushIcons = new AndroidPushIcons(Resource.Drawable.ic_lightning_white_chat, chatLargeIcon);
                    AndroidChatPushHandler.OnChatPushReceived(appInfo, androidChatPushIcons, newDic, typeof(MainActivity));
                }
                catch (Exception ex)
                {
                    Log.Error("PUSHIT", "OnMessageReceived Chat: " + ex.Message + " ");
                }
            }
            else
            {
                try
                {
                    // The try only covers queuing the callback, since the three handlers run later
                    // on the UI thread.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        AndroidSocialPushHandler.ShowAndSaveNotification(data);
                        AndroidRequestPushHandler.ShowAndSaveNotification(data);
                        AndroidChatPushHandler.ShowAndSaveNotification(data);
                    });
                }
                catch (Java.Lang.Exception)
                {

                }
            }
        }

        private bool IsApplicationInBackground()
        {
            // Starting at true means a failed query sends the message down the filtered background
            // path.
            bool isInBackground = true;
            try
            {
                ActivityManager.RunningAppProcessInfo myProcess = new ActivityManager.RunningAppProcessInfo();
                ActivityManager.GetMyMemoryState(myProcess);
                // Any importance other than Foreground, such as Visible or Service, counts as
                // background here.
                isInBackground = myProcess.Importance != Importance.Foreground;
            }
            catch
            {
            }
            return isInBackground;
        }
    }
}
