/*
 * Checks both push entry points of the app: the Azure Notification Hubs listener and the Firebase
 * messaging service. For each one, a request and a chat are delivered and the shown notifications
 * are checked. Requests are matched by their text and chats by their title, each entry point uses
 * its own small and large icons, and a request's tap opens MainActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Calvetro.Synergy.Droid;
using Firebase.Messaging;
using WindowsAzure.Messaging.NotificationHubs;
using Xunit;

namespace Heads.Droid.Tests
{
    /// <summary>
    /// Synergy's push messages in the background (026): the hub's NotificationListener and the
    /// Firebase CalvetroMessagingService hand requests and chats to their handlers, each with the
    /// service's own icons, and a tap opens Synergy's MainActivity.
    /// </summary>
    [Collection("Device")]
    public class SynergyPushTests
    {
        /// <summary>
        /// Minimal hub message that carries only the data dictionary the listener reads.
        /// </summary>
        private sealed class HubMessage : INotificationMessage
        {
            public HubMessage(IDictionary<string, string> data) => Data = data;

            public IDictionary<string, string> Data { get; }
        }

        /// <summary>
        /// Data for one push; the same dictionary feeds both the hub message and a Firebase
        /// RemoteMessage.
        /// </summary>
        private static Dictionary<string, string> Push(string type, string msg, string id) =>
            new Dictionary<string, string> { { "type", type }, { "msg", msg }, { "id", id }, { "requesttype", "99" }, { "summary", "Synergy" } };

        /// <summary>
        /// Waits until a notification matches, then returns it, failing if more than one matches.
        /// </summary>
        private static Notification Shown(Func<Notification, bool> match)
        {
            Assert.True(Device.Eventually(() => Device.Notifications.ActiveNotifications.Values.Any(match)));
            return Device.Notifications.ActiveNotifications.Values.Single(match);
        }

        [Fact]
        public void HubListenerShowsRequestsWithTheLightningIcons_ChatsWithTheChatOnes()
        {
            Device.InitializeDatabase();
            // The listener type is looked up by name in the app's assembly. It is created with the
            // nonPublic flag set, so a non-public parameterless constructor is allowed.
            var listener = (INotificationListener)Activator.CreateInstance(typeof(MainActivity).Assembly.GetType("Calvetro.Synergy.Droid.NotificationListener"), true);

            listener.OnPushNotificationReceived(Application.Context, new HubMessage(Push("request", "Leave of Cas", "r21")));
            listener.OnPushNotificationReceived(Application.Context, new HubMessage(Push("chat", "Hi from Dee", "c21")));

            var request = Shown(n => n.ContentText == "Leave of Cas");
            Assert.Equal(Resource.Drawable.ic_lightning_white, request.SmallIcon);
            Assert.Equal(Resource.Drawable.synergy_gray, request.LargeIcon.ResourceId);
            Assert.Equal(typeof(MainActivity), request.ContentIntent.Intent.ComponentType);
            // Chats are matched by title, where their message lands, and get the chat variant of
            // the small icon.
            Assert.Equal(Resource.Drawable.ic_lightning_white_chat, Shown(n => n.ContentTitle == "Hi from Dee").SmallIcon);
        }

        [Fact]
        public void FirebaseServiceShowsRequestsWithTheAppIcons_ChatsWithTheMobileOnes()
        {
            Device.InitializeDatabase();

            new CalvetroMessagingService().OnMessageReceived(new RemoteMessage(Push("request", "Expense of Eve", "r22")));
            new CalvetroMessagingService().OnMessageReceived(new RemoteMessage(Push("chat", "Hi from Fay", "c22")));

            var request = Shown(n => n.ContentText == "Expense of Eve");
            Assert.Equal(Resource.Drawable.notificationicon, request.SmallIcon);
            Assert.Equal(Resource.Drawable.exactlogo, request.LargeIcon.ResourceId);
            Assert.Equal(typeof(MainActivity), request.ContentIntent.Intent.ComponentType);
            // Through Firebase, chats get yet another small icon.
            Assert.Equal(Resource.Drawable.mobilebit, Shown(n => n.ContentTitle == "Hi from Fay").SmallIcon);
        }
    }
}
