using TorveDor.Social.Helpers;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social attached project
    /// </summary>
    public class SocialAttachedProject : BaseSocialAttachedObject
    {
        /// <summary>
        /// Project title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Status of the project
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Project manager
        /// </summary>
        public string Manager { get; set; }


        /// <summary>
        /// Project hyperlink
        /// </summary>
        public string Link { get; set; }
    }
}
