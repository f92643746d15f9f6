using System;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social group member
    /// </summary>
    public class SocialGroupMember
    {
        /// <summary>
        /// Identity of the member
        /// </summary>
        public string IdentityId { get; set; }

        /// <summary>
        /// Name of the member
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type of the identity
        /// </summary>
        public string IdentityTypeCaption { get; set; }

        /// <summary>
        /// Is the member group owner
        /// </summary>
        public bool IsOwner { get; set; }

        /// <summary>
        /// Is the member group manager
        /// </summary>
        public bool IsManager { get; set; }

        /// <summary>
        /// Identityy resource Id
        /// </summary>
        public int ResId { get; set; }
    }
}
