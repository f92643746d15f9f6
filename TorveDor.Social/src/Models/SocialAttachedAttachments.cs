namespace TorveDor.Social.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Social attached attachments.
    /// </summary>
    public class SocialAttachedAttachments : BaseSocialAttachedObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:TorveDor.Social.Models.SocialAttachedAttachments"/> class.
        /// </summary>
        public SocialAttachedAttachments()
        {
            // Both lists start empty, so a new instance never hands out null collections unless a
            // caller assigns null later.
            this.Photos = new List<SocialAttachedPhoto>();
            this.Attachments = new List<SocialAttachedAttachment>();

            // The attachment type defaults to photo even though the object can also carry file
            // attachments; callers that need another type must set it.
            this.AttachmentType = Helpers.SocialAttachmentType.photo;
        }

        /// <summary>
        /// Gets or sets the photos.
        /// </summary>
        /// <value>The photos.</value>
        public List<SocialAttachedPhoto> Photos { get; set; }

        /// <summary>
        /// Gets or sets the attachments.
        /// </summary>
        /// <value>The attachments.</value>
        public List<SocialAttachedAttachment> Attachments { get; set; }
    }
}
