/*
 * Tests the push filter IsPushBlocked through a subclass that exposes it, with TempSQLite giving
 * each test its own database folder. The filter reads the message's "type" and "postid" keys and
 * the device database, where it remembers announced posts and finds the kinds switched off. One
 * test shows that a second push for the same post is blocked whatever its kind. Another shows that
 * kinds outside the timeline set, and a missing type, are blocked. The last shows that a Blocked
 * row in DBSocialPushType stops that kind only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using SQLite;
using Xunit;

namespace TorveDor.Social.Tests
{
    /// <summary>
    /// The device's database folder: one temporary folder per test.
    /// </summary>
    public class TempSQLite : ISQLite
    {
        /// <summary>
        /// A new Guid per instance keeps each test's remembered posts and settings apart from the
        /// others.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "social-push-" + Guid.NewGuid().ToString("N"));

        public TempSQLite()
        {
            Directory.CreateDirectory(Folder);
        }

        public SQLiteAsyncConnection GetAsyncConnection(string fileName) => new SQLiteAsyncConnection(Path.Combine(Folder, fileName));

        public bool DatabaseExists(string fileName) => File.Exists(Path.Combine(Folder, fileName));

        public void DropDataBase(string fileName) => File.Delete(Path.Combine(Folder, fileName));
    }

    /// <summary>
    /// Which timeline pushes reach the user: known kinds only, no repeat of a post within a
    /// minute, and none of the kinds switched off in the push settings.
    /// </summary>
    [Collection("Device database")]
    public class SocialPushHandlerTests
    {
        private sealed class Handler : SocialPushHandler
        {
            /// <summary>
            /// The base gets nulls because only the static IsPushBlocked is used; the private
            /// constructor means no instance is ever made.
            /// </summary>
            private Handler() : base(null, null, null, null)
            {
            }

            public static bool Blocked(IDictionary<string, string> message, ISQLite sql) => IsPushBlocked(message, sql);
        }

        private static Dictionary<string, string> Push(string type, string postId = null)
        {
            var message = new Dictionary<string, string> { { "type", type } };
            if (postId != null)
            {
                message["postid"] = postId;
            }

            return message;
        }

        [Fact]
        public void APostIsAnnouncedOnceAMinute()
        {
            var sql = new TempSQLite();
            var postId = Guid.NewGuid().ToString();

            Assert.False(Handler.Blocked(Push("newpost", postId), sql));
            // Same post id with a different kind is still blocked, so the memory goes by post id.
            Assert.True(Handler.Blocked(Push("reply", postId), sql));
            Assert.False(Handler.Blocked(Push("reply", Guid.NewGuid().ToString()), sql));
        }

        [Fact]
        public void PushesThatAreNoTimelineKindAreDropped()
        {
            var sql = new TempSQLite();

            Assert.True(Handler.Blocked(Push("newchatmessage"), sql));
            // A message without a "type" key is blocked.
            Assert.True(Handler.Blocked(new Dictionary<string, string> { { "postid", "1" } }, sql));
            Assert.False(Handler.Blocked(Push("commentliked"), sql));
        }

        [Fact]
        public void AKindSwitchedOffInTheSettingsIsDropped()
        {
            var sql = new TempSQLite();
            // The row is written to "Synergy.db" in the folder through a synchronous connection,
            // and that connection is closed before the handler reads the file through TempSQLite.
            var connection = new SQLiteConnection(Path.Combine(sql.Folder, "Synergy.db"));
            connection.CreateTable<DBSocialPushType>();
            connection.Insert(new DBSocialPushType { ID = 3, Type = "like", Description = "Someone liked your post", Blocked = true });
            connection.Close();

            Assert.True(Handler.Blocked(Push("like", Guid.NewGuid().ToString()), sql));
            // Poll has no row in the table, so it passes.
            Assert.False(Handler.Blocked(Push("poll", Guid.NewGuid().ToString()), sql));
        }
    }
}
