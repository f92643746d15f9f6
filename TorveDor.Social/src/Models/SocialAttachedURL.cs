using TorveDor.Social.Helpers;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social attached URL
    /// </summary>
    public class SocialAttachedURL : BaseSocialAttachedObject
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

        /// <summary>
        /// Identifier of the object is video
        /// </summary>
        public bool IsVideo { get; set; }

        /// <summary>
        /// Favourite Icon
        /// </summary>
        public string FavIcon { get; set; }

        /// <summary>
        /// Video link if the video is available
        /// </summary>
        public string VideoLink { get; set; }
    }
}
