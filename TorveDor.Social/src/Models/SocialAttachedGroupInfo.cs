using TorveDor.Social.Helpers;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social attached group information
    /// </summary>
    public class SocialAttachedGroupInfo : BaseSocialAttachedObject
    {
        /// <summary>
        /// Title of the group info
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Group full description
        /// </summary>
        public string GroupFullDescription { get; set; }

        /// <summary>
        /// Has Default image
        /// </summary>
        public bool HasDefaultImage { get; set; }

        /// <summary>
        /// Memeber count in formatted
        /// </summary>
        public string MemberCountFormatted { get; set; }

        /// <summary>
        /// link
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// Identifier
        /// </summary>
        public string Identifier { get; set; }
    }
}
