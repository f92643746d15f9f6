using Android.App;
using Firebase.Messaging;
using Android.Content;
using TorveDor.Request.Droid;
using CyveTix.App.Droid.Helpers;
using Android.Graphics;
using Xamarin.Forms;
using CyveTix.Synergy.Android;
using CyveTix.App.Droid;
using CyveTix.App;
using CyveTix.App.Helpers;
using TorveDor.Social.Droid;
using CyveTix.Synergy;
using Xamarin.Essentials;

namespace ObvoDex.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        bool isApplicationInTheBackground()
        {
            bool isInBackground = true;
            try
            {
                var info = new ActivityManager.RunningAppProcessInfo();
                ActivityManager.GetMyMemoryState(info);
                isInBackground = (info.Importance != Importance.Foreground);
            }
            catch
            {
                //Issue or security exception, nothing to do really just return the default
            }

            return isInBackground;
        }

        //Calls when new notification is recieved
        public override async void OnMessageReceived(RemoteMessage message)
        {
            Android.Util.Log.Info("PUSHIT", "OnMessageReceived Start");
            var data = message.Data;

            if (isApplicationInTheBackground())
            {
                var data2 = await SynergyApplication.CheckAllowPush(data);
                // The application is not running therefore build the local push service (offline stored data, but not
                // necessarily app refreshed

                // ANDROID REQUESTS
                AndroidPushIcons icons = new AndroidPushIcons(Resource.Drawable.icon, BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.iconlarge));
                CRMApplicationInfo application = new CRMApplicationInfo();

                try
                {
                    // Request a new context by adding a unique activity
                    AndroidRequestPushHandler.OnPushReceived(application, icons, data2, typeof(MainActivity));
                } 
                catch(System.Exception exc)
                {
                    Android.Util.Log.Error("PUSHIT", "OnMessageReceived Request: " + exc.Message + " ");
                }


                try
                {
                    AndroidPushIcons iconsAndroid = new AndroidPushIcons(Resource.Drawable.icon, BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.iconlarge));
                    AndroidSocialPushHandler.OnSocialPushReceivedAsync(application, iconsAndroid, data2, typeof(MainActivity));
                } 
                catch(System.Exception exc)
                {
                    Android.Util.Log.Error("PUSHIT", "OnMessageReceived Social: " + exc.Message + " ");
                }
            }
            else
            {

                // The application is running therefore build the online push service (only display notifications and store data

                try
                {
                    var text = data["msg"];

                    var title = "New Request";
                    if (data.ContainsKey("summary"))
                        title = data["summary"];

                    // Call main thread to show notification
                    MainThread.BeginInvokeOnMainThread(() => { 
                        AndroidSocialPushHandler.ShowAndSaveNotification(data);
                        AndroidRequestPushHandler.ShowAndSaveNotification(data);
						AndroidChatPushHandler.ShowAndSaveNotification(data);
                    });
                }
                catch (System.Exception)
                {
                }

            }
        }
    }
}
