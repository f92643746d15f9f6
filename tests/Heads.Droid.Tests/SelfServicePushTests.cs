/*
 * Feeds request pushes into the app's Firebase service and checks where they end up. With the app
 * in the background, the push becomes a system notification on the request channel, with the app's
 * icons and a tap intent to MainActivity carrying the request id. In the foreground, it becomes a
 * saved row for the in-app notification centre and no system notification.
 */
using CyveTix.App.Engines;
using System.Collections.Generic;
using System.Linq;
using Calvetro.SelfService.Droid;
using Firebase.Messaging;
using Xunit;

namespace Heads.Droid.Tests
{
    /// <summary>
    /// Self Service's push messages (024 FirebaseNotificationService): in the background a system
    /// notification with the app's own icons, in the foreground the in-app notification centre.
    /// </summary>
    [Collection("Device")]
    public class SelfServicePushTests
    {
        /// <summary>
        /// Data-only request message; its id becomes the intent's id extra and the key of the saved
        /// notification.
        /// </summary>
        private static RemoteMessage RequestPush(string msg, string id) =>
            new RemoteMessage(new Dictionary<string, string> { { "type", "request" }, { "msg", msg }, { "id", id }, { "requesttype", "99" } });

        [Fact]
        public void BackgroundRequestPushShowsTheAppsIconsAndOpensItsMainActivity()
        {
            Device.InitializeDatabase();

            new FirebaseNotificationService().OnMessageReceived(RequestPush("Leave of Anna", "r7"));

            Assert.True(Device.Eventually(() => Device.Notifications.ActiveNotifications.Values.Any(n => n.ContentText == "Leave of Anna")));
            var shown = Device.Notifications.ActiveNotifications.Values.Single(n => n.ContentText == "Leave of Anna");
            Assert.Equal("Calvetro.SelfService_Request", shown.ChannelId);
            Assert.Equal(Resource.Drawable.calvetro_notification_icon_status, shown.SmallIcon);
            Assert.Equal(Resource.Drawable.calvetro_notification_icon_large, shown.LargeIcon.ResourceId);
            Assert.Equal(typeof(MainActivity), shown.ContentIntent.Intent.ComponentType);
            // The request id rides as a string extra on the content intent.
            Assert.Equal("r7", shown.ContentIntent.Intent.GetStringExtra("id"));
        }

        [Fact]
        public void ForegroundRequestPushGoesToTheNotificationCentreNotTheSystem()
        {
            Device.InitializeDatabase();

            // Only within this scope does the app count as being in the foreground.
            using (Device.InForeground())
            {
                new FirebaseNotificationService().OnMessageReceived(RequestPush("Expense of Ben", "r8"));

                Assert.True(Device.Eventually(() => Device.SavedNotification("r8") != null));
            }
            // The saved row keeps the pushed message text.
            Assert.Equal("Expense of Ben", Device.SavedNotification("r8").Message);
            // the start's cleanup of rows older than a week keeps today's
            NotificationEngine.CleanupNotifications(new CyveTix.App.Droid.AndroidSQLite());
            Assert.NotNull(Device.SavedNotification("r8"));
            // No system notification was shown for the foreground push.
            Assert.DoesNotContain(Device.Notifications.ActiveNotifications.Values, n => n.ContentText == "Expense of Ben");
        }
    }
}
