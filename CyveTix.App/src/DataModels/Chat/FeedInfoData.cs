/*
 * Holds one feed entry's display data: creator, text, type, raw and formatted dates (all kept as
 * strings), comment count, likes, permission flags, labels, calendar captions, news fields and
 * preview-attachment details. Its EntityInfo can in turn carry a FeedInfo, so feed and entity
 * records can nest to any depth the data has. Properties typed object take whatever JSON value
 * arrives.
 */
using System;
using System.Collections.Generic;

namespace CyveTix.App.DataModels.Chat
{
    public class FeedInfoData
    {
        public string ImageSource { get; set; }
        public string ImageDefault { get; set; }
        public string CreatorName { get; set; }
        public string CreatorLink { get; set; }
        public string SharedEntityDesc { get; set; }
        public string Text { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// Dates stay as the strings received; nothing here parses them, so any formatting is done
        /// by the sender.
        /// </summary>
        public string Date { get; set; }
        public string CreatedDate { get; set; }
        public string DateFormatted { get; set; }
        public string CreatedDateFormatted { get; set; }
        public int CommentsCount { get; set; }
        /// <summary>
        /// Likes are untyped objects; this type fixes no shape for them.
        /// </summary>
        public List<object> Likes { get; set; }
        public string Id { get; set; }
        public string ImageClass { get; set; }
        public EntityInfoData EntityInfo { get; set; }
        public string attachmentImagePreview { get; set; }
        public string attachmentImageClass { get; set; }
        public string previewAttachmentID { get; set; }
        public string previewAttFileName { get; set; }
        /// <summary>
        /// Preview width and height are whole numbers, unlike the double sizes in
        /// ImageAttachmentData.
        /// </summary>
        public int attachmentImageWidth { get; set; }
        public int attachmentImageHeight { get; set; }
        /// <summary>
        /// shortText and isLongText differ only in letter case from ShortText and IsLongText below.
        /// Newtonsoft binds a key to the calvetro-case property first, so renaming either changes
        /// which one gets filled.
        /// </summary>
        public string shortText { get; set; }
        public bool isLongText { get; set; }
        public bool CanDelete { get; set; }
        public bool CanHide { get; set; }
        public bool CanComment { get; set; }
        public string CreatedByCaption { get; set; }
        public string StatusCaption { get; set; }
        public string ActionDescription { get; set; }
        public string FeedTitle { get; set; }
        /// <summary>
        /// Typed object, unlike the string shortText, so it accepts any JSON value.
        /// </summary>
        public object ShortText { get; set; }
        public string FullText { get; set; }
        public bool IsLongText { get; set; }
        public string SocialIdentity { get; set; }
        public List<string> Labels { get; set; }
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
