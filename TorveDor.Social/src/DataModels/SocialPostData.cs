/*
 * Models one post in a social feed, joining text, dates, permissions, likes, comments,
 * attachments, sharing details and optional typed content such as requests, news, groups and
 * metadata. Each optional part is a separate reference that may be null, so readers should check
 * it before use.
 */
using System.Collections.Generic;

namespace TorveDor.Social.DataModels
{
    public class SocialPostData
    {
        public string ImageSource { get; set; }

        public string ImageDefault { get; set; }
        public string CreatorName { get; set; }
        public string CreatorLink { get; set; }
        public string SharedEntityDesc { get; set; }
        public string Text { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// Dates are kept as strings, raw and preformatted side by side; nothing here parses them,
        /// so the Formatted values must be produced by whoever fills the object.
        /// </summary>
        public string Date { get; set; }
        public string CreatedDate { get; set; }
        public string DateFormatted { get; set; }
        public string CreatedDateFormatted { get; set; }
        public int CommentsCount { get; set; }
        public List<SocialCommentData> Comments { get; set; }
        
        /// <summary>
        /// Likes is an untyped list kept apart from LikeInfo; filling one does not fill the other.
        /// </summary>
        public List<object> Likes { get; set; }
        public string Id { get; set; }
        public string ImageClass { get; set; }
        public SocialLikeInfoData LikeInfo { get; set; }
        public SocialEntityInfoData EntityInfo { get; set; }
        public string attachmentImagePreview { get; set; }
        public string attachmentImageClass { get; set; }
        public string previewAttachmentID { get; set; }
        public string previewAttFileName { get; set; }
        public int attachmentImageWidth { get; set; }
        public int attachmentImageHeight { get; set; }
        /// <summary>
        /// shortText and isLongText differ only in case from ShortText and IsLongText further down;
        /// they are distinct properties, and ShortText is typed object, so a value written to one
        /// is not seen through the other.
        /// </summary>
        public string shortText { get; set; }
        public bool isLongText { get; set; }
        public List<SocialImageAttachmentData> ImageAttachmentData { get; set; }
        public List<SocialAttachmentData> AttachmentData { get; set; }
        public SocialSharedWithData SharedWithInfo { get; set; }
        public bool CanDelete { get; set; }
        public bool CanHide { get; set; }
        public bool CanComment { get; set; }
        public string CreatedByCaption { get; set; }
        public string StatusCaption { get; set; }
        public string NextActionButtonCaption { get; set; }
        public string MoreActionButtonCaption { get; set; }
        public string ActionDescription { get; set; }
        public SocialRequestInfoData RequestInfo { get; set; }
        public string FeedTitle { get; set; }
        public SocialNewsInfoData NewsInfo { get; set; }
        public object ShortText { get; set; }
        public string FullText { get; set; }
        public bool IsLongText { get; set; }
        /// <summary>
        /// SocialIdentity is a plain string here, not a SocialIdentityData object.
        /// </summary>
        public string SocialIdentity { get; set; }
        public List<string> Labels { get; set; }
        public SocialGroupInfoData GroupInfo { get; set; }
        public SocialMetaData MetaData { get; set; }
        /// <summary>
        /// GroupNotFoundMessage is typed object, so callers must cast or convert it before using it
        /// as text.
        /// </summary>
        public object GroupNotFoundMessage { get; set; }
        public string CalendarCaption { get; set; }
        public string CalendarTimer { get; set; }
        public string CalendarDate { get; set; }
        public string CalendarStartDateFormatted { get; set; }
        public string ParentRequestID { get; set; }
        public string DismissCaption { get; set; }
        public string ViewAllText { get; set; }
        public bool CanShare { get; set; }
        public bool CanLike { get; set; }
        public string Summary { get; set; }
        public string NewsContentImgSrc { get; set; }
        public string Title { get; set; }
        public string ModifiedDate { get; set; }
    }
}
