/*
 * Feeds two background request pushes to the Android request push handler and checks the system
 * notifications it posts. The SQLite database is set up first and given request type 10 marked
 * Blocked, standing for a type switched off in push settings. The push with requesttype 10 should
 * post nothing. Type 99, which has no row, should post a notification on the channel named from
 * the app identifier plus "_Request". Its content intent should carry the request id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using CyveTix.App.Droid.Helpers;
using CyveTix.DataSources;
using CyveTix.DataSources.DatabaseModels;
using TorveDor.Request.Droid;
using Xunit;

namespace CyveTix.App.Droid.Tests
{
    /// <summary>
    /// Request pushes that arrive while the app is in the background.
    /// </summary>
    [Collection("Device")]
    public class RequestPushTests
    {
        /// <summary>
        /// Empty subclass, so there is a concrete BaseActivity type to give the handler as the
        /// activity the notification opens.
        /// </summary>
        private sealed class MainActivity : BaseActivity
        {
        }

        [Fact]
        public async Task RequestPushShowsANotificationThatOpensTheRequest_TypesSwitchedOffShowNone()
        {
            // The app has run before: its database holds the request types switched off in the push settings.
            var sql = new SqlDataSource(new CoreSettings(new AndroidSettings()), new AndroidSQLite());
            await sql.InitializeDatabase();
            await sql.Connection.InsertOrReplaceAsync(new DBRequestType { Type = 10, Description = "Leave", Blocked = true });
            var info = ApplicationInfoProxy.Create(("AppIdentifier", "synergy"), ("AppDisplayName", "Synergy"));
            var icons = new AndroidPushIcons(1, null);

            AndroidRequestPushHandler.OnPushReceived(info, icons, new Dictionary<string, string> { { "type", "request" }, { "msg", "Leave of Anna" }, { "id", "r1" }, { "requesttype", "10" } }, typeof(MainActivity));
            AndroidRequestPushHandler.OnPushReceived(info, icons, new Dictionary<string, string> { { "type", "request" }, { "msg", "Expense of Ben" }, { "id", "r2" }, { "requesttype", "99" } }, typeof(MainActivity));

            var manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            // Assert.Single requires exactly one notification on the request channel, so the
            // blocked push can't have posted there as well.
            var shown = Assert.Single(manager.ActiveNotifications.Values, n => n.ChannelId == "synergy_Request");
            Assert.Equal("Expense of Ben", shown.ContentText);
            Assert.Equal("r2", shown.ContentIntent.Intent.GetStringExtra("id"));
            Assert.DoesNotContain(manager.ActiveNotifications.Values, n => n.ContentText == "Leave of Anna");
        }
    }
}
