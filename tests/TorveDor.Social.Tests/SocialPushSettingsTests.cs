/*
 * Tests the push settings screen and the module reset against TempSqlDataSource, a temporary
 * database file with the four social tables created up front. DBSocialPushType holds rows only for
 * kinds that are switched off. The screen reads those rows to set each switch and inserts or
 * deletes rows as switches change. SocialSettings keeps the master switch and the timeline filter
 * in memory. Until waits for a condition because the screen loads and saves in the background.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Controls.ViewModels;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using DryIoc;
using SQLite;
using TorveDor.Social.DataSources;
using TorveDor.Social.ViewModels;
using Xunit;

namespace TorveDor.Social.Tests
{
    /// <summary>
    /// The app's database, in a temporary file.
    /// </summary>
    public class TempSqlDataSource : ISqlDataSource
    {
        public TempSqlDataSource()
        {
            // Each instance gets its own file name. The tables are created on the synchronous
            // connection so they exist before a test inserts into them.
            Connection = new SQLiteAsyncConnection(Path.Combine(Path.GetTempPath(), "social-" + Guid.NewGuid().ToString("N") + ".db"));
            Connection.GetConnection().CreateTable<DBSocialPushType>();
            Connection.GetConnection().CreateTable<DbSocialMutedGroup>();
            Connection.GetConnection().CreateTable<DbSocialRecentReceiverEmployee>();
            Connection.GetConnection().CreateTable<DbSocialRecentReceiverGroup>();
        }

        public SQLiteAsyncConnection Connection { get; }

        /// <summary>
        /// Nothing to do here, since the constructor has already built the schema.
        /// </summary>
        public Task InitializeDatabase() => Task.CompletedTask;

        public Task ResetDatabase() => Task.CompletedTask;

        public void CloseConnection()
        {
        }
    }

    public class SocialSettings : ISocialSettingsDataSource
    {
        public FilterSettings TimelineFilterOption { get; set; }

        public bool SocialNotificationsEnabled { get; set; } = true;
    }

    /// <summary>
    /// The social push settings screen and the module's reset of what it keeps on the device.
    /// </summary>
    [Collection("Device database")]
    public class SocialPushSettingsTests
    {
        /// <summary>
        /// Checks up to 100 times, 20 ms apart, then asserts once more, so a timeout fails with the
        /// condition still false.
        /// </summary>
        private static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(20);
            }

            Assert.True(condition());
        }

        [Fact]
        public async Task KindsSwitchedOffStayOffAndSwitchingOneOnRemovesItsBlock()
        {
            Phone.Start();
            var sql = new TempSqlDataSource();
            // The row for like exists before the screen opens, so that kind should start switched
            // off.
            await sql.Connection.InsertAsync(new DBSocialPushType { ID = 3, Type = "like", Blocked = true });
            var settings = new SocialSettings();
            var viewModel = new SocialPushSettingsViewModel(FakeApplicationInfo.Create(262), sql, settings);

            viewModel.Attach(null);
            await Until(() => viewModel.SocialTypeList != null);

            // One group of 18 kinds, each switched on unless it has a row.
            var cells = viewModel.SocialTypeList.Single().ToList();
            Assert.Equal(18, cells.Count);
            Assert.False(cells.Single(c => c.Item.Type == "like").IsPushEnabled);
            Assert.True(cells.Single(c => c.Item.Type == "reply").IsPushEnabled);

            // Switching like on deletes its row and switching poll off inserts one. The wait ends
            // when the table holds exactly one row, for poll.
            cells.Single(c => c.Item.Type == "like").IsPushEnabled = true;
            cells.Single(c => c.Item.Type == "poll").IsPushEnabled = false;
            await Until(() => sql.Connection.Table<DBSocialPushType>().ToListAsync().Result.Select(r => r.Type).SequenceEqual(new[] { "poll" }));

            // The master switch is written straight to the settings, with no wait needed.
            viewModel.IsPushEnabled = false;
            Assert.False(settings.SocialNotificationsEnabled);
        }

        [Fact]
        public async Task ResettingTheModuleEmptiesWhatItKeptOnTheDevice()
        {
            var sql = new TempSqlDataSource();
            await sql.Connection.InsertAsync(new DBSocialPushType { ID = 3, Type = "like", Blocked = true });
            await sql.Connection.InsertAsync(new DbSocialMutedGroup { Id = Guid.NewGuid() });
            // ResetDatabase takes the data source from the container, so it is registered first.
            // The counts are read right after the call, so the test depends on the tables being
            // empty by the time it returns.
            IoC.Container = new Container();
            IoC.Container.RegisterInstance<ISqlDataSource>(sql);

            SocialModule.ResetDatabase();

            Assert.Equal(0, await sql.Connection.Table<DBSocialPushType>().CountAsync());
            Assert.Equal(0, await sql.Connection.Table<DbSocialMutedGroup>().CountAsync());
        }
    }
}
