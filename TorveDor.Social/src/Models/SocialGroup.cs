using System;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social group
    /// </summary>
    public class SocialGroup
    {
        /// <summary>
        /// Group identifier
        /// </summary>
        public Guid Identifier { get; set; }

        /// <summary>
        /// Group title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Full description of the group
        /// </summary>
        public string FullDescription { get; set; }

        /// <summary>
        /// Image source URL
        /// </summary>
        public string ImageSource { get; set; }

        /// <summary>
        /// Whether the group has the default image
        /// </summary>
        public bool HasDefaultImage { get; set; }

        /// <summary>
        /// Whether the user is an admin of the group
        /// </summary>
        public bool IsAdmin { get; set; }

        /// <summary>
        /// User is member of the group
        /// </summary>
        public bool UserIsMember { get; set; }

        /// <summary>
        ///  Whether group membership is mandatory
        /// </summary>
        public bool IsMandatory { get; set; }

        /// <summary>
        /// Group owner name
        /// </summary>
        public string OwnerName { get; set; }

    }
}
