/*
 * Tests how SocialRepository fetches the feed. FakeExternalDataSource answers endpoints from a
 * table and records every endpoint asked. FakeApplicationInfo supplies the server version and the
 * signed-in user, the only parts of the app the repository reads. The tests check the endpoint
 * chosen per filter, the paging cursor, and the switch on server version for news. They also check
 * how raw SocialPostData becomes posts: identifier, content, sender from the creator link or the
 * request creator, and style ranges.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Models;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.DataModels;
using TorveDor.Social.Helpers;
using TorveDor.Social.Repositories;
using Xunit;

namespace TorveDor.Social.Tests
{
    /// <summary>
    /// Answers the repository's /api calls from a table and records what was asked.
    /// </summary>
    public class FakeExternalDataSource : IExternalDataSource
    {
        public List<string> Asked { get; } = new List<string>();

        public Dictionary<string, object> Answers { get; } = new Dictionary<string, object>();

        /// <summary>
        /// The endpoint is recorded before the lookup. A missing entry, or an answer of another
        /// type, yields null rather than an exception.
        /// </summary>
        private Task<T> Answer<T>(string endpoint) where T : class
        {
            Asked.Add(endpoint);
            Answers.TryGetValue(endpoint, out var answer);
            return Task.FromResult(answer as T);
        }

        public Task<T> GetEntityAsync<T>(string endpoint, CancellationToken cancellationToken) where T : class => Answer<T>(endpoint);

        public Task<T> GetListAsync<T>(string endpoint, CancellationToken cancellationToken) where T : class => Answer<T>(endpoint);

        public Task<T> PostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class => Answer<T>(endpoint);

        /// <summary>
        /// The untyped post also goes through Answer, so it is recorded like the others.
        /// </summary>
        public Task PostAsync(string endPoint, string postData, CancellationToken cancellationToken) => Answer<object>(endPoint);

        /// <summary>
        /// These members throw, so any use of them fails the test.
        /// </summary>
        public Task<Guid> PostImageDataAsync(string endPoint, string fileName, Stream stream, CancellationToken cancellationToken) => throw new NotSupportedException();

        public Task<Guid> PostImageDataAsync(string endPoint, string fileName, byte[] fileData, CancellationToken cancellationToken)
        {
            // The upload is recorded as the endpoint, a space and the file name, so tests can
            // count uploads with StartsWith. A new Guid serves as the uploaded file's id.
            Asked.Add(endPoint + " " + fileName);
            return Task.FromResult(Guid.NewGuid());
        }

        public Task<List<Guid>> PostEntityImageDataAsync(string endPoint, List<string> fileNames, List<Stream> files, IUploadProgress progressListener, CancellationToken cancellationToken) => throw new NotSupportedException();

        public Task<byte[]> GetFileAsync(string endpoint, CancellationToken cancellationToken) => throw new NotSupportedException();

        public Task<bool> PostSingleImageDataAsync(string endPoint, string fileName, Stream file, IUploadProgress progressListener, CancellationToken cancellationToken) => throw new NotSupportedException();
    }

    /// <summary>
    /// The signed-in user and the server version, which is all the repository reads of the app.
    /// </summary>
    public class FakeApplicationInfo : DispatchProxy
    {
        public ServerInfo Server { get; set; }

        public UserInfo User { get; set; }

        /// <summary>
        /// The proxy implements IApplicationInfo. The user has resource id 7 and a new social
        /// identity on each call.
        /// </summary>
        public static IApplicationInfo Create(double serverVersion)
        {
            var info = DispatchProxy.Create<IApplicationInfo, FakeApplicationInfo>();
            var fake = (FakeApplicationInfo)(object)info;
            fake.Server = new ServerInfo { ServerVersion = serverVersion };
            fake.User = new UserInfo { ResourceId = 7, SocialIdentity = Guid.NewGuid() };
            return info;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // Property getters reach Invoke as get_ methods, and only these two are answered.
            switch (targetMethod.Name)
            {
                case "get_ServerInfo":
                    return Server;
                case "get_UserInfo":
                    return User;
                default:
                    // Any other member returns its default: zero or false for value types, null
                    // for reference types and void.
                    return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }
    }

    /// <summary>
    /// The activity feed as the repository fetches it and turns it into posts.
    /// </summary>
    public class SocialRepositoryTests
    {
        private readonly FakeExternalDataSource _server = new FakeExternalDataSource();

        /// <summary>
        /// Each call builds a new repository over the shared _server; the server version defaults
        /// to 262.
        /// </summary>
        private SocialRepository Repository(double serverVersion = 262)
        {
            return new SocialRepository(null, _server, null, FakeApplicationInfo.Create(serverVersion), null);
        }

        private static SocialPostData Item(string id, string createdDate, string creatorLink = null, int type = (int)PostType.normal)
        {
            return new SocialPostData { Id = id, Text = "text " + id, Type = type, CreatedDate = createdDate, CreatorName = "Sender " + id, CreatorLink = creatorLink };
        }

        [Fact]
        public async Task TheFeedBecomesPostsAndTheNextPageStartsAfterTheLastOne()
        {
            // The Person link should give sender id 42. The Group link marks the sender as a group
            // and leaves the sender id at 0.
            var firstPage = new SocialPostListData
            {
                Item("a", "2026-03-01T10:00:00", "/docs/Person.aspx?ID=42"),
                Item("b", "2026-02-28T09:30:00", "/docs/Group.aspx?groupid=" + Guid.Empty.ToString().Replace("0000", "1111"))
            };
            // The first page is asked for with cursor 0.
            _server.Answers["api/feed/getposts/0"] = firstPage;
            var repository = Repository();

            var result = await repository.GetFeedForUser(FeedFilter.getposts, false);

            Assert.Equal(new[] { "a", "b" }, result.List.Select(p => p.Identifier));
            Assert.Equal(42, result.List[0].SenderResId);
            Assert.False(result.List[0].SenderIsGroup);
            Assert.True(result.List[1].SenderIsGroup);
            Assert.Equal(0, result.List[1].SenderResId);
            Assert.Equal("text a", result.List[0].Content);

            // Asks for the next page, which has no answer in the table. Only the endpoint it
            // builds is checked.
            await repository.GetFeedForUser(FeedFilter.getposts, true);

            // The cursor is the last post's created date as Unix milliseconds, read as UTC. Parse
            // with "Z" returns the matching local time, and DateTimeOffset keeps that instant, so
            // the expected value is the same in any time zone.
            var cursor = new DateTimeOffset(DateTime.Parse("2026-02-28T09:30:00Z")).ToUnixTimeMilliseconds();
            // The expected cursor is formatted as a double, the way the endpoint under test is
            // built.
            Assert.Equal($"api/feed/getposts/{(double)cursor}", _server.Asked.Last());
        }

        [Fact]
        public async Task NoNextPageIsAskedForBeforeTheFirst()
        {
            // Asking for a next page before any first page sends nothing to the server and returns
            // an empty list rather than null.
            var result = await Repository().GetFeedForUser(FeedFilter.getlist, true);

            Assert.Empty(result.List);
            Assert.Empty(_server.Asked);
        }

        /// <summary>
        /// From server version 261 on, news comes from getnewswall with page size 9, wrapped in
        /// SocialNewsWallData.Feeds; 260 uses getnews with a plain list. Both answers are set, so
        /// only the endpoint asked decides, and both give the same single post.
        /// </summary>
        [Theory]
        [InlineData(261, "api/feed/getnewswall/0?pageSize=9")]
        [InlineData(260, "api/feed/getnews/0")]
        public async Task NewsComesFromTheNewsWallFromServer261On(double serverVersion, string endpoint)
        {
            _server.Answers["api/feed/getnewswall/0?pageSize=9"] = new SocialNewsWallData { Feeds = new List<SocialPostData> { Item("n", "2026-03-01T10:00:00") } };
            _server.Answers["api/feed/getnews/0"] = new SocialPostListData { Item("n", "2026-03-01T10:00:00") };

            var result = await Repository(serverVersion).GetFeedForUser(FeedFilter.getnews, false);

            Assert.Equal(endpoint, _server.Asked.Single());
            Assert.Equal("n", result.List.Single().Identifier);
        }

        [Fact]
        public async Task ARequestPostIsSentByTheRequestCreator()
        {
            var item = Item("r", "2026-03-01T10:00:00", "/docs/Person.aspx?ID=42", (int)PostType.request);
            // For a request post the sender is the request creator, 9, not the 42 from the creator
            // link.
            item.RequestInfo = new SocialRequestInfoData { ID = "{5}", TypeDescription = "Leave", Creator = 9 };
            _server.Answers["api/feed/getwfl/0"] = new SocialPostListData { item };

            var post = (await Repository().GetFeedForUser(FeedFilter.getwfl, false)).List.Single();

            Assert.Equal(9, post.SenderResId);
            Assert.Equal("Leave", post.RequestInfo.TypeDescription);
        }

        [Fact]
        public async Task APostsLastPlainCharacterAfterAStyleIsShown()
        {
            var item = Item("s", "2026-03-01T10:00:00");
            // The bold range covers offsets 0 to 8 of the 10 characters "Well done!". The
            // repository adds a plain range for the rest, offset 9 and length 1, the "!".
            var bold = new StyleRange { Offset = 0, Length = 9, Style = "BOLD" };
            item.MetaData = new SocialMetaData { Properties = new SocialMetaDataContent { Content = new List<Block> { new Block { Text = "Well done!", InlineStyleRanges = new List<StyleRange> { bold } } } } };
            _server.Answers["api/feed/getposts/0"] = new SocialPostListData { item };

            var styles = (await Repository().GetFeedForUser(FeedFilter.getposts, false)).List.Single().ContentBlocks.Single().Styles;

            Assert.Contains(styles, s => s.OffSet == 9 && s.Length == 1);
        }
    }
}
