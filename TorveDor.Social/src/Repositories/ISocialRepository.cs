using CyveTix.DataSources;
using CyveTix.Repositories;
using TorveDor.Social.DataSources;
using TorveDor.Social.Helpers;
using TorveDor.Social.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace TorveDor.Social.Repositories
{
    /// <summary>
    /// Repository that holds social business logic
    /// </summary>
    public interface ISocialRepository : IBaseRepository
    {
        /// <summary>
        /// Gets the identity
        /// </summary>
        /// <returns></returns>
        Task<Guid> GetIdentity(int resId);
        /// <summary>
        /// Gets the one specific group
        /// </summary>
        /// <param name="socialIdentifier">Social identifier.</param>
        /// <param name="groupIdentifier">Group identifier.</param>
        /// <returns></returns>
        Task<SocialGroup> GetGroup(string socialIdentifier, string groupIdentifier);
        /// <summary>
        /// Gets the feed for specific user that is conected to social.
        /// </summary>
        /// <returns>The feed for specific user.</returns>
        /// <param name="resourceId">Resource identifier for user.</param>
        /// <param name="isNext">In that case, we indicate that this is "next" call for get list of a single feed,messsage,workspace etc.</param>
        Task<FeedResult> GetFeedForSpecificUser(int resourceId, bool isNext = false);
        /// <summary>
        /// Gets the feed for specific project.
        /// </summary>
        /// <returns>The feed for specific project.</returns>
        /// <param name="projectId">Project identifier that represents batchnumber</param>
        /// <param name="isNext">If set to <c>true</c> is next.</param>
        Task<FeedResult> GetFeedForSpecificProject(string projectId, bool isNext = false);
        /// <summary>
        /// Gets the feed for user. Feed depends on filter that is applied.
        /// </summary>
        /// <returns>The feed for user.</returns>
        /// <param name="filter">Filter. Filter is defines the type of feed that is returnd (ex. simple feed, feed for workflow etc.)</param>
        /// <param name="isNext">In that case, we indicate that this is "next" call</param>
        Task<FeedResult> GetFeedForUser(FeedFilter filter, bool isNext = false);

        /// <summary>
        /// Gets the feed for group.
        /// </summary>
        /// <returns>The feed for group.</returns>
        /// <param name="groupId">Group identifier.</param>
        /// <param name="isNext">if set to <c>true</c> [is next].</param>
        Task<FeedResult> GetFeedForGroup(string groupId, bool isNext = false);

        /// <summary>
        /// Gets the available receivers for new post.
        /// </summary>
        /// <returns>The available receivers for new post.</returns>
        Task<List<SocialReceiver>> GetAvailableReceiversForNewPost();

        /// <summary>
        /// Searches the available receivers for new post.
        /// </summary>
        /// <returns>The available receivers for new post.</returns>
        Task<List<SocialReceiver>> SearchAvailableReceiversForNewPost(string query);
        /// <summary>
        /// Searches the available groups for new post.
        /// </summary>
        /// <returns></returns>
        Task<List<SocialReceiver>> SearchAvailableGroupsForNewPost(string query);

        /// <summary>
        /// Returns at most count recently used employee receivers for a new post.
        /// </summary>
        Task<List<SocialReceiver>> GetRecentSocialReceiverEmployees(int count);
        /// <summary>
        /// Returns at most count recently used group receivers for a new post.
        /// </summary>
        Task<List<SocialReceiver>> GetRecentSocialReceiverGroups(int count);
        /// <summary>
        /// Records the receiver as recently used so the two methods above can return it; it returns
        /// nothing, so callers cannot await it.
        /// </summary>
        void MarkSocialReceiverAsRecent(SocialReceiver receiver);

        /// <summary>
        /// Posts the comment.
        /// </summary>
        /// <returns>The comment.</returns>
        /// <param name="senderIdentity">Sender identity.</param>
        /// <param name="content">Content of the comment.</param>
        /// <param name="postIdentifier">Post identifier where comment is posted.</param>
        Task<SocialComment> PostComment(string senderIdentity, string content, string postIdentifier,string parentCommentId = "");

        /// <summary>
        /// Posts the social update.
        /// </summary>
        /// <returns>The social update.</returns>
        /// <param name="sharedWith">List of social identifers that represents to whom is the post shared with</param>
        /// <param name="content">Content of the update.</param>
        /// <param name="senderIdentity">Sender identity.</param>
        /// <param name="entities">Entities that are attached to social update</param>
        Task<SocialPost> PostSocialUpdate(List<SocialIdentifiers> sharedWith, string content, string senderIdentity, List<AttachedObjectContainer> entities, SocialPost reshareMe = null);

        /// <summary>
        /// Gets the post by identifier.
        /// </summary>
        /// <returns>The post by identifier.</returns>
        /// <param name="postId">Post identifier.</param>
        Task<SocialPost> GetPostById(string postId);

        /// <summary>
        /// Gets the comments for specific post.
        /// </summary>
        /// <returns>The comments for post.</returns>
        /// <param name="postIdentifier">Post identifier.</param>
        Task<List<SocialComment>> GetCommentsForPost(string postIdentifier);

        /// <summary>
        /// Returns recently viewed entities of the one attachment type given, offered as picks for
        /// attaching.
        /// </summary>
        Task<List<AttachedObjectContainer>> GetRecentlyViewedEntities(SocialAttachmentType type);

        /// <summary>
        /// Searches entities of one attachment type for the term, in the same container shape as
        /// recently viewed entities, so results from either can be attached alike.
        /// </summary>
        Task<List<AttachedObjectContainer>> SearchEntities(SocialAttachmentType type, string searchTerm);
        /// <summary>
        /// Gets the subscribed groups for user.
        /// </summary>
        /// <returns>The subscribed groups for user.</returns>
        Task<List<SocialGroup>> GetSubscribedGroupsForUser();
        /// <summary>
        /// Gets the available groups for user.
        /// </summary>
        /// <returns></returns>
        Task<List<SocialGroup>> GetAvailableGroupsForUser();
        /// <summary>
        /// Gets the members for group.
        /// </summary>
        /// <returns>The members for group.</returns>
        /// <param name="groupIdentifier">Group identifier.</param>
        Task<List<SocialGroupMember>> GetMembersForGroup(string groupIdentifier);

        /// <summary>
        /// Uploads the image mime message.
        /// </summary>
        /// <returns></returns>
        /// <param name="stream">Stream that represents object that needs to be uploade as attachment</param>
        /// <param name="fileName">File name.</param>
        /// <param name="socialIdentity">Social identity.</param>
        /// <param name="identifier">Identifier of existing mime message if we are attaching additional attachment in comment</param>
        /// <param name="imageUploaded">Callback that occurs when whole process of uploading mime message is finishes</param>
        void UploadImage(Stream stream, string fileName, string socialIdentity, Guid? identifier, Action<Guid, Guid> imageUploaded);


        /// <summary>
        /// Uploads the image.
        /// </summary>
        /// <returns>The image.</returns>
        /// <param name="data">Data.</param>
        /// <param name="fileName">File name.</param>
        /// <param name="socialIdentity">Social identity.</param>
        Task<Guid> UploadImage(byte[] data, string fileName, string socialIdentity);
        /// <summary>
        /// Sends the binary data for a message already created, reporting progress to the listener;
        /// the bool result tells whether the upload went through.
        /// </summary>
        Task<bool> UploadBinaryImage(Guid messageId, byte[] binaryData, IUploadProgress progressListener);

        /// <summary>
        /// Downloads a single photo that is in one of social updates
        /// </summary>
        /// <returns>The file.</returns>
        /// <param name="endpoint">Timestamp or squareToSquare</param>
        /// <param name="fileName">File name.</param>
        Task<byte[]> GetFile(string endpoint,string fileName);

        /// <summary>
        /// Joins the group.
        /// </summary>
        /// <returns></returns>
        /// <param name="groupId">Group identifier.</param>
        /// <param name="socialIndentifier">Social indentifier for user to join the group.</param>
        Task JoinGroup(string groupId, string socialIndentifier);
        /// <summary>
        /// Leaves the group.
        /// </summary>
        /// <returns></returns>
        /// <param name="groupId">Group identifier.</param>
        /// <param name="socialIdentifier">Social identifier.</param>
        Task LeaveGroup(string groupId, string socialIdentifier);
        /// <summary>
        /// Dismiss the specified social update given the user that is dismissing it
        /// </summary>
        /// <returns></returns>
        /// <param name="socialIdentifier">Social identifier of the user that is dismissing feed or message.</param>
        /// <param name="id">(Feed) identifier that represents feed that is being dismissed.</param>
        Task Dismiss(string socialIdentifier, string id);


        /// <summary>
        /// Likes the post.
        /// </summary>
        /// <returns></returns>
        /// <param name="postId">Post identifier.</param>
        /// <param name="type">Type.</param>
        Task LikePost(string postId, int type = 1);
        /// <summary>
        /// Likes the post delete.
        /// </summary>
        /// <returns></returns>
        /// <param name="postId">Post identifier.</param>
        Task LikePostDelete(string postId);


        /// <summary>
        /// Links the uploaded file in message messageId to feed feedId under fileName and returns a
        /// Guid for the new link.
        /// </summary>
        Task<Guid> SaveAttachmentToPost(Guid messageId, Guid feedId, string fileName);

		/// <summary>
		/// Returns a string rather than throwing on an outcome, so callers read the result to know
		/// what happened.
		/// </summary>
		Task<string> DeletePost(string postId);
		/// <summary>
		/// Removes one reply, found by both post and reply identifiers, and returns a string result
		/// like DeletePost.
		/// </summary>
		Task<string> DeleteReply(string postId,string replyId);

        /// <summary>
        /// voteId is a list so one call can carry more than one choice, as a Multi poll needs, and
        /// the returned VoteResult holds the outcome of the vote.
        /// </summary>
        Task<VoteResult> VoteForPoll(string postId,string pollId,List<string> voteId);

    }
}
