/*
 * Reads and writes the social feed and turns server data into view models: posts, comments,
 * groups, members, likes, polls and attachments. Social routes under "api/..." go through the
 * external data source. Entity searches and attachment processing go through the Synergy data
 * source, binary uploads through the binary source, and recent receivers and muted groups through
 * the local SQL connection. All four feed-paging methods share one cursor, _lastDate, which holds
 * the date of the last post returned; the next "isNext" call turns it into a Unix-millisecond
 * route segment. GetSocialPostFromData and GetCommentFromData map raw posts and comments.
 * PrepareRichTextPostData and FixOverlappingStyles turn rich-text blocks into ordered,
 * non-overlapping style runs. Several routes and request bodies change with the server version, at
 * thresholds 261, 262 and 263.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.DataModels;
using TorveDor.Social.Helpers;
using TorveDor.Social.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TorveDor.Social.Repositories
{
    /// <summary>
    /// Stateful repository: besides the injected data sources it keeps the feed paging cursor, so
    /// one instance should serve one feed screen's sequence of first-page and next-page calls.
    /// </summary>
    public class SocialRepository : BaseRepository, ISocialRepository
    {
        /// <summary>
        /// Receiver identifier for the all-users audience on servers at version 262 or later;
        /// MarkSocialReceiverAsRecent never stores a group receiver carrying this value or the Guid
        /// form below.
        /// </summary>
        public const string EveryOneIdentifier = "Everyone";
        /// <summary>
        /// Guid-form identifier for the same audience, which SearchAvailableGroupsForNewPost hands
        /// out instead of the plain name when the server version is below 262.
        /// </summary>
        public const string EveryOneIdentifierGuid = "{00000000-0000-0000-0000-000000000001}";

        /// <summary>
        /// The Synergy source serves the entity REST service (Resource, MobileAccount, Document,
        /// Item, Project and the recent lists) plus the feed-attachment action; the external source
        /// serves every "api/..." social route.
        /// </summary>
        private readonly ISynergyDataSource _synergyDataSource;
        private readonly IExternalDataSource _externalDataSource;
        private readonly IBinaryDataSource _binaryDataSource;
        private readonly IApplicationInfo _applicationInfo;
        /// <summary>
        /// The SQL connection holds the local tables for recent employee and group receivers and
        /// for muted groups.
        /// </summary>
        private readonly ISqlDataSource _sqlDataSource;

        /// <summary>
        /// Stores the dependencies as given, without null checks, so a missing source only surfaces
        /// when a method that uses it runs.
        /// </summary>
        public SocialRepository(ISynergyDataSource synergyDataSource, IExternalDataSource externalDataSource, IBinaryDataSource binaryDataSource, IApplicationInfo applicationInfo, ISqlDataSource sqlDataSource)
        {
            _synergyDataSource = synergyDataSource;
            _externalDataSource = externalDataSource;
            _binaryDataSource = binaryDataSource;
            _applicationInfo = applicationInfo;
            _sqlDataSource = sqlDataSource;
        }

        /// <summary>
        /// Looks up the social identity of a resource by id and returns only its Guid; the fixed
        /// trailing "/1" is part of the route.
        /// </summary>
        public async Task<Guid> GetIdentity(int resId)
        {
            var identityData = await _externalDataSource
                .GetEntityAsync<SocialIdentityData>($"api/exs/identity/get/{resId}/1", CancellationTokenSource.Token);

            return identityData.Id;
        }

        /// <summary>
        /// Fetches a group by social identity and group identifier; the alternate data model
        /// carries only Id, Name and Description, so the returned group has no image, membership or
        /// admin flags.
        /// </summary>
        public async Task<SocialGroup> GetGroup(string socialIdentifier, string groupIdentifier)
        {
            var groupData = await _externalDataSource.GetEntityAsync<SocialAlternateGroupData>($"api/exs/group/get/{socialIdentifier}/{groupIdentifier}", CancellationTokenSource.Token);
            return GetGroupFromAlternateData(groupData);
        }

        /// <summary>
        /// Builds the comment list for one post in server order; every comment keeps its server
        /// date string as DateFormatted, because the mapping is called with dateIsFormatted set to
        /// true.
        /// </summary>
        public async Task<List<SocialComment>> GetCommentsForPost(string postIdentifier)
        {
            List<SocialComment> comments = new List<SocialComment>();
            foreach (var item in await _externalDataSource.GetListAsync<SocialCommentListData>("api/comment/feed/" + postIdentifier, CancellationTokenSource.Token))
            {
                var comment = GetCommentFromData(item, true);
                comments.Add(comment);
            }

            return comments;
        }

        /// <summary>
        /// Loads a group's members and hands the whole response to HandleMembersResult, which reads
        /// MembersList from it.
        /// </summary>
        public async Task<List<SocialGroupMember>> GetMembersForGroup(string groupIdentifier)
        {
            var results = await _externalDataSource
                .GetListAsync<MemberListData>("api/group/getGroupMembers/" + groupIdentifier, CancellationTokenSource.Token);

            return HandleMembersResult(results);
        }

        /// <summary>
        /// Paging cursor shared by GetFeedForUser, GetFeedForSpecificProject,
        /// GetFeedForSpecificUser and GetFeedForGroup. It holds the CreatedDate (or Date) text of
        /// the last post of the latest non-empty page and stays null until a page arrives. A
        /// first-page call does not clear it; an empty or null result leaves the previous value in
        /// place.
        /// </summary>
        string _lastDate = null;
        /// <summary>
        /// Loads one page of the user's feed for the given filter. A first page sends date 0. A
        /// next page sends the cursor as Unix milliseconds, and returns an empty result without any
        /// request when no cursor exists yet.
        /// </summary>
        public async Task<FeedResult> GetFeedForUser(FeedFilter filter, bool isNext)
        {
            var date = 0D;
            if (isNext)
            {
                if (string.IsNullOrEmpty(_lastDate))
                    return new FeedResult();

                // Appends "Z" to the stored cursor itself, so later calls see the suffixed text.
                // With the suffix, DateTime.Parse reads the text as UTC and returns local time,
                // and DateTimeOffset then gives the true instant. Without it, the text would be
                // read as local time, and the millisecond value would shift by the device's UTC
                // offset.
                if (!_lastDate.EndsWith("Z", StringComparison.InvariantCultureIgnoreCase))
                    _lastDate += "Z";

                // DateTime.Parse uses the current culture and throws FormatException when the
                // stored text cannot be read as a date.
                date = new DateTimeOffset(DateTime.Parse(_lastDate)).ToUnixTimeMilliseconds();
            }

            var result = new FeedResult();

            List<SocialPostData> feedPostData;
            // On servers at 261 or later, the news filter goes to the news-wall route, which
            // returns a wrapper whose Feeds list holds the posts, with a page size of 9. Every
            // other filter, and news on older servers, uses the enum member's name as the route
            // segment and returns a plain list.
            if (filter == FeedFilter.getnews && _applicationInfo.ServerInfo.ServerVersion >= 261)
            {
                var newsWallData = await _externalDataSource
                    .GetEntityAsync<SocialNewsWallData>($"api/feed/getnewswall/{date}?pageSize=9", CancellationTokenSource.Token);

                feedPostData = newsWallData.Feeds;
            }
            else
            {
                feedPostData = await _externalDataSource
                    .GetListAsync<SocialPostListData>($"api/feed/{filter.ToString()}/{date}", CancellationTokenSource.Token);
            }

            // With a null response the returned FeedResult gets no List assignment and the cursor
            // keeps its old value.
            if (feedPostData != null)
            {
                var last = feedPostData.LastOrDefault();
                if (last != null)
                {
                    // CreatedDate is preferred for the cursor and Date is the fallback, matching
                    // the date GetSocialPostFromData uses for CreatedDate.
                    _lastDate = last.CreatedDate ?? last.Date;
                }

                result.List = HandleFeedResult(feedPostData);
            }

            return result;
        }

        /// <summary>
        /// Loads one page of a project's record wall, entity type 1 and key projectId, with page
        /// size 9. Unlike the other feeds, a first page sends the current time in Unix milliseconds
        /// instead of 0. A next page parses the shared cursor without the "Z" normalisation that
        /// GetFeedForUser applies.
        /// </summary>
        public async Task<FeedResult> GetFeedForSpecificProject(string projectId, bool isNext)
        {
            // DateTime.Now has a local kind, so DateTimeOffset attaches the local offset and the
            // millisecond count is the current UTC instant.
            double date = new DateTimeOffset(DateTime.Now).ToUnixTimeMilliseconds();
            var newFlow = $"{date}";
            if (isNext)
            {
                if (string.IsNullOrEmpty(_lastDate))
                    return new FeedResult();

                var milli = new DateTimeOffset(DateTime.Parse(_lastDate)).ToUnixTimeMilliseconds();
                newFlow = $"{milli}";
            }
            var result = new FeedResult();

            var results = await _externalDataSource
                .GetListAsync<SocialPostListData>($"api/feed/getrecordwall/{newFlow}?pageSize=9&entityType=1&entityKey={projectId}",
                    CancellationTokenSource.Token);

            // A non-empty page moves the shared cursor to its last post, and the posts are mapped
            // through HandleFeedResult; a null response returns an empty FeedResult and leaves the
            // cursor alone.
            if (results != null)
            {
                var last = results.LastOrDefault();
                if (last != null)
                {
                    _lastDate = last.CreatedDate ?? last.Date;
                }

                result.List = HandleFeedResult(results);
            }

            return result;
        }

        /// <summary>
        /// Loads one page of the posts of one person, by resource id. Paging follows
        /// GetFeedForUser: 0 for the first page, the cursor in milliseconds for the next, and an
        /// empty result when no cursor exists. The cursor text is parsed as it stands, without an
        /// appended "Z".
        /// </summary>
        public async Task<FeedResult> GetFeedForSpecificUser(int resourceId, bool isNext)
        {
            var date = 0D;
            if (isNext)
            {
                if (string.IsNullOrEmpty(_lastDate))
                    return new FeedResult();

                date = new DateTimeOffset(DateTime.Parse(_lastDate)).ToUnixTimeMilliseconds();
            }

            var result = new FeedResult();

            var results = await _externalDataSource
                .GetListAsync<SocialPostListData>($"api/feed/getpersonlist/{resourceId}/{date}",
                    CancellationTokenSource.Token);

            if (results != null)
            {
                var last = results.LastOrDefault();
                if (last != null)
                {
                    _lastDate = last.CreatedDate ?? last.Date;
                }

                result.List = HandleFeedResult(results);
            }

            return result;
        }

        /// <summary>
        /// Fetches a single post through the feed route with a trailing "/0" and maps only the
        /// first element; an empty list yields null, because FirstOrDefault returns null and the
        /// mapper returns null for null input.
        /// </summary>
        public async Task<SocialPost> GetPostById(string postId)
        {
            var results = await _externalDataSource
                .GetListAsync<SocialPostListData>($"api/feed/get/{postId}/0",
                CancellationTokenSource.Token);

            if (results != null)
            {
                return GetSocialPostFromData(results.FirstOrDefault());
            }

            return null;
        }

        /// <summary>
        /// Loads one page of a group's feed with the same cursor rules as GetFeedForSpecificUser;
        /// the result always gets a List when the source returns a list, even an empty one.
        /// </summary>
        public async Task<FeedResult> GetFeedForGroup(string groupId, bool isNext)
        {
            var date = 0D;
            if (isNext)
            {
                if (string.IsNullOrEmpty(_lastDate))
                    return new FeedResult();

                date = new DateTimeOffset(DateTime.Parse(_lastDate)).ToUnixTimeMilliseconds();
            }

            var results = await _externalDataSource
                .GetListAsync<SocialPostListData>($"api/feed/getgrouplist/{groupId}/{date}",
                CancellationTokenSource.Token);

            // Like the other feeds, a null result gives an empty FeedResult.
            if (results == null)
                return new FeedResult();

            // Only a non-empty page moves the shared cursor, so an empty page leaves the next-page
            // call pointing at the same date.
            var last = results.LastOrDefault();
            if (last != null)
            {
                _lastDate = last.CreatedDate ?? last.Date;
            }

            return new FeedResult
            {
                List = HandleFeedResult(results)
            };
        }

        /// <summary>
        /// Groups the user belongs to, taken from the group catalogue with the MyGroup filter and
        /// blank title and creator filters.
        /// </summary>
        public async Task<List<SocialGroup>> GetSubscribedGroupsForUser()
        {
            var results = await _externalDataSource
                .GetListAsync<SocialGroupListData>("api/group/getgroupcatalogue?filtertype=MyGroup&title=&creatorID=",
                CancellationTokenSource.Token);

            return HandleGroupResult(results);
        }

        /// <summary>
        /// The whole group catalogue (filter All), including groups the user has not joined;
        /// UserIsMember on each result tells them apart.
        /// </summary>
        public async Task<List<SocialGroup>> GetAvailableGroupsForUser()
        {
            var results = await _externalDataSource
                .GetListAsync<SocialGroupListData>("api/group/getgroupcatalogue?filtertype=All&title=&creatorID=",
                CancellationTokenSource.Token);

            return HandleGroupResult(results);
        }

        /// <summary>
        /// Joins a group. The route takes the social identity first and the group id second, the
        /// reverse of the parameter order, and the body is an empty JSON object.
        /// </summary>
        public async Task JoinGroup(string groupId, string socialIndentifier)
        {
            string body = "{}";

            await _externalDataSource.PostAsync<SocialGroupData>($"api/exs/group/join/{socialIndentifier}/{groupId}", body, CancellationTokenSource.Token);
        }

        /// <summary>
        /// Leaves a group, after first deleting any local muted-group row for it, so a later rejoin
        /// does not start muted. Guid.Parse throws FormatException for a groupId that is not a
        /// Guid, before anything is deleted or sent.
        /// </summary>
        public async Task LeaveGroup(string groupId, string socialIndentifier)
        {
            var findId = Guid.Parse(groupId);
            var mutedGroup = await _sqlDataSource.Connection.FindAsync<DbSocialMutedGroup>(x => x.Id.Equals(findId));
            if (mutedGroup != null)
            {
                await _sqlDataSource.Connection.DeleteAsync(mutedGroup);
            }

            var body = "{}";

            await _externalDataSource.PostAsync<string>($"api/exs/group/leave/{socialIndentifier}/{groupId}", body, CancellationTokenSource.Token);
        }

        /// <summary>
        /// Returns the most recently used employee receivers from the local table, newest first, at
        /// most count entries (3 by default); fewer come back when fewer are stored.
        /// </summary>
        public async Task<List<SocialReceiver>> GetRecentSocialReceiverEmployees(int count = 3)
        {
            var receivers = new List<SocialReceiver>();
            var results = await _sqlDataSource.Connection.Table<DbSocialRecentReceiverEmployee>()
                .OrderByDescending(x => x.LastUsedDate).Take(count).ToListAsync();

            foreach (var dbRecent in results)
            {
                receivers.Add(new SocialReceiver
                {
                    ResId = dbRecent.ResId,
                    Name = dbRecent.Name,
                    Type = SocialReceiverType.employee,
                    LastUsed = dbRecent.LastUsedDate
                });
            }

            return receivers;
        }

        /// <summary>
        /// Same as the employee variant but for groups; each group entry also carries the stored
        /// image location so the picker can show it without a server call.
        /// </summary>
        public async Task<List<SocialReceiver>> GetRecentSocialReceiverGroups(int count = 3)
        {
            var receivers = new List<SocialReceiver>();
            var results = await _sqlDataSource.Connection.Table<DbSocialRecentReceiverGroup>()
                .OrderByDescending(x => x.LastUsedDate).Take(count).ToListAsync();

            foreach (var dbRecent in results)
            {
                receivers.Add(new SocialReceiver
                {
                    SocialIdentifier = dbRecent.SocialIdentifier,
                    Name = dbRecent.Name,
                    Type = SocialReceiverType.group,
                    LastUsed = dbRecent.LastUsedDate,
                    GroupImageSource = dbRecent.ImageLocation
                });
            }

            return receivers;
        }

        /// <summary>
        /// Upserts the receiver into the matching local recent table: an existing row found by
        /// ResId (employees) or SocialIdentifier (groups) gets its LastUsedDate set to now,
        /// otherwise a new row is inserted. Because the method is async void, callers cannot await
        /// it and exceptions do not flow back to them.
        /// </summary>
        public async void MarkSocialReceiverAsRecent(SocialReceiver receiver)
        {
            if (receiver.Type == SocialReceiverType.employee)
            {
                var existing =
                    await _sqlDataSource.Connection.FindAsync<DbSocialRecentReceiverEmployee>(x => x.ResId == receiver.ResId);
                if (existing != null)
                {
                    existing.LastUsedDate = DateTime.Now;

                    await _sqlDataSource.Connection.UpdateAsync(existing);
                }
                else
                {
                    existing = new DbSocialRecentReceiverEmployee { ResId = receiver.ResId, Name = receiver.Name, LastUsedDate = DateTime.Now };

                    await _sqlDataSource.Connection.InsertAsync(existing);
                }
            }
            else if (receiver.Type == SocialReceiverType.group && !receiver.SocialIdentifier.Equals(EveryOneIdentifier) && !receiver.SocialIdentifier.Equals(EveryOneIdentifierGuid))
            {
                var existing =
                    await _sqlDataSource.Connection.FindAsync<DbSocialRecentReceiverGroup>(x => x.SocialIdentifier.Equals(receiver.SocialIdentifier));
                if (existing != null)
                {
                    existing.LastUsedDate = DateTime.Now;

                    await _sqlDataSource.Connection.UpdateAsync(existing);
                }
                else
                {
                    existing = new DbSocialRecentReceiverGroup
                    {
                        SocialIdentifier = receiver.SocialIdentifier,
                        Name = receiver.Name,
                        LastUsedDate = DateTime.Now,
                        ImageLocation = receiver.GroupImageSource
                    };

                    await _sqlDataSource.Connection.InsertAsync(existing);
                }
            }
        }

        /// <summary>
        /// Dismisses a feed item for a social identity with an empty JSON body; the returned task
        /// is the post request itself, so callers await the server call directly.
        /// </summary>
        public Task Dismiss(string socialIdentifier, string id)
        {
            var body = "{}";
            return _externalDataSource.PostAsync<string>($"api/exs/feed/dismiss/{socialIdentifier}/{id}", body, CancellationTokenSource.Token);
        }

        /// <summary>
        /// Removes the current user's like from a post with an empty JSON body, then requests the
        /// post again by id.
        /// </summary>
        public async Task LikePostDelete(string postId)
        {
            var body = "{}";

            await _externalDataSource.PostAsync($"api/likepost/delete/{postId}", body, CancellationTokenSource.Token);

            await GetPostById(postId);
        }

        /// <summary>
        /// Adds a like to a post; the type number is sent as a route segment, so its meaning is
        /// decided by the server.
        /// </summary>
        public async Task LikePost(string postId, int type)
        {
            var body = "{}";

            await _externalDataSource.PostAsync($"api/likepost/add/{postId}/{type}", body, CancellationTokenSource.Token);
        }

        /// <summary>
        /// Deletes a post through a GET request and returns whatever string the server sends back.
        /// </summary>
        public Task<string> DeletePost(string postId)
        {
            return _externalDataSource
                .GetEntityAsync<string>($"api/feed/delete/{postId}", CancellationTokenSource.Token);
        }

        /// <summary>
        /// Deletes one reply of a post through a GET request; both ids are placed into the route as
        /// they are.
        /// </summary>
        public Task<string> DeleteReply(string postId, string replyId)
        {
            return _externalDataSource
                .GetEntityAsync<string>($"api/comment/delete/{postId}/{replyId}", CancellationTokenSource.Token);
        }

        /// <summary>
        /// Saves a poll vote; the vote format depends on the server version. Servers at 263 or
        /// later get a JSON array of quoted strings in the body. Older servers get the votes
        /// comma-joined into the route with an empty JSON body.
        /// </summary>
        public Task<VoteResult> VoteForPoll(string postId, string pollId, List<string> votes)
        {
            if (_applicationInfo.ServerInfo.ServerVersion >= 263)
            {
                var concatenatedVotes = string.Empty;
                foreach (var vote in votes)
                {
                    if (concatenatedVotes.Length > 0)
                    {
                        concatenatedVotes += ",";
                    }

                    // Each vote is wrapped in double quotes unless already quoted at that end, so
                    // votes a and "b" become ["a","b"]; an empty votes list sends [].
                    string finalVote = vote;
                    if (!finalVote.StartsWith("\""))
                        finalVote = "\"" + finalVote;
                    if (!finalVote.EndsWith("\""))
                        finalVote += "\"";

                    concatenatedVotes += finalVote;
                }

                concatenatedVotes = "[" + concatenatedVotes + "]";
                return _externalDataSource.PostAsync<VoteResult>($"api/votepoll/savevotepoll/{postId}/{pollId}", concatenatedVotes, CancellationTokenSource.Token);
            }
            else
            {
                var concatenatedVotes = string.Empty;
                foreach (var vote in votes)
                {
                    if (concatenatedVotes.Length > 0)
                    {
                        concatenatedVotes += ",";
                    }

                    // For older servers votes a and b produce the route segment "a,b"; an empty
                    // list leaves the route ending in a slash.
                    concatenatedVotes += vote;
                }

                var emptyBody = "{}";
                return _externalDataSource.PostAsync<VoteResult>($"api/votepoll/savevotepoll/{postId}/{pollId}/{concatenatedVotes}", emptyBody, CancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Registers an uploaded attachment against a feed and message through the feed-attachment
        /// action service and returns the attachment id the service assigns.
        /// </summary>
        public async Task<Guid> SaveAttachmentToPost(Guid messageId, Guid feedId, string fileName)
        {
            // Single-quoted pseudo-JSON, with the Guids stripped of braces. The file name is
            // written as an escaped JSON string.
            string body = @"{'InputMessage':{'FeedID':'" + feedId.ToString().Replace("{", "").Replace("}", "") + @"', 'ActionType': 1, 'AttachmentName':" +
                          JsonConvert.SerializeObject(fileName) + @",'MessageID':'" + messageId.ToString().Replace("{", "").Replace("}", "") + @"' } }";

            // The single-quoted body is passed to the Synergy action endpoint unchanged; the
            // AttachmentName value comes from JsonConvert, so quotes or backslashes in the file
            // name are escaped.
            var feedAttachmentData =
                await _synergyDataSource.ActionPostAsync<FeedAttachmentData>("/services/calvetro.action.rest.svc/FeedAttachment_Process", body, CancellationTokenSource.Token);

            return feedAttachmentData.AttachmentID;
        }

        /// <summary>
        /// Uploads raw image bytes as a feed attachment for the given social identity and returns
        /// the Guid the server gives the attachment.
        /// </summary>
        public async Task<Guid> UploadImage(byte[] fileData, string fileName, string socialIdentity)
        {
            return await _externalDataSource.PostImageDataAsync($"api/feed/addAttachment/{socialIdentity}", fileName, fileData, CancellationTokenSource.Token);
        }

        /// <summary>
        /// Stream variant that reports through a callback instead of a return value. Any upload
        /// exception ends the method silently without calling the callback. On success the callback
        /// gets the caller's identifier with the new attachment Guid, so the caller can match each
        /// upload to its own item.
        /// </summary>
        public async void UploadImage(Stream stream, string fileName, string socialIdentity, Guid? identifier, Action<Guid, Guid> imageUploaded)
        {
            Guid attachmentGuid;
            try
            {
                attachmentGuid =
                    await _externalDataSource.PostImageDataAsync($"api/feed/addFileAttachment/{socialIdentity}", fileName, stream,
                            CancellationTokenSource.Token);
            }
            catch (Exception)
            {
                return;
            }

            // When identifier is null the upload still happens but nobody is told its attachment
            // id.
            if (identifier != null)
            {
                imageUploaded?.Invoke(identifier.Value, attachmentGuid);
            }
        }

        /// <summary>
        /// Sends message binary data through the binary source, handing over the whole
        /// CancellationTokenSource rather than its token, with the listener receiving progress
        /// updates.
        /// </summary>
        public Task<bool> UploadBinaryImage(Guid messageId, byte[] binaryData, IUploadProgress progressListener)
        {
            return _binaryDataSource.UploadBinaryData(messageId, binaryData, progressListener, CancellationTokenSource);
        }

        /// <summary>
        /// Downloads a file from a Synergy endpoint by name and returns its bytes unchanged.
        /// </summary>
        public Task<byte[]> GetFile(string endpoint, string fileName)
        {
            return _synergyDataSource.GetFileAsync(endpoint, fileName, CancellationTokenSource.Token);
        }

        /// <summary>
        /// Adds a comment, or a reply when parentCommentID is given, and maps the first returned
        /// comment. The text goes through JsonConvert, so He said "hi" is sent as "He said \"hi\"".
        /// The post id and parent id are inserted into the JSON as they are.
        /// </summary>
        public async Task<SocialComment> PostComment(string senderIdentity, string content, string postIdentifier, string parentCommentID = "")
        {
            // An empty or null parentCommentID leaves the ParentCommentID field out entirely
            // rather than sending an empty value.
            var parentCommentIDBody = !string.IsNullOrEmpty(parentCommentID) ? ",\"ParentCommentID\":\"" + parentCommentID + "\"" : string.Empty;

            var body = "{\"Text\" : " + JsonConvert.SerializeObject(content) + ", \"OwnerId\" : \"" + postIdentifier + "\" " + parentCommentIDBody + " }";

            var results = await _externalDataSource
                .PostAsync<List<SocialCommentData>>("api/comment/add/" + postIdentifier,
                body, CancellationTokenSource.Token);

            // An empty result list maps to null, because GetCommentFromData returns null for a
            // null item.
            return GetCommentFromData(results.FirstOrDefault(), true);
        }

        /// <summary>
        /// Builds the JSON for a new post and sends it in one request. The body holds the audience,
        /// the plain text, a one-block rich-text copy of the text, and an optional AttachedObject
        /// built from entities, or from a reshared post. Only Id and Text of the server's answer
        /// are kept.
        /// </summary>
        public async Task<SocialPost> PostSocialUpdate(List<SocialIdentifiers> sharedWith, string content, string senderIdentity, List<AttachedObjectContainer> entities, SocialPost reshareThis = null)
        {
            // A fresh feed id is used unless attachments exist, in which case the first
            // attachment's FeedID becomes the post id, so attachments uploaded earlier under that
            // id stay linked.
            var feedId = Guid.NewGuid();

            bool isFirst = true;
            if (content == null)
                content = string.Empty;

            string sharedWithBody = "";
            if (sharedWith != null)
            {
                foreach (var identifier in sharedWith)
                {
                    if (!isFirst)
                        sharedWithBody += ", ";
                    isFirst = false;
                    // Servers below 262 get only the identity id per receiver; newer servers also
                    // get the identity type, written without quotes. Two receivers A and B on an
                    // old server give { "Id" : "A" }, { "Id" : "B" }.
                    if (_applicationInfo.ServerInfo.ServerVersion < 262)
                    {
                        sharedWithBody += "{ \"Id\" : \"" + identifier.Id + "\" }";
                    }
                    else
                    {
                        sharedWithBody += "{ \"IdentityKey\" : \"" + identifier.Id + "\" , \"IdentityType\" : " + identifier.Type + " }";
                    }
                }
            }

            var attachedObjectJson = string.Empty;

            if (entities != null && entities.Any())
            {
                feedId = entities.FirstOrDefault().FeedID;

                var attachedObject = new Dictionary<string, object>();

                var multipleProperties = new Dictionary<string, object>();
                var position = -1;
                // Only account, document, item and project entities become entity entries. Each
                // one is serialized to its own JSON string and stored under its position as key,
                // "0", "1" and so on, so the posted AttachedObject holds JSON text inside JSON.
                foreach (var entity in entities.Where(e => e.Type == SocialAttachmentType.account || e.Type == SocialAttachmentType.document || e.Type == SocialAttachmentType.item || e.Type == SocialAttachmentType.project))
                {
                    var property = new Dictionary<string, object>();
                    position++;
                    // Entities without a feed id take the post's id, and the change is written
                    // back to the caller's object.
                    if (entity.FeedID.Equals(Guid.Empty))
                    {
                        entity.FeedID = feedId;
                    }

                    string entityType = string.Empty;
                    if (entity.Type == SocialAttachmentType.account)
                    {
                        entityType = "Account";
                    }
                    else if (entity.Type == SocialAttachmentType.document)
                    {
                        entityType = "Document";
                    }
                    else if (entity.Type == SocialAttachmentType.item)
                    {
                        entityType = "Item";
                    }
                    else if (entity.Type == SocialAttachmentType.project)
                    {
                        entityType = "Project";
                    }

                    property.Add("EntityTitle", entity.Title);

                    var entObj = new Dictionary<string, object>
                    {
                        { "Properties", property },
                        { "Value", entity.Identifier },
                        { "Type", entityType }
                    };

                    // The position counter gives every entity entry a unique key, so Add never
                    // meets a duplicate here.
                    multipleProperties.Add($"{position}", JsonConvert.SerializeObject(entObj) ?? "");
                }

                var imageAttachment = new Dictionary<string, object>();
                // All photos share one "Attachment" entry placed after the entity entries. For
                // example, one account and two photos give key "0" for the account and key "1" for
                // an attachment mapping each photo Identifier to its Title.
                if (entities.Any(e => e.Type == SocialAttachmentType.photo))
                {
                    position++;
                    var attachmentProperties = new Dictionary<string, object>();
                    foreach (var entity in entities.Where(e => e.Type == SocialAttachmentType.photo))
                    {
                        if (string.IsNullOrEmpty(entity.Title))
                        {
                            // A photo without a title is given a file name built from the current
                            // local time, whose format follows the device culture; the title is
                            // also written back to the entity.
                            entity.Title = $"MobileUpload_{DateTime.Now}.jpg";
                        }

                        // Photo identifiers must be unique within one post, since Dictionary.Add
                        // throws ArgumentException on a repeated key.
                        attachmentProperties.Add(entity.Identifier, entity.Title);
                    }

                    imageAttachment = new Dictionary<string, object> { { "Properties", attachmentProperties }, { "Type", "Attachment" } };
                    multipleProperties.Add($"{position}", JsonConvert.SerializeObject(imageAttachment) ?? "");
                }

                // Servers below 262 receive only the photo attachment object, or an empty object
                // when there are no photos, so entity attachments are not sent to them. Newer
                // servers receive every entry under Type "Multiple".
                if (_applicationInfo.ServerInfo.ServerVersion < 262)
                {
                    attachedObject = imageAttachment;
                }
                else
                {
                    attachedObject.Add("Properties", multipleProperties);
                    attachedObject.Add("Type", "Multiple");
                }

                attachedObjectJson = ", \"AttachedObject\" : " + JsonConvert.SerializeObject(attachedObject) + " ";
            }

            // A reshare replaces any AttachedObject built above. PosterFeedId is always the post
            // being reshared. Value is the post it wraps, when that post is itself a post-type
            // reshare, so resharing a reshare points to the inner post. Both ids are given braces
            // by EnsureBraces.
            if (reshareThis != null)
            {
                var att = reshareThis.Identifier;

                if (reshareThis.AttachedObject != null && reshareThis.AttachmentType == SocialAttachmentType.post)
                {
                    if (reshareThis.AttachedObject is SocialPost sp)
                    {
                        att = sp.Identifier;
                    }
                }

                attachedObjectJson =
                    $", \"AttachedObject\": {{\"Properties\":{{\"PosterFeedId\":\"{EnsureBraces(reshareThis.Identifier)}\"}},\"Type\":\"Feed\",\"Value\":\"{EnsureBraces(att)}\"}}";
            }

            // Rich-text version of the text: one unstyled block with no styles or entities. It is
            // serialized a second time so it travels as a string inside
            // Metadata.Properties.Content, next to Content_HTML set to "false".
            var testContent =
                "{\"blocks\":[{\"key\":\"cuags\",\"text\":" + JsonConvert.SerializeObject(content) +
                ",\"type\":\"unstyled\",\"depth\":0,\"inlineStyleRanges\":[],\"entityRanges\":[],\"data\":{}}],\"entityMap\":{}}";

            var body = "{\"SharedTo\" : [ " + sharedWithBody + " ], \"Id\" : \"" + feedId.ToString().Replace("{", "").Replace("}", "") + "\" ,\"Text\" : " + JsonConvert.SerializeObject(content) + ", \"Metadata\":{ \"Properties\":{\"Content_HTML\":\"false\",\"Content\": " + JsonConvert.SerializeObject(testContent) + "}} " + attachedObjectJson + " }";

            var feedData = await _externalDataSource.PostAsync<SocialPostData>($"api/exs/feed/post/{senderIdentity}", body, CancellationTokenSource.Token);

            return GetPostFromData(feedData);
        }

        /// <summary>
        /// Searches the user's groups, with the MyGroup catalogue filter, whose title contains the
        /// query, ignoring case. It also offers the all-users receiver when its translated caption
        /// matches. An empty query matches every group and the all-users option, because Contains
        /// of an empty string is always true.
        /// </summary>
        public async Task<List<SocialReceiver>> SearchAvailableGroupsForNewPost(string query)
        {
            var groups = await _externalDataSource
                .GetListAsync<List<SocialGroupData>>("api/group/getgroupcatalogue?filterType=MyGroup&title=&creatorID=",
                CancellationTokenSource.Token);

            var receivers = new List<SocialReceiver>();
            foreach (var group in groups)
            {
                // ToLower uses the current culture while the all-users check below uses
                // ToLowerInvariant, so the two comparisons can differ for culture-specific
                // letters.
                if (group.GroupInfo.GroupTitle.ToLower().Contains(query.ToLower()))
                {
                    receivers.Add(new SocialReceiver
                    {
                        Name = group.GroupInfo.GroupTitle,
                        GroupImageSource = group.GroupInfo.GroupImgSrc,
                        SocialIdentifier = group.Id.ToString(),
                        Type = SocialReceiverType.group
                    });
                }
            }

            // Add Everyone option
            if (Translator.Translate("70", "everyone").ToLowerInvariant().Contains(query.ToLowerInvariant()))
            {
                receivers.Add(new SocialReceiver
                {
                    Type = SocialReceiverType.everyone,
                    Name = Translator.Translate("70", EveryOneIdentifier),
                    SocialIdentifier = _applicationInfo.ServerInfo.ServerVersion < 262 ? EveryOneIdentifierGuid : EveryOneIdentifier
                });
            }

            return receivers;
        }

        /// <summary>
        /// Searches active resources of four resource types whose full name contains the query, at
        /// most 20 results, and returns them as employee receivers keyed by resource id.
        /// </summary>
        public async Task<List<SocialReceiver>> SearchAvailableReceiversForNewPost(string query)
        {
            var receivers = new List<SocialReceiver>();

            // Single quotes are doubled before URL-escaping so that the query stays inside the
            // quoted substringof literal; O'Neil becomes O''Neil before escaping. A null query
            // becomes empty and matches every name.
            var escapedQuery = Uri.EscapeDataString((query ?? string.Empty).Replace("'", "''"));

            var endpointBuilder = new EndpointBuilder($"/services/calvetro.entity.rest.svc/Resource")
            {
                Top = 20,
                Filters = new List<IFilter>
                {
                    new StringFilter("Status","A"),
                    new StringFilter("and", "ResourceType","E"),
                    new StringFilter("or", "ResourceType", "C"),
                    new StringFilter("or", "ResourceType", "T"),
                    new StringFilter("or", "ResourceType","S"),
                    new BoolFilter("and", "substringof('" + escapedQuery + "', FullName)", true)
                }
            };

            var results = await _synergyDataSource.GetListAsync<EmployeeListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            foreach (var result in results)
            {
                receivers.Add(new SocialReceiver
                {
                    Name = result.FullName,
                    ResId = result.ID,
                    Type = SocialReceiverType.employee
                });
            }

            return receivers;
        }

        /// <summary>
        /// Searches one kind of attachable entity by text, at most 20 results, and maps them with
        /// isSearch set so the search-specific fields are used. Types other than account, document,
        /// item and project return null, not an empty list.
        /// </summary>
        public async Task<List<AttachedObjectContainer>> SearchEntities(SocialAttachmentType type, string searchTerm)
        {
            EndpointBuilder endpointBuilder;

            // Same quoting as the receiver search: quotes are doubled first, then the term is
            // URL-escaped. A null term throws on Replace.
            searchTerm = Uri.EscapeDataString(searchTerm.Replace("'", "''"));

            if (type == SocialAttachmentType.account)
            {
                endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/MobileAccount")
                {
                    Top = 20,
                    Filters = new List<IFilter>
                    {
                        new StringFilter("", "ne", "CustomerType","E"),
                        new BoolFilter("and", "EnableMainSocial", true),
                        new StringFilter("and", "ne", "CustomerStatus","E"),
                        new BoolFilter("and", "substringof('" + searchTerm + "', AccountName)", true)
                    }
                };
            }
            else if (type == SocialAttachmentType.document)
            {
                // Document search returns only Subject and ID, newest first by ModifiedDate, which
                // is why HandleEntityResultData reads Subject and ID for search results.
                endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
                {
                    Top = 20,
                    Filters = new List<IFilter>
                    {
                        new IntegerFilter("", "ne", "Status", 100),
                        new BoolFilter("and", "substringof('" + searchTerm + "', Subject)", true)
                    },
                    Select = new List<string>
                    {
                        "Subject", "ID"
                    },
                    OrderBy = "ModifiedDate desc"
                };
            }
            else if (type == SocialAttachmentType.item)
            {
                endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Item")
                {
                    Top = 20,
                    Filters = new List<IFilter>
                    {
                        new BoolFilter("substringof('" + searchTerm + "', TextDescription)", true)
                    }
                };
            }
            else if (type == SocialAttachmentType.project)
            {
                endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Project")
                {
                    Top = 20,
                    Filters = new List<IFilter>
                    {
                        new BoolFilter("substringof('" + searchTerm + "', Description)", true)
                    },
                    OrderBy = "ProjectNumber"
                };
            }
            else
            {
                return null;
            }

            var result = await _synergyDataSource.GetListAsync<EntityListData>(endpointBuilder.Build(), CancellationTokenSource.Token);

            return HandleEntityResultData(type, result, true);
        }

        /// <summary>
        /// Loads the recently viewed entities of one kind. Projects come from the ProjectMember
        /// list filtered to the current user's resource id. Unsupported kinds return null, and the
        /// results are mapped with isSearch false.
        /// </summary>
        public async Task<List<AttachedObjectContainer>> GetRecentlyViewedEntities(SocialAttachmentType type)
        {
            string endPoint = string.Empty;

            if (type == SocialAttachmentType.account)
            {
                endPoint = "RecentAccountList";
            }
            else if (type == SocialAttachmentType.document)
            {
                endPoint = "RecentDocumentList";
            }
            else if (type == SocialAttachmentType.item)
            {
                endPoint = "RecentItemList";
            }
            else if (type == SocialAttachmentType.project)
            {
                endPoint = "ProjectMember";
            }
            else
            {
                return null;
            }

            var endpointBuilder = new EndpointBuilder($"/services/calvetro.entity.rest.svc/{endPoint}")
            {
                Top = 20
            };

            if (type == SocialAttachmentType.project)
            {
                endpointBuilder.Filters = new List<IFilter>
                {
                    new IntegerFilter("ResourceID", _applicationInfo.UserInfo.ResourceId)
                };
            }

            var result = await _synergyDataSource.GetListAsync<EntityListData>(endpointBuilder.Build(), CancellationTokenSource.Token);

            return HandleEntityResultData(type, result);
        }

        /// <summary>
        /// Lists every group the user belongs to as a receiver, with no text filter and without the
        /// all-users entry that the search variant can add.
        /// </summary>
        public async Task<List<SocialReceiver>> GetAvailableReceiversForNewPost()
        {
            var groups = await _externalDataSource
                .GetListAsync<List<SocialGroupData>>("api/group/getgroupcatalogue?filterType=MyGroup&title=&creatorID=",
                CancellationTokenSource.Token);

            var receivers = new List<SocialReceiver>();
            foreach (var group in groups)
            {
                receivers.Add(new SocialReceiver
                {
                    Name = group.GroupInfo.GroupTitle,
                    SocialIdentifier = group.Id.ToString(),
                    Type = SocialReceiverType.group,
                    GroupImageSource = group.GroupInfo.GroupImgSrc
                });
            }
            return receivers;
        }

        /// <summary>
        /// Maps each catalogue entry through GetGroupFromData in server order; each entry's
        /// GroupInfo must be present, since the mapper reads it without a check.
        /// </summary>
        private List<SocialGroup> HandleGroupResult(SocialGroupListData resultData)
        {
            var resultsList = new List<SocialGroup>();

            foreach (var item in resultData)
            {
                var socialGroup = GetGroupFromData(item);
                resultsList.Add(socialGroup);
            }

            return resultsList;
        }

        /// <summary>
        /// Maps each member, reading the resource id from the "?ID=" part of the member's RefLink;
        /// the id is 0 when the link has no such part or the rest is not a number.
        /// </summary>
        private List<SocialGroupMember> HandleMembersResult(MemberListData resultData)
        {
            var resultsList = new List<SocialGroupMember>();

            foreach (var item in resultData.MembersList)
            {
                var socialGroupMember = new SocialGroupMember
                {
                    IdentityId = item.MemberInfo.IdentityID,
                    IsOwner = item.IsOwner,
                    IsManager = item.IsManager,
                    Name = item.MemberInfo.Name,
                    IdentityTypeCaption = item.MemberInfo.IdentityType,
                    ResId = GetResIdFromCreatorLink(item.MemberInfo.RefLink)
                };

                resultsList.Add(socialGroupMember);
            }

            return resultsList;
        }

        /// <summary>
        /// Maps every post in order; a null entry in the list becomes a null entry in the result
        /// rather than being dropped.
        /// </summary>
        private List<SocialPost> HandleFeedResult(List<SocialPostData> resultData)
        {
            var resultsList = new List<SocialPost>();

            foreach (var item in resultData)
            {
                resultsList.Add(GetSocialPostFromData(item));
            }

            return resultsList;
        }

        /// <summary>
        /// Turns one server post into a SocialPost. Group info, when present, is the only
        /// attachment. Otherwise entity info gives either the reshared original, mapped
        /// recursively, or the entity attachments, followed by photos and files. Likes, sender,
        /// dates, per-type overrides, the shared-with label and comments are then filled for every
        /// post.
        /// </summary>
        private SocialPost GetSocialPostFromData(SocialPostData data)
        {
            if (data == null)
                return null;

            var post = new SocialPost
            {
                Content = data.Text,
                Type = (PostType)data.Type,
                Title = data.Text,
                Identifier = data.Id,
                ImageSource = data.attachmentImagePreview,
                ViewAllText = data.ViewAllText,
                CanShare = data.CanShare,
                CanLike = data.CanLike,
                CanDelete = data.CanDelete,
                CanHide = data.CanHide,
                AttachedObjects = new List<SocialAttachedArray>()
            };

            if (data.MetaData != null && data.MetaData.Properties != null)
            {
                // A missing ContentIsHtml flag counts as plain text.
                post.IsHtmlContent = data.MetaData.Properties.ContentIsHtml.HasValue ? data.MetaData.Properties.ContentIsHtml.Value : false;
            }
            // Rich-text blocks are built even without metadata; a null metadata gives an empty
            // block list.
            post.ContentBlocks = PrepareRichTextPostData(data.MetaData);

            if (data.GroupInfo != null)
            {
                // Group posts show FullText as their title instead of Text.
                post.Title = data.FullText;

                var attachedObjectArray = new SocialAttachedArray { Type = SocialAttachmentType.group };
                post.AttachedObjects.Add(attachedObjectArray);

                var group = new SocialAttachedGroupInfo
                {
                    Title = data.GroupInfo.GroupTitle,
                    GroupFullDescription = data.GroupInfo.GroupFullDesc,
                    ImageSource = data.GroupInfo.GroupImgSrc,
                    HasDefaultImage = data.GroupInfo.IsDefaultImage,
                    MemberCountFormatted = data.GroupInfo.GroupMembersCount,
                    Link = data.GroupInfo.GroupLink
                };

                var link = data.GroupInfo.GroupLink;

                if (!string.IsNullOrEmpty(link))
                {
                    // The group identifier is everything after "?groupid=", nine characters long,
                    // matched case-sensitively; "...?groupid=abc" gives "abc", and any later query
                    // parameters stay attached.
                    var index = link.IndexOf("?groupid=", StringComparison.Ordinal);
                    if (index != -1)
                    {
                        group.Identifier = link.Substring(index + 9);
                    }
                }

                group.FriendlyName = group.Title;

                attachedObjectArray.Items.Add(group);
            }
            else if (data.EntityInfo != null)
            {
                // if the post is a reshare
                if (data.EntityInfo.FeedInfo != null && !data.EntityInfo.FeedInfo.Id.Equals(Guid.Empty.ToString()))
                    post.OriginalPost = GetSocialPostFromData(data.EntityInfo.FeedInfo);
                else
                {
                    // ensure there is account info
                    if (data.EntityInfo.ActInfo?.FirstOrDefault()?.AccLink != null)
                    {
                        var attachedObjectArray = new SocialAttachedArray { Type = SocialAttachmentType.account };
                        post.AttachedObjects.Add(attachedObjectArray);

                        foreach (var account in data.EntityInfo.ActInfo)
                        {
                            var attachedInfo = new SocialAttachedAccount
                            {
                                Title = account.AccTitle,
                                Email = account.AccEmail,
                                AccountType = account.AccType,
                                ImageSource = account.AccImgSrc,
                                Link = account.AccLink,
                                IsDefaultImage = account.IsDefaultImg,
                                EntityValue = FormatEntityValue(account.EntityValue, data)
                            };

                            attachedObjectArray.Items.Add(attachedInfo);
                        }
                    }

                    // ensure there is document info
                    if (data.EntityInfo.DocInfo?.FirstOrDefault()?.DocLink != null)
                    {
                        var attachedObjectArray = new SocialAttachedArray { Type = SocialAttachmentType.document };
                        post.AttachedObjects.Add(attachedObjectArray);

                        foreach (var document in data.EntityInfo.DocInfo)
                        {
                            var attachedInfo = new SocialAttachedDocument
                            {
                                ImageSource = document.DocImgSrc,
                                Link = document.DocLink,
                                Text = document.DocText,
                                Title = document.DocTitle,
                                EntityValue = FormatEntityValue(document.EntityValue, data)
                            };

                            attachedObjectArray.Items.Add(attachedInfo);
                        }
                    }

                    // ensure there is a url link
                    if (data.EntityInfo.UrlInfo?.UrlLink != null)
                    {
                        var attachedObjectArray = new SocialAttachedArray { Type = SocialAttachmentType.url };
                        post.AttachedObjects.Add(attachedObjectArray);

                        var attachedInfo = new SocialAttachedURL()
                        {
                            Text = data.EntityInfo.UrlInfo.UrlText,
                            ImageSource = data.EntityInfo.UrlInfo.UrlImgSrc,
                            Link = data.EntityInfo.UrlInfo.UrlLink,
                            Title = data.EntityInfo.UrlInfo.UrlTitle,
                            IsVideo = !string.IsNullOrEmpty(data.EntityInfo.UrlInfo.UrlVideo),
                            VideoLink = data.EntityInfo.UrlInfo.UrlVideo,
                            FavIcon = data.EntityInfo.UrlInfo.UrlFavIcon
                        };

                        // URL attachments use the link itself as their display name.
                        attachedInfo.FriendlyName = attachedInfo.Link;

                        attachedObjectArray.Items.Add(attachedInfo);
                    }

                    // ensure there is a Workspace link
                    if (data.EntityInfo.WorkspaceInfo?.FirstOrDefault()?.WorkspaceLink != null)
                    {
                        var attachedObjectArray = new SocialAttachedArray { Type = SocialAttachmentType.workspace };
                        post.AttachedObjects.Add(attachedObjectArray);

                        foreach (var work in data.EntityInfo.WorkspaceInfo)
                        {
                            var attachedInfo = new SocialAttachedWorkSpace
                            {
                                Description = work.WorkspaceDesc,
                                ImageSource = work.WorkspaceImgSrc,
                                Link = work.WorkspaceLink,
                                Title = work.WorkspaceTitle
                            };

                            attachedObjectArray.Items.Add(attachedInfo);
                        }
                    }

                    // ensure there is a Project link
                    if (data.EntityInfo.ProjectInfo?.FirstOrDefault()?.ProjectLink != null)
                    {
                        var attachedObjectArray = new SocialAttachedArray { Type = SocialAttachmentType.project };
                        post.AttachedObjects.Add(attachedObjectArray);

                        foreach (var project in data.EntityInfo.ProjectInfo)
                        {
                            var attachedInfo = new SocialAttachedProject()
                            {
                                Title = project.ProjectTitle,
                                Status = project.ProjectStatus,
                                Manager = project.ProjectManager,
                                ImageSource = project.ProjectImgSrc,
                                Link = project.ProjectLink
                            };

                            attachedObjectArray.Items.Add(attachedInfo);
                        }
                    }

                    // ensure there is a Person link
                    if (data.EntityInfo.PersonInfo?.FirstOrDefault()?.PersonLink != null)
                    {
                        var attachedObjectArray = new SocialAttachedArray { Type = SocialAttachmentType.person };
                        post.AttachedObjects.Add(attachedObjectArray);

                        foreach (var person in data.EntityInfo.PersonInfo)
                        {
                            var attachedInfo = new SocialAttachedPerson
                            {
                                PersonTitle = person.PersonTitle,
                                PersonDivision = person.PersonDivision,
                                PersonLink = person.PersonLink,
                                PersonImgSrc = person.PersonImgSrc,
                                PersonJobTitle = person.PersonJobTitle,
                                EntityValue = FormatEntityValue(person.EntityValue, data)
                            };

                            // Person ids come from the "?ID=" part of the link and are 0 when
                            // missing or not numeric.
                            attachedInfo.PersonId = GetResIdFromCreatorLink(attachedInfo.PersonLink);
                            attachedObjectArray.Items.Add(attachedInfo);
                        }
                    }

                    // ensure there is a Request link
                    if (data.EntityInfo.RequestInfo?.FirstOrDefault()?.RequestLink != null)
                    {
                        var attachedObjectArray = new SocialAttachedArray { Type = SocialAttachmentType.request };
                        post.AttachedObjects.Add(attachedObjectArray);

                        foreach (var request in data.EntityInfo.RequestInfo)
                        {
                            var attachedInfo = new SocialAttachedEntityRequest
                            {
                                RequestLink = request.RequestLink,
                                RequestType = request.RequestType,
                                RequestTitle = request.RequestTitle,
                                RequestImgSrc = request.RequestImgSrc,
                                RequestStatus = request.RequestStatus,
                                RequestCreator = request.RequestCreator,
                                RequestByCaption = request.RequestByCaption,
                                RequestStatusCss = request.RequestStatusCss,
                                RequestStatusCaption = request.RequestStatusCaption,
                                IsDefaultImg = request.IsDefaultImg,
                                EntityValue = FormatEntityValue(request.EntityValue, data)
                            };

                            // Request ids come from the text after "?ID="; RequestId is left unset
                            // when that text is not a valid Guid.
                            var id = GetIdFromLink(attachedInfo.RequestLink);
                            if (!string.IsNullOrEmpty(id))
                            {
                                if (Guid.TryParse(id, out var iD))
                                {
                                    attachedInfo.RequestId = iD;
                                }
                            }

                            attachedObjectArray.Items.Add(attachedInfo);
                        }
                    }

                    // ensure there is a Item link
                    if (data.EntityInfo.ItemInfo?.FirstOrDefault()?.ItemLink != null)
                    {
                        var attachedObjectArray = new SocialAttachedArray { Type = SocialAttachmentType.item };
                        post.AttachedObjects.Add(attachedObjectArray);

                        foreach (var item in data.EntityInfo.ItemInfo)
                        {
                            var attachedInfo = new SocialAttachedItem
                            {
                                FriendlyName = item.ItemTitle,
                                ItemLink = item.ItemLink,
                                ItemTitle = item.ItemTitle,
                                ItemImgSrc = item.ItemImgSrc,
                                ItemStatus = item.ItemStatus,
                                ItemCreator = item.ItemCreator,
                                ItemStatusCss = item.ItemStatusCss,
                                ItemAssortment = item.ItemAssortment,
                                ItemCreationDate = item.ItemCreationDate,
                                EntityValue = FormatEntityValue(item.EntityValue, data)
                            };

                            attachedObjectArray.Items.Add(attachedInfo);
                        }
                    }

                    // ensure there is a Opportunity link
                    if (data.EntityInfo.OpportunityInfo?.FirstOrDefault()?.OppLink != null)
                    {
                        var attachedObjectArray = new SocialAttachedArray { Type = SocialAttachmentType.opportunity };
                        post.AttachedObjects.Add(attachedObjectArray);

                        foreach (var opportunity in data.EntityInfo.OpportunityInfo)
                        {
                            var attachedInfo = new SocialAttachedOpportunity
                            {
                                FriendlyName = opportunity.OppTitle,
                                OppAcct = opportunity.OppAcct,
                                OppCode = opportunity.OppCode,
                                OppDeal = opportunity.OppDeal,
                                OppDesc = opportunity.OppDesc,
                                OppLink = opportunity.OppLink,
                                OppOwner = opportunity.OppOwner,
                                OppTitle = opportunity.OppTitle,
                                OppImgSrc = opportunity.OppImgSrc,
                                OppDealCss = opportunity.OppDealCss,
                                OppDealCaption = opportunity.OppDealCaption,
                                OppOwnerCaption = opportunity.OppOwnerCaption,
                                EntityValue = FormatEntityValue(opportunity.EntityValue, data)
                            };

                            attachedObjectArray.Items.Add(attachedInfo);
                        }
                    }

                    // ensure there is a Poll
                    if (data.EntityInfo.PollInfo != null && !data.EntityInfo.PollInfo.PollID.Equals(Guid.Empty.ToString()))
                    {
                        var attachedObjectArray = new SocialAttachedArray { Type = SocialAttachmentType.poll };
                        post.AttachedObjects.Add(attachedObjectArray);

                        var pollInfo = new SocialAttachedPollInfo()
                        {
                            PollID = data.EntityInfo.PollInfo.PollID,
                            PollAnsWers = data.EntityInfo.PollInfo.PollAnsWers,
                            PollType = (PollType)data.EntityInfo.PollInfo.PollType,
                            PollStatus = (PollStatus)data.EntityInfo.PollInfo.PollStatus,
                            PollQuestion = data.EntityInfo.PollInfo.PollQuestion,
                            PollExpiryCaption = data.EntityInfo.PollInfo.PollExpiryCaption,
                            PollPictureUrl = data.EntityInfo.PollInfo.PollPictureUrl,
                            PollVoteCount = data.EntityInfo.PollInfo.PollVoteCount,
                            IsVoted = data.EntityInfo.PollInfo.IsVoted,
                            PollVoteChartUrl = data.EntityInfo.PollInfo.PollVoteChart,
                            PollMaxRangeLabel = data.EntityInfo.PollInfo.PollMaxRangeLabel,
                            PollMinRangeLabel = data.EntityInfo.PollInfo.PollMinRangeLabel,
                            PollRunningExpiryCaption = data.EntityInfo.PollInfo.PollRunningExpiryCaption,
                            VoteCloseImageSource = data.EntityInfo.PollInfo.VoteCloseImageSource,
                            VoteCloseMessage = data.EntityInfo.PollInfo.VoteCloseMessage,
                            PollResultType = (PollResultType)data.EntityInfo.PollInfo.PollResultType,
                            ThankYouMessage = data.EntityInfo.PollInfo.ThankYouMessage,
                            AfterVoteMessage = data.EntityInfo.PollInfo.AfterVoteMessage,
                            IsPollCreator = data.EntityInfo.PollInfo.IsPollCreator,
                            YouVotedMessage = data.EntityInfo.PollInfo.YouVotedMessage
                        };
                        attachedObjectArray.Items.Add(pollInfo);
                    }
                }

                // The image list is preferred. Only when it is missing or starts with null is a
                // single photo built from the preview fields, and only when both the preview file
                // name and the preview image are present.
                if (data.ImageAttachmentData?.FirstOrDefault() != null)
                {
                    var attachedObjectArray = new SocialAttachedArray { Type = SocialAttachmentType.photo };
                    post.AttachedObjects.Add(attachedObjectArray);

                    foreach (var image in data.ImageAttachmentData)
                    {
                        var attachedInfo = new SocialAttachedPhoto
                        {
                            attachmentFileName = image.attachmentFileName,
                            attachmentID = image.attachmentID,
                            src = image.src,
                            thumbNail = image.thumbNail,
                        };

                        attachedObjectArray.Items.Add(attachedInfo);
                    }
                }
                else if (!string.IsNullOrEmpty(data.previewAttFileName) && !string.IsNullOrEmpty(data.attachmentImagePreview))
                {
                    var attachedObjectArray = new SocialAttachedArray { Type = SocialAttachmentType.photo };
                    post.AttachedObjects.Add(attachedObjectArray);

                    attachedObjectArray.Items.Add(new SocialAttachedPhoto()
                    {
                        attachmentFileName = data.previewAttFileName,
                        attachmentID = data.previewAttachmentID,
                        src = data.attachmentImagePreview,
                        thumbNail = data.attachmentImagePreview
                    });
                }

                // File attachments are kept apart from photos; the display name prefers the full
                // file name when the server sends one.
                if (data.AttachmentData?.FirstOrDefault() != null)
                {
                    var attachedObjectArray = new SocialAttachedArray { Type = SocialAttachmentType.attachment };
                    post.AttachedObjects.Add(attachedObjectArray);

                    foreach (var attachment in data.AttachmentData)
                    {
                        var attachedInfo = new SocialAttachedAttachment()
                        {
                            attachmentID = attachment.attachmentID,
                            attachmentURL = attachment.attachmentURL,
                            attachmentIcon = attachment.attachmentIcon,
                            attachmentSize = attachment.attachmentSize,
                            attachmentFileName = string.IsNullOrEmpty(attachment.attachmentFileFullName) ? attachment.attachmentFileName : attachment.attachmentFileFullName
                        };

                        attachedObjectArray.Items.Add(attachedInfo);
                    }
                }
            }

            // LikeInfo is never null, since the mapper returns a default object for missing like
            // data.
            post.LikeInfo = GetLikeInfoFromData(data.LikeInfo);

            // Handle sender
            post.SenderImageURL = data.ImageSource;
            post.SenderName = data.CreatorName;

            if (!string.IsNullOrEmpty(data.CreatorLink))
            {
                // A creator link containing "?groupid=", in any case, marks a post sent by a
                // group. Such posts take a group Guid, or null when it does not parse, and a
                // resource id of 0; other posts take the resource id from "?ID=".
                post.SenderIsGroup = data.CreatorLink.ToLowerInvariant().Contains("?groupid=");
                if (post.SenderIsGroup)
                {
                    post.SenderGroupId = GetGroupIdFromCreatorLink(data.CreatorLink);
                    post.SenderResId = 0;
                }
                else
                {
                    post.SenderResId = GetResIdFromCreatorLink(data.CreatorLink);
                }
            }

            // The unformatted text is kept so the paging cursor and the post carry the same date
            // string.
            post.CreatedDateUnformatted = data.CreatedDate ?? data.Date;
            // DateTime.Parse throws when both CreatedDate and Date are null or unreadable, so
            // every mapped post needs one of them.
            post.CreatedDate = DateTime.Parse(data.CreatedDate ?? data.Date);
            post.CreatedDateFormatted = data.CreatedDateFormatted ?? data.DateFormatted;

            post.CreatedByFormatted = data.CreatedByCaption;

            post.Labels = data.Labels;

            // Per-type overrides run after the common fields, so they win: request posts take
            // their sender id from the request's creator, news posts replace title, content and
            // sender image with the document's, and reminders swap their identifier for the parent
            // request id.
            if (post.Type == PostType.request)
            {
                if (data.RequestInfo != null)
                {
                    var request = new SocialAttachedRequest();
                    request.Id = data.RequestInfo.ID;
                    request.RequestDescription = data.RequestInfo.Description;
                    request.TypeDescription = data.RequestInfo.TypeDescription;
                    request.EntityType = data.RequestInfo.Type;
                    request.creatorResId = data.RequestInfo.Creator;
                    request.creatorName = data.RequestInfo.CreatorName;
                    request.Status = data.RequestInfo.Status;
                    request.StatusDescription = data.RequestInfo.StatusDescription;
                    request.StatusClass = data.RequestInfo.StatusClass;
                    request.NextActionDescription = data.NextActionButtonCaption;
                    request.ActionDescription = data.ActionDescription;
                    post.SenderResId = data.RequestInfo.Creator;
                    post.RequestInfo = request;
                }
            }
            else if (post.Type == PostType.news)
            {
                if (data.NewsInfo != null)
                {
                    post.Title = data.NewsInfo.DocTitle;
                    post.Content = data.NewsInfo.DocText;
                    post.SenderImageURL = data.NewsInfo.DocImgSrc;

                    var attachment = new SocialAttachedDocument();
                    attachment.ImageSource = data.NewsInfo.DocImgSrc;
                    attachment.Title = data.NewsInfo.DocTitle;
                    attachment.Link = data.NewsInfo.DocLink;

                    var attachedArray = new SocialAttachedArray() { Type = SocialAttachmentType.document };
                    attachedArray.Items.Add(attachment);

                    // The news document is appended after any attachments added above, so it comes
                    // last in AttachedObjects.
                    post.AttachedObjects.Add(attachedArray);
                }
            }
            else if (post.Type == PostType.reminder)
            {
                // Reminder titles combine caption and timer as "Caption (Timer)", and the
                // displayed date becomes the calendar start date.
                post.Title = data.CalendarCaption + " (" + data.CalendarTimer + ")";
                post.CreatedDateFormatted = data.CalendarStartDateFormatted;
                post.DismissCaption = data.DismissCaption;
                post.ParentRequestID = data.ParentRequestID;
                post.Identifier = data.ParentRequestID;
            }
            else if (post.Type == PostType.realNews)
            {
                post.Title = data.Title;
                post.Summary = data.Summary;
                post.ImageSource = data.NewsContentImgSrc;
                // Real-news posts need a parseable ModifiedDate; DateTime.Parse throws otherwise.
                post.ModifiedDate = DateTime.Parse(data.ModifiedDate);
            }

            if (data.SharedWithInfo != null)
            {
                // The separator before the last name is the server's "and" caption with a leading
                // space, or a comma when the caption is blank. Names A, B and C give "Shared: A, B
                // and C"; with a blank caption they give "Shared: A, B, C".
                var and = string.IsNullOrWhiteSpace(data.SharedWithInfo.AndCaption) ? "," : " " + data.SharedWithInfo.AndCaption;
                if (post.Type == PostType.realNews)
                {
                    post.SharedWithLabel = data.SharedWithInfo.WrittenForCaption + " ";
                }
                else
                {
                    // The label prefix is the server's caption plus a space, or the translated
                    // "Shared" followed by ": " when the caption is blank; real-news posts use the
                    // written-for caption instead.
                    post.SharedWithLabel = string.IsNullOrWhiteSpace(data.SharedWithInfo.SharedWithCaption) ? Translator.Translate("35897", "Shared") + ": " : data.SharedWithInfo.SharedWithCaption + " ";
                }

                post.SharedWith = new List<SocialSharedWith>();

                var first = true;
                foreach (var shared in data.SharedWithInfo.SharedWithList)
                {
                    var sharedWith = new SocialSharedWith();
                    sharedWith.Identity = shared.IdentityID;
                    sharedWith.Name = shared.Name;
                    sharedWith.IdentityType = shared.IdentityType;
                    sharedWith.ImageSource = shared.ImageSource;

                    if (first)
                    {
                        post.SharedWithLabel = post.SharedWithLabel + sharedWith.Name;

                        first = false;
                    }
                    else if (data.SharedWithInfo.SharedWithList.IndexOf(shared) == data.SharedWithInfo.SharedWithList.Count - 1)
                    {
                        post.SharedWithLabel = post.SharedWithLabel + and + " " + sharedWith.Name;
                    }
                    else
                    {
                        post.SharedWithLabel = post.SharedWithLabel + ", " + sharedWith.Name;
                    }

                    post.SharedWith.Add(sharedWith);
                }
            }
            // Comments are mapped with their dates left as formatted text, and entries that map to
            // null are dropped.
            if (data.Comments != null)
            {
                post.Comments = new List<SocialComment>();
                foreach (var item in data.Comments)
                {
                    var comment = GetCommentFromData(item, true);
                    if (comment != null)
                    {
                        post.Comments.Add(comment);
                    }
                }
            }

            return post;
        }

        /// <summary>
        /// Merges one style into another: color is copied only when set, since Transparent means
        /// "no color" here, and excludeColor is false. Font attributes are OR-combined, and
        /// underline is only ever switched on, never off.
        /// </summary>
        private static void CopyStyle(ContentStyle from, ContentStyle to, bool excludeColor = false)
        {
            if (!excludeColor && from.Color != Color.Transparent)
            {
                to.Color = from.Color;
            }

            to.FontAttributes |= from.FontAttributes;

            if (from.HasUnderLine)
            {
                to.HasUnderLine = from.HasUnderLine;
            }
        }

        /// <summary>
        /// Makes style runs non-overlapping. The first pass folds runs with the same offset and
        /// length into one, marking the absorbed runs Skip. The second pass splits nested runs so
        /// each part carries the combined attributes. The method then calls itself once with
        /// secondPassDone set, to fold duplicates the split produced, and returns the runs sorted
        /// by offset.
        /// </summary>
        private static List<ContentStyle> FixOverlappingStyles(List<ContentStyle> currentStyles, bool secondPassDone)
        {
            var firstPassStyles = new List<ContentStyle>();

            // if there number of values is the same, we can assume the styles are the same as well
            // this will newer be perfect but it handles most cases.
            foreach (var style in currentStyles.OrderBy(s => s.OffSet).ThenByDescending(s => s.Length))
            {
                if (style.Skip)
                    continue;

                // Skip flags are set on the shared ContentStyle objects, so an absorbed run stays
                // skipped when the same objects are passed through again.
                var matching = currentStyles.Where(s => !s.Id.Equals(style.Id) && !s.Skip && s.OffSet == style.OffSet && s.Length == style.Length);

                if (matching != null && matching.Any())
                {
                    foreach (var otherStyle in matching.ToList())
                    {
                        if (otherStyle.Length == style.Length)
                        {
                            CopyStyle(otherStyle, style);
                            otherStyle.Skip = true;

                            if (!firstPassStyles.Any(s => s.Id.Equals(style.Id)))
                            {
                                firstPassStyles.Add(style);
                            }
                        }
                    }

                    continue;
                }

                firstPassStyles.Add(style);
            }

            if (secondPassDone)
                return firstPassStyles;

            var secondPassStyles = new List<ContentStyle>();

            // sort the styles by offset and length. Loop through the styles
            foreach (var passOneStyle in firstPassStyles.OrderBy(s => s.Length).ThenByDescending(s => s.OffSet).ToList())
            {
                var test = firstPassStyles.FirstOrDefault(s => !s.Id.Equals(passOneStyle.Id) && s.OffSet == passOneStyle.OffSet && s.Length > passOneStyle.Length);
                // if the start position is the same, but the style gets bigger copy the value and adjust the offset of the larger style.
                if (test != null)
                {
                    // Bold at offset 0 length 10 and italic at offset 0 length 4: the italic run
                    // also gets bold, and the bold run shrinks to offset 4 length 6.
                    CopyStyle(test, passOneStyle);
                    test.OffSet = test.OffSet + passOneStyle.Length;
                    test.Length = test.Length - passOneStyle.Length;

                    if (!secondPassStyles.Any(s => s.Id.Equals(passOneStyle.Id)))
                    {
                        secondPassStyles.Add(passOneStyle);
                    }

                    if (!secondPassStyles.Any(s => s.Id.Equals(test.Id)))
                    {
                        secondPassStyles.Add(test);
                    }
                }
                // this item is in between other styles.  This one kills the previous items
                else
                {
                    // Runs that start before this one and reach past its start enclose it, or
                    // overlap its start.
                    var test2 =
                        firstPassStyles.Where(s => !s.Id.Equals(passOneStyle.Id) && s.OffSet < passOneStyle.OffSet && passOneStyle.OffSet < s.OffSet + s.Length);
                    if (test2 != null && test2.Count() > 0)
                    {
                        foreach (var secondStyle in test2)
                        {
                            var tmp = secondStyle.Length;
                            CopyStyle(secondStyle, passOneStyle);
                            // Underline at offset 0 length 10 around bold at offset 3 length 2:
                            // bold gains underline and the underline run is cut to length 3. Since
                            // 3 + 2 < 10, a new underline-only run covers offset 5 length 5.
                            secondStyle.Length = passOneStyle.OffSet - secondStyle.OffSet;

                            if ((secondStyle.Length + passOneStyle.Length) < tmp)
                            {
                                var tmpStyle = new ContentStyle
                                {
                                    Color = secondStyle.Color,
                                    FontAttributes = secondStyle.FontAttributes,
                                    HasUnderLine = secondStyle.HasUnderLine,
                                    Id = Guid.NewGuid(),
                                    IsOrderedListItem = secondStyle.IsOrderedListItem,
                                    IsUnorderedListItem = secondStyle.IsUnorderedListItem,
                                    OrderedListItemNumber = secondStyle.OrderedListItemNumber,
                                    Length = tmp - (secondStyle.Length + passOneStyle.Length),
                                    OffSet = passOneStyle.OffSet + passOneStyle.Length
                                };

                                secondPassStyles.Add(tmpStyle);
                            }

                            if (!secondPassStyles.Any(s => s.Id.Equals(passOneStyle.Id)))
                            {
                                secondPassStyles.Add(passOneStyle);
                            }
                        }
                    }
                    else // new style is disconnected from all previous styles
                    {
                        if (!secondPassStyles.Any(s => s.Id.Equals(passOneStyle.Id)))
                        {
                            secondPassStyles.Add(passOneStyle);
                        }
                    }
                }
            }

            var returnAdjustedStyles = new List<ContentStyle>();
            if (secondPassDone)
            {
                returnAdjustedStyles = secondPassStyles;
            }
            else
            {
                // Only the outer call reaches this point, so the recursive call does the first
                // pass alone, on the split runs.
                returnAdjustedStyles = FixOverlappingStyles(secondPassStyles, true);
            }

            return returnAdjustedStyles.OrderBy(s => s.OffSet).ToList();
        }

        /// <summary>
        /// Converts metadata content blocks into SocialContentBlocks whose Styles cover the text as
        /// ordered runs and whose Entities mark links. Incoming offsets and lengths count text
        /// elements, so a surrogate-pair emoji counts as one, while C# strings count UTF-16 units.
        /// Both styles and entities are therefore widened by the difference.
        /// </summary>
        private static List<SocialContentBlock> PrepareRichTextPostData(SocialMetaData data)
        {
            var contentBlocks = new List<SocialContentBlock>();

            // Ensure there is a Content link
            if (data != null && data.Properties != null && data.Properties.Content != null)
            {
                foreach (var block in data.Properties.Content)
                {
                    var contentBlock = new SocialContentBlock()
                    {
                        Key = block.Key,
                        Text = block.Text
                    };

                    //Add any entities to the content block
                    if (block.EntityRanges != null)
                    {
                        // Entities are copied with their incoming offsets; they are converted to
                        // UTF-16 positions only after the style runs are fixed.
                        var firstEntity = block.EntityRanges.FirstOrDefault();
                        if (firstEntity != null)
                        {
                            foreach (var entity in block.EntityRanges)
                            {
                                contentBlock.Entities.Add(new EntityStyle()
                                {
                                    OffSet = entity.Offset,
                                    Length = entity.Length,
                                    URL = entity.URL,
                                    Title = entity.Title
                                });
                            }
                        }
                    }

                    if (block.InlineStyleRanges != null)
                    {
                        var last = 0;
                        foreach (var style in block.InlineStyleRanges)
                        {
                            var theStyle = new ContentStyle
                            {
                                Color = Color.Transparent,
                                OffSet = style.Offset,
                                Length = style.Length
                            };

                            // Offset plus length must fit within Text, or Substring throws
                            // ArgumentOutOfRangeException. For "😀 bold" with a style at offset 2
                            // length 4: the prefix "😀" is two chars but one element, so the offset
                            // becomes 3 and the run covers "bold".
                            var sampleText = block.Text.Substring(theStyle.OffSet, theStyle.Length);
                            var len = new StringInfo(sampleText);
                            if (len.LengthInTextElements < sampleText.Length)
                            {
                                theStyle.Length = theStyle.Length + (sampleText.Length - len.LengthInTextElements);
                            }

                            var siteText = block.Text.Substring(0, theStyle.OffSet);
                            len = new StringInfo(siteText);
                            if (len.LengthInTextElements < siteText.Length)
                            {
                                theStyle.OffSet = theStyle.OffSet + (siteText.Length - len.LengthInTextElements);
                            }

                            // get the style information
                            if ("UNDERLINE".Equals(style.Style))
                            {
                                theStyle.HasUnderLine = true;
                            }

                            // A "color-rgb(r,g,b)" style with exactly three parts becomes a color;
                            // values that fail to parse leave the run Transparent.
                            if (style.Style.StartsWith("color-rgb", StringComparison.Ordinal))
                            {
                                var parts = style.Style.Replace("color-rgb(", "").Replace(")", "").Split(',');
                                if (parts.Length == 3)
                                {
                                    try
                                    {
                                        theStyle.Color = Color.FromRgb(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
                                    }
                                    catch (Exception)
                                    { }
                                }
                            }

                            // BOLD and ITALIC add their font attribute; other style names,
                            // underline and color included, add nothing here.
                            theStyle.FontAttributes |= "BOLD".Equals(style.Style)
                                ? FontAttributes.Bold
                                : ("ITALIC".Equals(style.Style) ? FontAttributes.Italic : FontAttributes.None);

                            contentBlock.Styles.Add(theStyle);

                            // add the non styled area of the content
                            if (theStyle.OffSet > last)
                            {
                                var notStyled = new ContentStyle
                                {
                                    Color = Color.Transparent,
                                    HasUnderLine = false,
                                    FontAttributes = FontAttributes.None,
                                    OffSet = last,
                                    Length = theStyle.OffSet - last
                                };

                                var index = contentBlock.Styles.IndexOf(theStyle);

                                contentBlock.Styles.Insert(index, notStyled);
                            }

                            // The next gap is measured from the end of this run, so overlapping
                            // runs produce no gap fill.
                            last = theStyle.OffSet + theStyle.Length;
                        }

                        // grab the last chunk of text and set to plain
                        if (last < block.Text.Length)
                        {
                            var notStyled = new ContentStyle
                            {
                                HasUnderLine = false,
                                Color = Color.Transparent,
                                FontAttributes = FontAttributes.None,
                                OffSet = last,
                                Length = block.Text.Length - last
                            };

                            if (notStyled.Length > 0)
                            {
                                contentBlock.Styles.Add(notStyled);
                            }
                        }

                        // Reached with no runs only when the block has an empty style list; a
                        // non-empty text then gets one plain run over the whole text. A null style
                        // list leaves Styles empty.
                        if (!contentBlock.Styles.Any())
                        {
                            var notStyled = new ContentStyle
                            {
                                HasUnderLine = false,
                                FontAttributes = FontAttributes.None,
                                OffSet = 0,
                                Length = block.Text.Length
                            };

                            if (notStyled.Length > 0)
                            {
                                contentBlock.Styles.Add(notStyled);
                            }
                        }

                        // if this item is type ordered or unordered list, mark the
                        // first item with the values so the label is not made more than once
                        if ("unordered-list-item".Equals(block.Type))
                        {
                            var first = contentBlock.Styles.FirstOrDefault();
                            if (first != null)
                            {
                                first.IsUnorderedListItem = true;
                                first.Level = block.Depth;
                            }
                        }
                        else if ("ordered-list-item".Equals(block.Type))
                        {
                            var first = contentBlock.Styles.FirstOrDefault();
                            if (first != null)
                            {
                                first.IsOrderedListItem = true;
                                first.Level = block.Depth;
                            }
                        }
                    }

                    // ensure we don't have any overlappiung styles
                    contentBlock.Styles = FixOverlappingStyles(contentBlock.Styles, false);

                    // fix entity values if the char length was different
                    foreach (var entity in contentBlock.Entities)
                    {
                        // Entities get the same element-to-char widening as styles, and the same
                        // Substring bounds apply.
                        var sampleText = block.Text.Substring(entity.OffSet, entity.Length);
                        var len = new StringInfo(sampleText);
                        if (len.LengthInTextElements < sampleText.Length)
                        {
                            entity.Length = entity.Length + (sampleText.Length - len.LengthInTextElements);
                        }

                        var siteText = block.Text.Substring(0, entity.OffSet);
                        len = new StringInfo(siteText);
                        if (len.LengthInTextElements < siteText.Length)
                        {
                            entity.OffSet = entity.OffSet + (siteText.Length - len.LengthInTextElements);
                        }

                        // When no run starts exactly at an entity, the run that starts just before
                        // it is split so the entity gets its own run. For plain 0–10 and an entity
                        // at offset 4 length 3, the result is 0–4, a new attribute-free run 4–7,
                        // and 7–10 keeping the font and underline but not the color.
                        if (contentBlock.Styles.FirstOrDefault(s => s.OffSet == entity.OffSet) == null)
                        {
                            var style = contentBlock.Styles.LastOrDefault(s => s.OffSet < entity.OffSet);
                            if (style != null)
                            {
                                var newStyle = new ContentStyle { OffSet = entity.OffSet, Length = entity.Length };
                                var index = contentBlock.Styles.IndexOf(style);

                                contentBlock.Styles.Insert(index + 1, newStyle);

                                if (style.OffSet + style.Length >= entity.OffSet + entity.Length)
                                {
                                    if (style.OffSet + style.Length > entity.OffSet + entity.Length)
                                    {
                                        var newEndStyle = new ContentStyle();
                                        newEndStyle.FontAttributes = style.FontAttributes;
                                        newEndStyle.HasUnderLine = style.HasUnderLine;
                                        newEndStyle.OffSet = newStyle.OffSet + newStyle.Length;
                                        newEndStyle.Length = (style.OffSet + style.Length) - newEndStyle.OffSet;

                                        var idx = contentBlock.Styles.IndexOf(newStyle);
                                        contentBlock.Styles.Insert(idx + 1, newEndStyle);

                                    }
                                    style.Length = newStyle.OffSet - style.OffSet;
                                }
                                else
                                {
                                    // When the entity runs past the end of the run it starts in,
                                    // its new run is clipped to that run's end.
                                    newStyle.Length = style.Length - (newStyle.OffSet - style.OffSet);
                                    style.Length = newStyle.OffSet - style.OffSet;
                                }
                            }
                        }
                    }

                    contentBlocks.Add(contentBlock);
                }
            }

            return contentBlocks;
        }

        /// <summary>
        /// Always returns an object: null data gives a default SocialLikeInfo, and Likes stays
        /// unset when the server sends no like list.
        /// </summary>
        private SocialLikeInfo GetLikeInfoFromData(SocialLikeInfoData data)
        {
            var likeInfo = new SocialLikeInfo();
            if (data != null)
            {
                likeInfo.NumberOfLikes = data.LikeCount;
                likeInfo.LikeStatus = data.LikeStatus;
                if (data.LikeList != null)
                {
                    likeInfo.Likes = new List<SocialSharedWith>();
                    foreach (var like in data.LikeList)
                    {
                        var sharedWith = new SocialSharedWith();
                        sharedWith.Identity = like.IdentityID;
                        sharedWith.Name = like.Name;
                        sharedWith.IdentityType = like.IdentityType;
                        sharedWith.ImageSource = like.ImageSource;

                        likeInfo.Likes.Add(sharedWith);
                    }
                }
            }

            return likeInfo;
        }

        /// <summary>
        /// Keeps only Id and Text of a newly created post; the other fields stay at their defaults.
        /// </summary>
        private SocialPost GetPostFromData(SocialPostData data)
        {
            return new SocialPost
            {
                Identifier = data.Id,
                Content = data.Text
            };
        }

        /// <summary>
        /// Maps the alternate group shape; only identifier, title and description are available
        /// from it.
        /// </summary>
        private SocialGroup GetGroupFromAlternateData(SocialAlternateGroupData data)
        {
            return new SocialGroup
            {
                Identifier = data.Id,
                Title = data.Name,
                FullDescription = data.Description
            };
        }

        /// <summary>
        /// Maps a catalogue group; data.GroupInfo is read without a check, so each entry must carry
        /// it.
        /// </summary>
        private SocialGroup GetGroupFromData(SocialGroupData data)
        {
            return new SocialGroup
            {
                Identifier = data.Id,
                Title = data.GroupInfo.GroupTitle,
                FullDescription = data.GroupInfo.GroupFullDesc,
                ImageSource = data.GroupInfo.GroupImgSrc,
                HasDefaultImage = data.GroupInfo.IsDefaultImage,
                IsAdmin = data.IsAdmin,
                UserIsMember = data.IsUserMember,
                IsMandatory = data.IsMandatory,
                OwnerName = data.OwnerName
            };
        }

        /// <summary>
        /// Maps a comment and, recursively, its parent. With dateIsFormatted the server date text
        /// is stored as DateFormatted without parsing; otherwise it is parsed, and DateTime.Parse
        /// throws on bad text. A null item returns null, which also ends the parent chain.
        /// </summary>
        private SocialComment GetCommentFromData(SocialCommentData item, bool dateIsFormatted)
        {
            if (item == null)
                return null;

            var comment = new SocialComment();
            comment.Content = item.Text;
            comment.Identifier = item.Id;

            if (dateIsFormatted)
            {
                comment.DateFormatted = item.CreatedDate;
            }
            else
            {
                comment.Date = DateTime.Parse(item.CreatedDate);
            }

            comment.SenderName = item.CreatorName;
            comment.SenderResId = GetResIdFromCreatorLink(item.CreatorLink);
            comment.SenderImageURL = item.ImageSource;
            comment.ParentComment = GetCommentFromData(item.ParentComment, dateIsFormatted);
            comment.LikeInfo = GetLikeInfoFromData(item.LikeInfo);
            comment.CanDelete = item.CanDelete;
            comment.ContentBlocks = PrepareRichTextPostData(item.MetaData);
            return comment;
        }

        /// <summary>
        /// Returns the text after a case-sensitive "?ID=", for example "page?ID=abc" gives "abc",
        /// or an empty string when the link is empty or lacks the marker.
        /// </summary>
        private string GetIdFromLink(string creatorLink)
        {
            if (!string.IsNullOrEmpty(creatorLink))
            {
                var index = creatorLink.IndexOf("?ID=", StringComparison.Ordinal);
                if (index != -1)
                {
                    return creatorLink.Substring(index + 4);
                }
            }

            return "";
        }

        /// <summary>
        /// Finds "?groupid=" in any case and parses the rest as a Guid. It returns null when the
        /// marker is missing or when the rest is not only a Guid, for example when further query
        /// parameters follow.
        /// </summary>
        private Guid? GetGroupIdFromCreatorLink(string creatorLink)
        {
            if (!string.IsNullOrEmpty(creatorLink))
            {
                var index = creatorLink.IndexOf("?groupid=", StringComparison.OrdinalIgnoreCase);
                if (index != -1)
                {
                    if (Guid.TryParse(creatorLink.Substring(index + 9), out var result))
                    {
                        return result;
                    }

                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the entity's own value, or the post-level EntityInfo value when that is blank, and
        /// strips braces: "{ABC}" becomes "ABC". The fallback must be non-null, or Replace throws.
        /// </summary>
        private string FormatEntityValue(string entityValue, SocialPostData post)
        {
            var value = !string.IsNullOrWhiteSpace(entityValue) ? entityValue : post.EntityInfo.EntityValue;

            return value.Replace("{", "").Replace("}", "");
        }

        /// <summary>
        /// Reads the integer after "?ID="; "x?ID=123" gives 123, while "x?ID=123&amp;y=1" or a
        /// missing marker gives 0. This IndexOf overload compares using the current culture.
        /// </summary>
        private int GetResIdFromCreatorLink(string creatorLink)
        {
            if (!string.IsNullOrEmpty(creatorLink))
            {
                var index = creatorLink.IndexOf("?ID=");
                if (index != -1)
                {
                    int.TryParse(creatorLink.Substring(index + 4), out var value);

                    return value;
                }
            }

            return 0;
        }

        /// <summary>
        /// Maps entity rows into attachment containers per kind, and returns an empty list for
        /// kinds it does not handle. isSearch picks the fields present in search results rather
        /// than recent lists: Subject and ID instead of Description and DocumentID for documents,
        /// and the country-specific description for items.
        /// </summary>
        private List<AttachedObjectContainer> HandleEntityResultData(SocialAttachmentType type, List<EntityListData> data, bool isSearch = false)
        {
            var results = new List<AttachedObjectContainer>();

            if (type == SocialAttachmentType.account)
            {
                foreach (var account in data)
                {
                    results.Add(new AttachedObjectContainer()
                    {
                        Title = account.AccountName,
                        SubTitle = account.VisitCity,
                        Identifier = account.ID.ToString(),
                        Type = SocialAttachmentType.account
                    });
                }
            }
            else if (type == SocialAttachmentType.document)
            {
                foreach (var document in data)
                {
                    var objectContainer = new AttachedObjectContainer
                    {
                        SubTitle = document.DocumentTypeDescription
                    };
                    if (isSearch)
                    {
                        objectContainer.Title = document.Subject;
                        objectContainer.Identifier = document.ID.ToString();
                    }
                    else
                    {
                        objectContainer.Title = document.Description;
                        objectContainer.Identifier = document.DocumentID;
                    }

                    objectContainer.Type = SocialAttachmentType.document;

                    results.Add(objectContainer);
                }
            }
            else if (type == SocialAttachmentType.item)
            {
                foreach (var item in data)
                {
                    var objectContainer = new AttachedObjectContainer()
                    {
                        SubTitle = item.ItemCode
                    };
                    if (isSearch)
                    {
                        objectContainer.Title = item.CountrySpecificDescription;
                        objectContainer.Identifier = item.ItemCode;
                    }
                    else
                    {
                        objectContainer.Title = item.Description;
                        objectContainer.Identifier = item.ItemCode;
                    }
                    objectContainer.Type = SocialAttachmentType.item;

                    results.Add(objectContainer);
                }
            }
            else if (type == SocialAttachmentType.project)
            {
                foreach (var project in data)
                {
                    var objectContainer = new AttachedObjectContainer()
                    {
                        SubTitle = project.ProjectNumber,
                        Title = (project.Description ?? project.ProjectDescription) + " - " + project.ProjectNumber,
                        Identifier = project.ProjectNumber,
                        Type = SocialAttachmentType.project
                    };
                    results.Add(objectContainer);
                }
            }

            return results;
        }

        /// <summary>
        /// Adds any missing opening or closing brace: "abc" becomes "{abc}", "{abc" becomes
        /// "{abc}", and "{abc}" is unchanged. A null value throws on StartsWith.
        /// </summary>
        private string EnsureBraces(string value)
        {
            var validGuid = new StringBuilder();

            if (!value.StartsWith("{"))
            {
                validGuid.Append('{');
            }

            validGuid.Append(value);

            if (!value.EndsWith("}"))
            {
                validGuid.Append('}');
            }

            return validGuid.ToString();
        }
    }
}
