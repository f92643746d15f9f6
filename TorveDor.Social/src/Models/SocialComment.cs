using System;
using System.Collections.Generic;


namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social comment
    /// </summary>
    public class SocialComment
    {
        /// <summary>
        /// Identifier object
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Comment type
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Comment content
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Commented sender's name
        /// </summary>
        public string SenderName { get; set; }

        /// <summary>
        /// Image URL of the sender of the comment
        /// </summary>
        public string SenderImageURL { get; set; }

        /// <summary>
        /// Resource ID of the comment sender
        /// </summary>
        public int SenderResId { get; set; }

        /// <summary>
        /// Date of the Comment
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Formatted date of the comment
        /// </summary>
        public string DateFormatted { get; set; }

        /// <summary>
        /// Like information of the comment.
        /// </summary>
        public SocialLikeInfo LikeInfo { get; set; }

        /// <summary>
        /// Parent comment of (Comment to the comment)
        /// </summary>
        public SocialComment ParentComment { get; set; }

        /// <summary>
        /// Specify whether the user can delete the comment
        /// </summary>
        public bool CanDelete { get; set; }

        /// <summary>
        /// Content blocks of the comment
        /// </summary>
        public List<SocialContentBlock> ContentBlocks { get; set; }
    }
}
