using TorveDor.Social.Helpers;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social attached document
    /// </summary>
    public class SocialAttachedDocument : BaseSocialAttachedObject
    {
        /// <summary>
        /// Hyperlink
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// Title of the document
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Text of the document
        /// </summary>
        public string Text { get; set; }
    }
}
