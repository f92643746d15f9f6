/*
 * Checks the Android chat push handler in two ways. The first test checks whether a push payload
 * becomes navigation to a chat room. The second checks that registering with the notification hub
 * adds a chat template only when the server's ChatPushEnabled flag is on. Both tests build the
 * handler through CreateHandler, which supplies a company guid and the user's social identity. The
 * registration test reads and clears the static NotificationHub template table, so it clears that
 * shared state before its first check.
 */
using System;
using System.Collections.Generic;
using CyveTix.App.Droid;
using CyveTix.App.Models.Chat;
using CyveTix.Models;
using CyveTix.Synergy.Android;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels.Chat;
using WindowsAzure.Messaging.NotificationHubs;
using Xunit;

namespace CyveTix.App.Droid.Tests
{
    /// <summary>
    /// Chat pushes on Android: which payload opens the chat room, and the hub template the device
    /// registers for the user's chat messages.
    /// </summary>
    [Collection("Device")]
    public class ChatPushTests
    {
        /// <summary>
        /// Builds a handler over application info that holds only ServerInfo and UserInfo.
        /// ChatPushEnabled and the social identity are the two inputs the tests vary.
        /// </summary>
        private static AndroidChatPushHandler CreateHandler(bool chatPushEnabled, Guid socialId)
        {
            var info = ApplicationInfoProxy.Create(
                ("ServerInfo", new ServerInfo { CompanyGuid = "ab12", ChatPushEnabled = chatPushEnabled }),
                ("UserInfo", new UserInfo { SocialIdentity = socialId }));
            return new AndroidChatPushHandler(info, new ChatSettingsDataSource(new AndroidSettings()));
        }

        [Fact]
        public void ChatPushOpensItsRoom_OtherPushesAreNotChats()
        {
            var handler = CreateHandler(true, Guid.NewGuid());
            var room = Guid.NewGuid();

            // A push of type "chat" is expected to lead to the chat card, with the room's Id taken
            // from postid.
            var navigation = handler.ProcessPush(new Dictionary<string, string> { { "type", "chat" }, { "postid", room.ToString() } });

            Assert.Equal(typeof(IChatCardViewModel), navigation.PageToShow);
            Assert.Equal(room, ((ChatRoom)navigation.Parameter).Id);
            // Any other type, here "request", is expected to give null, meaning no navigation.
            Assert.Null(handler.ProcessPush(new Dictionary<string, string> { { "type", "request" }, { "id", room.ToString() } }));
        }

        [Fact]
        public async System.Threading.Tasks.Task Registration_TagsTheUsersChat_OnlyWhenTheServerAllowsChatPush()
        {
            var socialId = Guid.NewGuid();
            // NotificationHub.Templates is static, so a template left by an earlier run is removed
            // first. Otherwise the ContainsKey check below could see it.
            NotificationHub.RemoveTemplate("ChatNotification");

            Assert.True(await CreateHandler(false, socialId).Registration("token", "hub", "key"));
            Assert.False(NotificationHub.Templates.ContainsKey("ChatNotification"));

            var handler = CreateHandler(true, socialId);
            Assert.True(await handler.Registration("token", "hub", "key"));
            var template = NotificationHub.Templates["ChatNotification"];
            // The single tag is the upper-cased company guid, an underscore, the upper-cased
            // social id, and the suffix. With CompanyGuid "ab12" it starts "AB12_".
            Assert.Equal("AB12_" + socialId.ToString().ToUpper() + "_newchatmessage", Assert.Single(template.Tags));

            handler.Unregister("hub", "key");
            Assert.False(NotificationHub.Templates.ContainsKey("ChatNotification"));
        }
    }
}
