using System;


namespace TorveDor.Social.Models
{
    using TorveDor.Social.Helpers;

    /// <summary>
    /// Base social attach object
    /// </summary>
    public abstract class BaseSocialAttachedObject
    {
        /// <summary>
        /// Action taken
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Friendly name
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// Image source
        /// </summary>
        public string ImageSource { get; set; }

        /// <summary>
        /// Entity value
        /// </summary>
        public string EntityValue { get; set; }

        /// <summary>
        /// Type of attachment
        /// </summary>
        public SocialAttachmentType AttachmentType { get; set; }
    }
}
