/*
 * Sends a like push and a request push to the Android social push handler and checks that only the
 * like becomes a notification. The database is set up beforehand, as on a device where the app has
 * already run. The like should appear on the channel named from the app identifier plus "_Social".
 * Its msg should be the title, its summary the text, and its id the extra on the content intent.
 * The private MainActivity subclass gives the handler a concrete activity type for that intent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using CyveTix.App.Droid.Helpers;
using CyveTix.DataSources;
using TorveDor.Social.Droid;
using Xunit;

namespace CyveTix.App.Droid.Tests
{
    /// <summary>
    /// Social pushes that arrive while the app is in the background.
    /// </summary>
    [Collection("Device")]
    public class SocialPushTests
    {
        private sealed class MainActivity : BaseActivity
        {
        }

        [Fact]
        public async Task SocialPushShowsANotificationThatOpensItsPost_OtherPushesShowNone()
        {
            // The app has run before: its database is there.
            await new SqlDataSource(new CoreSettings(new AndroidSettings()), new AndroidSQLite()).InitializeDatabase();
            var info = ApplicationInfoProxy.Create(("AppIdentifier", "synergy"), ("AppDisplayName", "Synergy"));
            var icons = new AndroidPushIcons(1, null);
            // The payload carries both postid and id. The assertion below expects the intent's id
            // extra to come from id ("p7"), not from postid.
            var like = new Dictionary<string, string> { { "type", "like" }, { "msg", "Anna likes your post" }, { "summary", "Social" }, { "postid", "p1" }, { "id", "p7" } };

            await AndroidSocialPushHandler.OnSocialPushReceivedAsync(info, icons, like, typeof(MainActivity));
            // A request-type push sent to the social handler. The test expects it to post nothing.
            await AndroidSocialPushHandler.OnSocialPushReceivedAsync(info, icons, new Dictionary<string, string> { { "type", "request" }, { "msg", "New request" } }, typeof(MainActivity));

            var manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            var shown = Assert.Single(manager.ActiveNotifications.Values, n => n.ChannelId == "synergy_Social");
            Assert.Equal("Anna likes your post", shown.ContentTitle);
            Assert.Equal("Social", shown.ContentText);
            Assert.Equal("p7", shown.ContentIntent.Intent.GetStringExtra("id"));
            Assert.DoesNotContain(manager.ActiveNotifications.Values, n => n.ContentTitle == "New request");
        }
    }
}
