using TorveDor.Social.Helpers;
using System;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social attached request
    /// </summary>
    public class SocialAttachedRequest : BaseSocialAttachedObject
    {
        /// <summary>
        /// Id of the objecct
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Request description
        /// </summary>
        public string RequestDescription { get; set; }

        /// <summary>
        /// Type description of the request
        /// </summary>
        public string TypeDescription { get; set; }

        /// <summary>
        /// Entity type of the request
        /// </summary>
        public string EntityType { get; set; }

        /// <summary>
        /// Creator resource Id
        /// </summary>
        public int creatorResId { get; set; }

        /// <summary>
        /// Creator name
        /// </summary>
        public string creatorName { get; set; }

        /// <summary>
        /// request status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Status description of the request
        /// </summary>
        public string StatusDescription { get; set; }

        /// <summary>
        /// Status class
        /// </summary>
        public string StatusClass { get; set; }

        /// <summary>
        /// Next action description
        /// </summary>
        public string NextActionDescription { get; set; }

        /// <summary>
        /// Action description
        /// </summary>
        public string ActionDescription { get; set; }
    }
}
