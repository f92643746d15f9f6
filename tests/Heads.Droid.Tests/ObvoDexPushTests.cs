/*
 * Feeds push messages straight into the app's Firebase service and reads the notifications the
 * device shows. A request becomes a system notification with the app's icons, and tapping it opens
 * MainActivity; a chat sent alongside it produces no notification.
 */
using System.Collections.Generic;
using System.Linq;
using Firebase.Messaging;
using ObvoDex.Droid;
using Xunit;

namespace Heads.Droid.Tests
{
    /// <summary>
    /// ObvoDex's push messages in the background (007 FirebaseNotificationService): requests show
    /// with the app's icons and open its MainActivity; chats are not among its background handlers.
    /// </summary>
    [Collection("Device")]
    public class ObvoDexPushTests
    {
        /// <summary>
        /// Builds a data-only message with the keys the service reads: type, msg and id, plus a
        /// request type and summary.
        /// </summary>
        private static RemoteMessage Push(string type, string msg, string id) =>
            new RemoteMessage(new Dictionary<string, string> { { "type", type }, { "msg", msg }, { "id", id }, { "requesttype", "99" }, { "summary", "CRM" } });

        [Fact]
        public void BackgroundRequestShowsTheAppsIcons_ChatShowsNothing()
        {
            // The database is prepared before the service handles any message.
            Device.InitializeDatabase();

            new FirebaseNotificationService().OnMessageReceived(Push("chat", "Hi from Gus", "c31"));
            new FirebaseNotificationService().OnMessageReceived(Push("request", "Leave of Hal", "r31"));

            // Notifications appear asynchronously, so the test waits for the request's
            // notification before checking that the chat shows none.
            Assert.True(Device.Eventually(() => Device.Notifications.ActiveNotifications.Values.Any(n => n.ContentText == "Leave of Hal")));
            var request = Device.Notifications.ActiveNotifications.Values.Single(n => n.ContentText == "Leave of Hal");
            Assert.Equal(Resource.Drawable.icon, request.SmallIcon);
            Assert.Equal(Resource.Drawable.iconlarge, request.LargeIcon.ResourceId);
            Assert.Equal(typeof(MainActivity), request.ContentIntent.Intent.ComponentType);
            Assert.DoesNotContain(Device.Notifications.ActiveNotifications.Values, n => n.ContentTitle == "Hi from Gus");
        }
    }
}
