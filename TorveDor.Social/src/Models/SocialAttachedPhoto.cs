namespace TorveDor.Social.Models
{
   using TorveDor.Social.Helpers;

    /// <summary>
    /// Social attached photo
    /// </summary>
    public class SocialAttachedPhoto : BaseSocialAttachedObject
    {
        /// <summary>
        /// Attachment Id
        /// </summary>
        public string attachmentID { get; set; }

        /// <summary>
        /// attachment of File name
        /// </summary>
        public string attachmentFileName { get; set; }

        /// <summary>
        /// Source id
        /// </summary>
        public string src { get; set; }

        /// <summary>
        /// Thumbnail image
        /// </summary>
        public string thumbNail { get; set; }
    }
}
