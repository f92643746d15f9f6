/*
 * Handles chat push notifications on Android: it registers a hub template tagged with the company
 * and social identity, turns an incoming chat push into a startup navigation to a chat card, and
 * shows and stores received chat messages. Registration goes ahead only when both the user setting
 * and the server flag allow chat push, and then calls RegisterNewChat, which sets the
 * "ChatNotification" template that Unregister later removes by the same name. The static handlers
 * read the raw message dictionary, take the post id from "postid" or else "id", and pass it to
 * NotificationService after initialising it with an SQLite store.
 */
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels.Chat;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics;
using CyveTix.App.Droid;
using CyveTix.App.Droid.Helpers;
using CyveTix.App.Helpers;
using CyveTix.App.Models.Chat;
using CyveTix.Helpers;
using WindowsAzure.Messaging.NotificationHubs;
using Application = Android.App.Application;
using Type = System.Type;

namespace CyveTix.Synergy.Android
{
    public class AndroidChatPushHandler : ChatPushHandler
    {
        public AndroidChatPushHandler(IApplicationInfo applicationInfo, IChatSettingsDataSource chatsettingsDataSource)
            : base(applicationInfo, chatsettingsDataSource)
        {
        }

        /// <summary>
        /// Both parameters are unused, and removal works by template name alone, so that name must
        /// match the one set in RegisterNewChat.
        /// </summary>
        public override void Unregister(string hubPath, string hubSharedAccessKey)
        {
            NotificationHub.RemoveTemplate("ChatNotification");
        }

        /// <summary>
        /// Only pushes whose "type" is "chat" yield navigation, carrying a ChatRoom whose Id is
        /// parsed as a Guid from "postid"; any other type returns null, so there is no navigation
        /// target.
        /// </summary>
        public override StartupNavigation ProcessPush(object pushData)
        {
            Dictionary<string, string> data = pushData as Dictionary<string, string>;
            if (data.ContainsKey("type") && data["type"] == "chat")
            {
                ChatRoom chatroom = new ChatRoom()
                {
                    Id = new Guid(data["postid"])
                };

                return new StartupNavigation(typeof(IChatCardViewModel), chatroom);
            }


            return null;
        }

        public override async Task<bool> Registration(object pushIdentifier, string hubPath, string hubSharedAccessKey)
        {
            // When either flag is off, nothing is registered and true is still returned, so false
            // means only that an exception was caught.
            if (ChatSettingsDataSource.ChatNotificationsEnabled && _applicationInfo.ServerInfo.ChatPushEnabled)
            {
                try
                {
                    // The company id is upper-cased here and again in the tag, so its casing never
                    // changes the tag.
                    string companyId = _applicationInfo.ServerInfo.CompanyGuid.ToUpperInvariant();
                    string socialId = _applicationInfo.UserInfo.SocialIdentity.ToString();

                    // Registration is skipped, and true is still returned, when there is no push
                    // identifier or either id is blank; the identifier itself is not passed on.
                    if (pushIdentifier != null && !string.IsNullOrWhiteSpace(socialId) && !string.IsNullOrWhiteSpace(companyId))
                    {
                        RegisterNewChat(companyId, socialId);
                    }
                }
                catch (Exception e)
                {
                    AnalyticsCore.SendException(e, nameof(AndroidChatPushHandler), nameof(Registration));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// As a static method it builds its own ChatSettingsDataSource, so it reads the stored user
        /// setting rather than an injected instance.
        /// </summary>
        public static async void OnChatPushReceived(IApplicationInfo applicationInfo, IAndroidPushIcons pushIcons, IDictionary<string, string> message, Type activityType)
        {
            ChatSettingsDataSource chatSettings = new ChatSettingsDataSource(new AndroidSettings());

            if (message.ContainsKey("type") && message["type"] == "chat" && chatSettings.ChatNotificationsEnabled && message.ContainsKey("msg"))
            {
                Bitmap bitmap = null;

                if (message.ContainsKey("creatorusername") && !String.IsNullOrEmpty(message["creatorusername"]))
                {
                    // The value is parsed as an integer employee id to load the sender's image; if
                    // no bytes come back, the notification gets a null large icon.
                    byte[] imageBytes = await CoreImageLoader.LoadEmployeeImageBytesAsync(Int32.Parse(message["creatorusername"]));

                    if (imageBytes != null)
                    {
                        bitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                    }
                }

                IAndroidPushIcons icons = new AndroidPushIcons(pushIcons.SmallIcon, bitmap);

                string msg = message["msg"];
                string summary = string.Empty;

                if (message.ContainsKey("summary"))
                {
                    summary = message["summary"];
                }

                // The channel is derived from the app, so identifier "abc" and name "Foo" give
                // channel "abc_Chat" named "Foo Chat".
                string chanId = applicationInfo.AppIdentifier + "_Chat";
                string chanName = applicationInfo.AppDisplayName + " Chat";
                PushHelper.SendNotification(msg, summary, message, icons, chanId, chanName, activityType);

                // The id is taken from "postid" if present, else from "id", else left empty.
                string postId = "";
                if (message.ContainsKey("postid"))
                {
                    postId = message["postid"];
                }
                else if (message.ContainsKey("id"))
                {
                    postId = message["id"];
                }

                string type = "";
                if (message.ContainsKey("type"))
                {
                    type = message["type"];
                }

                // Init is called with a new AndroidSQLite before every save.
                NotificationService.Init(new AndroidSQLite());
                await NotificationService.SaveNotificationToDB(msg, summary, type, postId);
            }
        }

        /// <summary>
        /// Unlike OnChatPushReceived, this ignores the user's notification setting and reads
        /// "summary" directly, so that key must be present.
        /// </summary>
        public static void ShowAndSaveNotification(IDictionary<string, string> message)
        {
            if (message.ContainsKey("type") && message["type"] == "chat" && message.ContainsKey("msg"))
            {
                string summary = message["summary"];
                string type = message["type"];
                string msg = message["msg"];
                string postId = string.Empty;
                if (message.ContainsKey("postid"))
                {
                    postId = message["postid"];
                }
                else if (message.ContainsKey("id"))
                {
                    postId = message["id"];
                }
                NotificationService.Init(new AndroidSQLite());
                NotificationService.ShowAndSaveNotification(msg, summary, type, postId);
            }
        }


        private void RegisterNewChat(string companyId, string socialId)
        {
            // The hub fills each $(name) placeholder from the sender's properties, and the
            // resulting data keys are the ones read by OnChatPushReceived and ProcessPush.
            InstallationTemplate template = new InstallationTemplate();
            template.Body = "{ \"data\": {\"msg\": \"$(alertProperty)\",\"type\":\"$(type)\",\"postid\":\"$(postid)\",\"creatorid\":\"$(creatorid)\",\"creatorusername\":\"$(creatorusername)\",\"creatorfullname\":\"$(creatorfullname)\",\"creatorsocialtype\":\"$(creatorsocialtype)\",\"summary\":\"$(summary)\" }}";
            // Company "ab" with social id "7" gives the tag "AB_7_newchatmessage", so this device
            // gets only pushes sent to its own user in its own company.
            template.AddTag(companyId.ToUpper() + "_" + socialId.ToUpper() + "_newchatmessage");
            NotificationHub.SetTemplate("ChatNotification", template);
            AnalyticsCore.SendEvent("Push", "ChatPushRegistered");
        }

    }
}
