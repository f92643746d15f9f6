/*
 * Turns a push message into a system notification. Each call takes a fresh id and builds a launch
 * intent carrying the message's values. That intent is wrapped in a pending intent keyed by the
 * id, the channel is created, and the notification is posted under the same id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;

namespace CyveTix.App.Droid.Helpers
{
    /// <summary>
    /// Shows push messages as system notifications.
    /// </summary>
    public static class PushHelper
    {
        private static int _lastNotificationId;

        /// <summary>
        /// Posts the notification in the given channel. Tapping it starts activityType with the
        /// message's values as string extras, plus "notificationid", which MainActivity reads back
        /// as a push.
        /// </summary>
        public static void SendNotification(string title, string text, IDictionary<string, string> data, IAndroidPushIcons icons, string channelId, string channelName, Type activityType)
        {
            var context = Application.Context;
            // Interlocked.Increment gives each call its own id, even across threads: the first
            // call gets 1, the next 2. That id serves as both the pending intent's request code
            // and the notification id, so one message does not replace another.
            int notificationId = Interlocked.Increment(ref _lastNotificationId);

            var intent = new Intent(context, activityType);
            intent.AddFlags(ActivityFlags.ClearTop);
            foreach (var pair in data)
            {
                intent.PutExtra(pair.Key, pair.Value);
            }
            intent.PutExtra("notificationid", notificationId);
            var pendingIntent = PendingIntent.GetActivity(context, notificationId, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            manager.CreateNotificationChannel(new NotificationChannel(channelId, channelName, NotificationImportance.High));

            var builder = new Notification.Builder(context, channelId)
                .SetContentTitle(title)
                .SetContentText(text)
                .SetSmallIcon(icons.SmallIcon)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);
            // The large icon is optional; without it only the small icon is set.
            if (icons.LargeIcon != null)
            {
                builder.SetLargeIcon(icons.LargeIcon);
            }
            manager.Notify(notificationId, builder.Build());
        }
    }
}
