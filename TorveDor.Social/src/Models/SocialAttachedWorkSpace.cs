using TorveDor.Social.Helpers;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social attached work space
    /// </summary>
    public class SocialAttachedWorkSpace : BaseSocialAttachedObject
    {
        /// <summary>
        /// Work space description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Work space link
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// Work space title
        /// </summary>
        public string Title { get; set; }
    }
}
