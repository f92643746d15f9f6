namespace TorveDor.Social.Models
{
    using TorveDor.Social.Helpers;

    /// <summary>
    /// Social attached attachment.
    /// </summary>
    public class SocialAttachedAttachment : BaseSocialAttachedObject
    {
        /// <summary>
        /// Gets or sets the attachment identifier.
        /// </summary>
        /// <value>The attachment identifier.</value>
        public string attachmentID { get; set; }

        /// <summary>
        /// Gets or sets the name of the attachment file.
        /// </summary>
        /// <value>The name of the attachment file.</value>
        public string attachmentFileName { get; set; }

        /// <summary>
        /// Gets or sets the attachment URL.
        /// </summary>
        /// <value>The attachment URL.</value>
        public string attachmentURL { get; set; }

        /// <summary>
        /// Gets or sets the attachment icon.
        /// </summary>
        /// <value>The attachment icon.</value>
        public string attachmentIcon { get; set; }

        /// <summary>
        /// Gets or sets the size of the attachment.
        /// </summary>
        /// <value>The size of the attachment.</value>
        public string attachmentSize { get; set; }
    }
}
