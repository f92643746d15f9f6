/*
 * A comment with display fields, delete permission, like info and metadata. SocialCommentListData
 * is simply a named List of these comments.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TorveDor.Social.DataModels
{
    public class SocialCommentListData : List<SocialCommentData>
    {
    }

    public class SocialCommentData
    {
        public string ImageSource { get; set; }
        public string ImageClass { get; set; }
        public string CreatorName { get; set; }
        public string CreatorLink { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// ShortText is untyped while Text is a string; IsLongText is carried beside them.
        /// </summary>
        public object ShortText { get; set; }
        public bool IsLongText { get; set; }
        public string CreatedDate { get; set; }
        /// <summary>
        /// Same type as the comment itself, so a reply carries its parent inline and a chain of
        /// parents nests as deep as it goes.
        /// </summary>
        public SocialCommentData ParentComment { get; set; }
        public string OwnerId { get; set; }
        public string Id { get; set; }
        public bool CanDelete { get; set; }

        public SocialLikeInfoData LikeInfo { get; set; }

        public SocialMetaData MetaData {get; set;}
    }
}
