/*
 * Connects the app's social features to Azure Notification Hubs on Android and turns incoming
 * social pushes into system notifications. Registration installs two hub templates, one for
 * new-post pushes and one for social activity pushes. Each template is tagged for the common feed,
 * for the user's social id and for every social group, and Unregister removes both by the same
 * names. Incoming payloads go through OnSocialPushReceivedAsync, which filters them, may fetch the
 * post to use its first photo as the large icon, shows the notification and saves it. The
 * constructor stores the repository in a static field so that the static receive path can reach
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Runtime;
using CyveTix;
using CyveTix.App.Droid;
using CyveTix.App.Droid.Helpers;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.DataSources;
using TorveDor.Social.Repositories;
using WindowsAzure.Messaging.NotificationHubs;
using CyveTix.DataSources.Interfaces;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using TorveDor.Social.Models;
using Xamarin.Forms;

namespace TorveDor.Social.Droid
{
    public class AndroidSocialPushHandler : SocialPushHandler
    {
        /// <summary>
        /// Static so that the static receive methods can use it. It stays null until an instance is
        /// constructed, and each new instance replaces it. While it is null, incoming post and news
        /// pushes skip the photo lookup.
        /// </summary>
        private static ISocialRepository _socialRepository;

        public AndroidSocialPushHandler(IApplicationInfo applicationInfo, ISocialRepository socialRepository, ISqlDataSource sqlDataSource, ISocialSettingsDataSource socialDataSource) : base(applicationInfo, socialRepository, sqlDataSource, socialDataSource)
        {
            _socialRepository = socialRepository;
        }

        /// <summary>
        /// Removes both templates by the names RegisterNewPost and RegisterSocialPush give them;
        /// the hub path and key arguments are not used here.
        /// </summary>
        public override void Unregister(string hubPath, string hubSharedAccessKey)
        {
            NotificationHub.RemoveTemplate("newPostNotification");
            NotificationHub.RemoveTemplate("newSocialNotification");
        }

        public override async Task<bool> Registration(object pushIdentifier, string hubPath, string hubSharedAccessKey)
        {
            // The base registration is awaited before the check below reads
            // IsNotificationsEnabled, SocialId and CompanyId.
            await base.Registration(pushIdentifier, hubPath, hubSharedAccessKey);

            // Templates are installed only when notifications are on both locally and on the
            // server, a push identifier exists and both ids are non-blank, because those ids form
            // every tag.
            if (IsNotificationsEnabled && ApplicationInfo.ServerInfo.SocialPushEnabled && pushIdentifier != null && !String.IsNullOrWhiteSpace(SocialId) && !String.IsNullOrWhiteSpace(CompanyId))
            {
                // Each template has its own try block, so a failure in one is reported and does
                // not stop the other.
                try
                {
                    RegisterNewPost();
                }
                catch (Exception ex)
                {
                    AnalyticsCore.SendException(ex, "AndroidSocialPushHandler", "Register_NewPost");
                }

                try
                {
                    RegisterSocialPush();
                }
                catch (Exception ex)
                {
                    AnalyticsCore.SendException(ex, "AndroidSocialPushHandler", "Register_SocialPush");
                }
            }

            // Returns true whether or not the templates were installed, including when a try block
            // above caught an exception.
            return true;
        }

        /// <summary>
        /// Callers may await it (the Synergy notification listener does) or start it and go on; an
        /// exception thrown outside the try blocks ends up in the returned task.
        /// </summary>
        public static async Task OnSocialPushReceivedAsync(IApplicationInfo applicationInfo, IAndroidPushIcons pushIcons, IDictionary<string, string> message, Type activityType)
        {
            var blocked = IsPushBlocked(message, new AndroidSQLite());

            // The type filter is a substring test: a type passes if it contains any entry of
            // socialpushTypes. Unlike ShowAndSaveNotification, this path also requires the user's
            // social notification setting.
            if (message.ContainsKey("type") && socialpushTypes.Any(message["type"].Contains) && new SocialSettingsDataSource(new AndroidSettings()).SocialNotificationsEnabled && !blocked && message.ContainsKey("msg"))
            {
                var msg = message["msg"];
                var summary = string.Empty;

                if (message.ContainsKey("summary"))
                {
                    summary = message["summary"];
                }

                // Social pushes go to their own channel; for example, AppIdentifier "app" gives
                // the channel "app_Social".
                var channel = applicationInfo.AppIdentifier + "_Social";
                var channelDesc = applicationInfo.AppDisplayName + " Social";
                string postId = "";

                if (message.ContainsKey("postid"))
                {
                    postId = message["postid"];
                }

                // "id" wins over "postid" when both are present. Social-activity pushes carry the
                // post id as "id" (see RegisterSocialPush), and new-post pushes carry it as
                // "postid".
                if (message.ContainsKey("id"))
                {
                    postId = message["id"];
                }
                // Must run before the NotificationService save below.
                NotificationService.Init(new AndroidSQLite());
                // Only pushes whose type starts with "post" or is exactly "news" try to attach a
                // photo, and only when a repository has been stored.
                if (_socialRepository != null && (message["type"].StartsWith("post")|| message["type"] == "news"))
                {
                    try
                    {
                        var post = await _socialRepository.GetPostById(postId);
                        // Only the first attached object and its first item are checked; anything
                        // other than a SocialAttachedPhoto leaves the default icons.
                        var attachedArray = post.AttachedObjects.FirstOrDefault();
                        var attachedPhoto = attachedArray?.Items.FirstOrDefault() as SocialAttachedPhoto;
                        if (attachedPhoto != null)
                        {
                            var src = attachedPhoto.src;
                            // The photo path is prefixed with "/docs/", and the notification is
                            // posted only once the loader callback fires; if the callback returns no
                            // image, the notification is shown without the photo.
                            CoreImageLoader.LoadImageAsBytes("/docs/" + src, (image, isLarge) =>
                            {
                                Device.BeginInvokeOnMainThread(()=>
                                {
                                    if (image != null && image.Length > 0)
                                    {
                                        var bitmap = BitmapFactory.DecodeByteArray(image, 0,
                                            image.Length);
                                        // Keeps the existing small icon and swaps in the decoded
                                        // photo as the large icon.
                                        pushIcons = new AndroidPushIcons(pushIcons.SmallIcon, bitmap);
                                        PushHelper.SendNotification(msg, summary, message, pushIcons, channel, channelDesc, activityType);
                                    }
                                    else
                                    {
                                        PushHelper.SendNotification(msg, summary, message, pushIcons, channel, channelDesc, activityType);
                                    }
                                });
                            });
                        }
                        else
                        {
                            PushHelper.SendNotification(msg, summary, message, pushIcons, channel, channelDesc, activityType);
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure while fetching the post or reading its attachments still
                        // shows the notification, with the default icons.
                        PushHelper.SendNotification(msg, summary, message, pushIcons, channel, channelDesc, activityType);
                    }
                    // The save is awaited here in every case, without waiting for the image
                    // callback that posts the photo notification.
                    await NotificationService.SaveNotificationToDB(msg, summary, message["type"], postId);
                }
                else
                {
                    PushHelper.SendNotification(msg, summary, message, pushIcons, channel, channelDesc, activityType);
                    await NotificationService.SaveNotificationToDB(msg, summary, message["type"], postId);
                }
            }
        }

        /// <summary>
        /// Synchronous variant that applies the same block and type filters but skips the social
        /// settings check, then leaves both display and storage to NotificationService.
        /// </summary>
        public static void ShowAndSaveNotification(IDictionary<string, string> message)
        {
            var blocked = IsPushBlocked(message, new AndroidSQLite());

            if (message.ContainsKey("type") && socialpushTypes.Any(message["type"].Contains) && !blocked && message.ContainsKey("msg"))
            {
                string type = "";
                string summary = "";
                string msg = "";
                string postid = "";
                if (message.ContainsKey("summary"))
                {
                    summary = message["summary"];
                }

                if (message.ContainsKey("type"))
                {
                    type = message["type"];
                }

                if (message.ContainsKey("msg"))
                {
                    msg = message["msg"];
                }

                if (message.ContainsKey("postid"))
                {
                    postid = message["postid"];
                }
                // Missing keys leave empty strings; as in OnSocialPushReceivedAsync, "id"
                // overrides "postid".
                if (message.ContainsKey("id"))
                {
                    postid = message["id"];
                }

                NotificationService.Init(new AndroidSQLite());
                NotificationService.ShowAndSaveNotification(msg, summary, type, postid);
            }
        }

        private void RegisterNewPost()
        {
            var newTemplate = new InstallationTemplate();
            // The hub fills each $(...) placeholder from the sender's properties. The alert text
            // lands in "msg" and the post id in "postid", the keys the receive methods read.
            newTemplate.Body = "{ \"data\": { \"msg\" : \"$(alertProperty)\", \"postid\" :  \"$(postid)\", \"type\" : \"$(type)\", \"creator\" : \"$(creator)\", \"creatorid\" : \"$(creatorid)\", \"groupname\" : \"$(groupname)\", \"groupid\" : \"$(groupid)\", \"summary\" : \"$(summary)\"  }}";
            newTemplate.AddTag(CompanyId.ToUpper() + "_" + "00000000-0000-0000-0000-000000000001" + "_newpost"); // Common feed
            // Tags join CompanyId, an id and a suffix with underscores, with both ids uppercased:
            // CompanyId "ab" and SocialId "c1" give "AB_C1_newpost".
            newTemplate.AddTag(CompanyId.ToUpper() + "_" + SocialId.ToUpper() + "_newpost");
            // Adds one tag per entry in SocialGroups, in the same format.
            newTemplate.AddTags(SocialGroups.Select(socialGroup => CompanyId.ToUpper() + "_" + socialGroup.ToUpper() + "_newpost").ToList()); // Group list
            NotificationHub.SetTemplate("newPostNotification", newTemplate);
            AnalyticsCore.SendEvent("Push", "PostPushRegistered");
        }

        private void RegisterSocialPush()
        {
            var socialTemplate = new InstallationTemplate();
            // Same structure as the new-post template but with a wider payload; the post id goes
            // out under "id", not "postid".
            socialTemplate.Body = "{ \"data\":{\"msg\":\"$(alertProperty)\",\"type\":\"$(type)\",\"id\":\"$(postid)\",\"creatorusername\":\"$(creatorusername)\",\"creatorid\":\"$(creatorid)\",\"creatorfullname\":\"$(creatorfullname)\",\"creatorsocialtype\":\"$(creatorsocialtype)\",\"likedbyusername\":\"$(likedbyusername)\",\"likedbyid\":\"$(likedbyid)\",\"likedbyfullname\":\"$(likedbyfullname)\",\"commentedbyusername\":\"$(commentedbyusername)\",\"commentedbyid\":\"$(commentedbyid)\",\"commentedbyfullname\":\"$(commentedbyfullname)\",\"commentedbysocialtype\":\"$(commentedbysocialtype)\",\"repliedbyusername\":\"$(repliedbyusername)\",\"repliedbyid\":\"$(repliedbyid)\",\"repliedbyfullname\":\"$(repliedbyfullname)\",\"repliedbysocialtype\":\"$(repliedbysocialtype)\",\"commenttext\":\"$(commenttext)\",\"datecreated\":\"$(datecreated)\",\"summary\":\"$(summary)\"}}";
            // Receive social notification
            socialTemplate.AddTag(CompanyId.ToUpper() + "_" + "00000000-0000-0000-0000-000000000001" + "_newsocial"); // Common feed
            // Uses the same tag format as RegisterNewPost with the suffix "_newsocial", so the two
            // templates subscribe to separate tag sets.
            socialTemplate.AddTag(CompanyId.ToUpper() + "_" + SocialId.ToUpper() + "_newsocial");
            socialTemplate.AddTags(SocialGroups.Select(socialGroup => CompanyId.ToUpper() + "_" + socialGroup.ToUpper() + "_newsocial").ToList()); // Group list

            NotificationHub.SetTemplate("newSocialNotification", socialTemplate);
            AnalyticsCore.SendEvent("Push", "SocialNotificationRegistered");
        }
    }
}
