/*
 * Handles social push notifications for the timeline. Registration gathers the user's social
 * identity, the company id and the ids of subscribed, unmuted groups into protected fields that
 * derived handlers can read. The static IsPushBlocked decides whether an incoming message is
 * suppressed: it drops a repeat of the same post within a minute and honours per-type opt-outs
 * stored on the device. ProcessPush and NavigateFromBanner turn a matching message into navigation
 * to the post card. Every type check is a substring match against one shared list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.Constants;
using TorveDor.Social.DataSources;
using TorveDor.Social.Repositories;
using TorveDor.Social.Settings;
using TorveDor.Social.ViewModels;
using Xamarin.Forms;

namespace TorveDor.Social
{
    public class SocialPushHandler : IPushHandler
    {
        protected readonly IApplicationInfo ApplicationInfo;
        private readonly ISocialRepository _socialRepository;
        private readonly ISqlDataSource _sqlDataSource;
        private readonly ISocialSettingsDataSource _socialSettings;
        protected string SocialId;
        protected string CompanyId;
        protected List<string> SocialGroups;
        protected bool Blocked;
        /// <summary>
        /// Static, so every handler instance and every caller of IsPushBlocked shares one lock over
        /// the duplicate log and the database lookup.
        /// </summary>
        private static readonly object SherLock = new object();

        private class PushLog
        {
            public DateTime PushDateTime { get; set; }
            public string PostId { get; set; }
        }

        /// <summary>
        /// Records which post ids have passed the filter and when, across all instances, so a
        /// second push for the same post can be recognised.
        /// </summary>
        private static readonly List<PushLog> _pushLog = new List<PushLog>();

        /// <summary>
        /// Matching uses type.Contains, so a message type passes if any entry is a substring of it.
        /// For example, any type containing "post" passes, which covers all the "postwith" entries
        /// as well.
        /// </summary>
        protected static string[] socialpushTypes = new[] { "post", "reply", "like", "commentliked", "commentreplied",
            "commentinconversation", "commentingrouppost", "postwithattachment", "postwithdocument",
            "news", "poll", "postwithaccount", "postwithproject", "postwithemployee", "postwithitem", "postwithrequest", "postwithopportunity", "postwithworkspace" };

        public SocialPushHandler(IApplicationInfo applicationInfo, ISocialRepository socialRepository, ISqlDataSource sqlDataSource, ISocialSettingsDataSource socialSettings)
        {
            _socialSettings = socialSettings;
            ApplicationInfo = applicationInfo;
            _socialRepository = socialRepository;
            _sqlDataSource = sqlDataSource;
        }

        public bool IsNotificationsEnabled => _socialSettings.SocialNotificationsEnabled;

        public string NotificationsTitle => Translator.Translate("42826", "Timeline");

        /// <summary>
        /// Push is reported as enabled only when the server version is 260 or higher.
        /// </summary>
        public bool IsPushEnabled => ApplicationInfo.ServerInfo.ServerVersion >= 260;

        public bool IsAdvancedPushEnabled => true;

        public Stream Icon => SvgIconLoader.GetStream(typeof(SocialIcons), SocialIcons.TimeLine);

        public Type SettingsViewModelType => typeof(ISocialPushSettingsViewModel);

        public bool ShowAsToggleInSettings => false;

        public string Name => "Social";

        /// <summary>
        /// The fields are rebuilt only while notifications are enabled. In every case the method
        /// returns true, including when it skips work or an exception is caught.
        /// </summary>
        public virtual async Task<bool> Registration(object pushIdentifier, string hubPath, string hubSharedAccessKey)
        {
            if (IsNotificationsEnabled)
            {
                SocialId = string.Empty;
                SocialGroups = new List<string>();

                int resId = 0;

                if (ApplicationInfo?.UserInfo != null)
                {
                    resId = ApplicationInfo.UserInfo.ResourceId;
                }

                if (ApplicationInfo?.ServerInfo != null)
                {
                    CompanyId = ApplicationInfo.ServerInfo.CompanyGuid.ToUpperInvariant();
                }

                // Group collection needs both a non-blank company id and a non-zero resource id.
                // Otherwise SocialId stays empty and SocialGroups stays an empty list.
                if (!string.IsNullOrWhiteSpace(CompanyId) && resId != 0)
                {
                    try
                    {
                        Guid? guid = ApplicationInfo.UserInfo.SocialIdentity;
                        // A nullable Guid with no value turns into an empty string here.
                        SocialId = guid.ToString();

                        List<Models.SocialGroup> groups = await _socialRepository.GetSubscribedGroupsForUser();

                        foreach (var grp in groups)
                        {
                            // A subscribed group is left out when a DbSocialMutedGroup row has its
                            // identifier. For example, with groups A and B subscribed and B muted,
                            // SocialGroups ends up holding only A.
                            if (await _sqlDataSource.Connection
                                .Table<DbSocialMutedGroup>()
                                .FirstOrDefaultAsync(x => x.Id.Equals(grp.Identifier)) == null)
                            {
                                SocialGroups.Add(grp.Identifier.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // ignored
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true (suppress) unless the message has a "type" matching the shared list. A
        /// matching type passes unless the same post id was seen recently or a stored opt-out row
        /// has exactly this type.
        /// </summary>
        protected static bool IsPushBlocked(IDictionary<string, string> message, ISQLite sql)
        {
            bool blocked = true;

            lock (SherLock)
            {
                if (message.ContainsKey("type"))
                {
                    var type = message["type"];

                    if (socialpushTypes.Any(type.Contains))
                    {
                        int timeout;
                        var postId = "";
                        if (message.ContainsKey("postid"))
                        {
                            // A post id is treated as a duplicate within 60 seconds. A push for
                            // post P at 0s is logged and passes; another for P at 30s finds that
                            // entry and returns true; one at 90s finds nothing newer than 60s, so
                            // it is logged again and passes.
                            timeout = 60;
                            postId = message["postid"];

                            var hasPush = _pushLog.FirstOrDefault(x => x.PostId.Equals(postId) && x.PushDateTime >= DateTime.Now.AddSeconds(timeout * -1));
                            // Pruning runs only after the log grows past 50 entries, and then
                            // removes only entries older than the 60-second window. The lookup
                            // above has already run, so pruning never changes the current result.
                            if (_pushLog.Count > 50)
                            {
                                _pushLog.RemoveAll(x => x.PushDateTime < DateTime.Now.AddSeconds(timeout * -1));
                            }

                            if (hasPush != null)
                            {
                                return true;
                            }

                            _pushLog.Add(new PushLog { PostId = postId, PushDateTime = DateTime.Now });
                        }

                        blocked = false;

                        // The opt-out check opens the database by file name rather than through
                        // the injected data source, which lets this static method run on its own.
                        // When the file or connection is absent, the message passes.
                        if (sql.DatabaseExists("Synergy.db"))
                        {
                            var conn = sql.GetAsyncConnection("Synergy.db");

                            if (conn != null)
                            {
                                try
                                {
                                    // A row in DBSocialPushType for this calvetro type means the
                                    // user turned that type off.
                                    var result = conn.GetConnection().Find<DBSocialPushType>(item => item.Type.Equals(type));
                                    if (result != null)
                                    {
                                        blocked = true;
                                    }

                                    // The connection is closed and disposed, and the async pool is
                                    // reset after each lookup, so no pooled connection stays open
                                    // between pushes.
                                    conn.GetConnection().Close();
                                    conn.GetConnection().Dispose();
                                    SQLite.SQLiteAsyncConnection.ResetPool();
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                    }
                }
            }

            return blocked;
        }

        /// <summary>
        /// Produces a start-up target that opens the post card marked as coming from a push. Null
        /// is returned when the type is missing or does not match.
        /// </summary>
        public virtual StartupNavigation ProcessPush(object pushData)
        {
            var messageData = pushData as Dictionary<string, string>;

            if (messageData.ContainsKey("type"))
            {
                var type = messageData["type"];

                if (socialpushTypes.Any(type.Contains))
                {
                    // When "postid" is absent or empty, "id" is copied into it, so both payload
                    // shapes reach the post card the same way.
                    if ((!messageData.ContainsKey("postid") || string.IsNullOrEmpty(messageData["postid"])) && messageData.ContainsKey("id"))
                    {
                        messageData["postid"] = messageData["id"];
                    }

                    PostCardParameter param = new PostCardParameter() { PostID = messageData["postid"], FromPush = true };

                    return new StartupNavigation(typeof(IPostCardViewModel), param);
                }
            }

            return null;
        }

        /// <summary>
        /// Registration here only collects the ids to subscribe to; the platform handler that
        /// registers the hub templates removes them.
        /// </summary>
        public virtual void Unregister(string hubPath, string hubSharedAccessKey)
        {
        }

        public void EnableNotifications(bool enable)
        {
            _socialSettings.SocialNotificationsEnabled = enable;
        }

        /// <summary>
        /// Uses the same substring test as push handling. A match resolves the navigation service
        /// and opens the post card for linkedId, and false tells the caller the type was not for
        /// this handler.
        /// </summary>
        public bool NavigateFromBanner(string type, string linkedId)
        {
            if (socialpushTypes.Any(type.Contains))
            {
                var param = new PostCardParameter()
                {
                    PostID = linkedId,
                    FromPush = true
                };

                var navService = IoC.Container.Resolve<INavigationService>();
                navService.NavigateTo<IPostCardViewModel>(param);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every id is accepted, so banners are never filtered here.
        /// </summary>
        public bool ShouldShowBanner(string id)
        {
            return true;
        }
    }
}
