/*
 * Registers an Azure Notification Hubs template for new-request pushes on Android, and turns
 * incoming "request" payloads into shown and stored notifications. Registration runs the base
 * registration first, then sets a template named "newRequestNotification"; Unregister removes the
 * template under that same name. The static OnPushReceived and ShowAndSaveNotification check the
 * message type and a block check before calling NotificationService, which each of them
 * initialises with a new AndroidSQLite connection before saving.
 */
using System;

using Android.App;
using Android.Content;
using Android.Media;

using CyveTix.App.Droid;
using CyveTix.App.Droid.Helpers;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;

using static CyveTix.App.Droid.Helpers.IAndroidPushIcons;
using TorveDor.Request.DataSources;
using CyveTix.Synergy.Interfaces;
using System.Collections.Generic;
using CyveTix.App.Interfaces;
using CyveTix.Synergy.Models;
using CyveTix.DataSources;

namespace TorveDor.Request.Droid
{
    public class AndroidRequestPushHandler : RequestPushHandler
    {
        private IApplicationInfo _applicationInfo;


        public AndroidRequestPushHandler(IApplicationInfo applicationInfo, IRequestSettingsDataSource settingsDataSource, ISqlDataSource sqlDataSource) : base(applicationInfo, settingsDataSource, sqlDataSource)
        {
            _applicationInfo = applicationInfo;
        }

        public override async System.Threading.Tasks.Task<bool> Registration(object pushIdentifier, string hubPath, string hubSharedAccessKey)
        {
           await base.Registration(pushIdentifier, hubPath, hubSharedAccessKey);
            try
            {
                WindowsAzure.Messaging.NotificationHubs.InstallationTemplate template = new WindowsAzure.Messaging.NotificationHubs.InstallationTemplate();
                // Notification Hubs fills each $(...) placeholder from the properties of a send,
                // so the payload arrives with the data keys msg, id, type and requesttype.
                template.Body = "{ \"data\": { \"msg\" : \"$(alertProperty)\",   \"id\" :  \"$(id)\", \"type\" : \"$(type)\", \"requesttype\" : \"$(requesttype)\"  }}";
                // With UserId "ab" and CompanyId "cd" the tag is "AB_CD_newrequest"; both parts
                // are uppercased.
                template.AddTag(UserId.ToUpper() + "_" + CompanyId.ToUpper() + "_newrequest");

                WindowsAzure.Messaging.NotificationHubs.NotificationHub.SetTemplate("newRequestNotification", template);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                // Rethrowing means the method returns true only when the template was set.
                throw;
            }
            return true;
          
        }

        public static void OnPushReceived(IApplicationInfo applicationInfo, IAndroidPushIcons pushIcons, IDictionary<string, string> message, Type activityType)
        {
            ISQLite db = new AndroidSQLite();

            // Blocked pushes return here, before any notification is shown or saved.
            if (IsPushBlocked(message, db))
                return;

            // All five conditions must hold, so an empty or missing msg, another type, or the
            // request-notification setting being off shows nothing.
            if (message.ContainsKey("type")
              && "request".Equals(message["type"], StringComparison.OrdinalIgnoreCase)
              && new RequestSettingsDataSource(new AndroidSettings()).RequestNotificationsEnabled
              && message.ContainsKey("msg")
              && !string.IsNullOrEmpty(message["msg"])
            )
            {
                string clickActionText = message["msg"];
                // An AppIdentifier of "com.x" gives the channel id "com.x_Request".
                string channelId = $"{applicationInfo.AppIdentifier}_Request";
                string channelDescription = $"{applicationInfo.AppDisplayName} Requests";
                PushHelper.SendNotification("New Request", clickActionText, message, pushIcons, channelId, channelDescription, activityType);
                NotificationService.Init(new AndroidSQLite());
                NotificationService.SaveNotificationToDB(clickActionText, "New Request", message["type"], message["id"]);
            }
        }

        public static void ShowAndSaveNotification(IDictionary<string, string> message)
        {
            // Unlike OnPushReceived, this path does not check the notification setting or whether
            // msg is present.
            if (message.ContainsKey("type") && "request".Equals(message["type"], StringComparison.OrdinalIgnoreCase)
                && !IsPushBlocked(message, new AndroidSQLite()))
            {
                NotificationService.Init(new AndroidSQLite());
                NotificationService.ShowAndSaveNotification(message["msg"], "New Request", message["type"], message["id"]);
            }
        }

        public override void Unregister(string hubPath, string hubSharedAccessKey)
        {
            WindowsAzure.Messaging.NotificationHubs.NotificationHub.RemoveTemplate("newRequestNotification");

        }
    }
}
