using System.Collections.Generic;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social Like Info
    /// </summary>
    public class SocialLikeInfo
    {
        /// <summary>
        /// Likes
        /// </summary>
        public List<SocialSharedWith> Likes { get; set; }

        /// <summary>
        /// Number of people likeed
        /// </summary>
        public int NumberOfLikes { get; set; }

        /// <summary>
        /// Specify whether user has already liked or not.
        /// </summary>
        public bool LikeStatus { get; set; }
    }
}
