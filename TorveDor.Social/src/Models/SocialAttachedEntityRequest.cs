using TorveDor.Social.Helpers;
using System;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social attached entity request
    /// </summary>
    public class SocialAttachedEntityRequest : BaseSocialAttachedObject
    {
        /// <summary>
        /// Request title
        /// </summary>
        public string RequestTitle { get; set; }

        /// <summary>
        /// Request link
        /// </summary>
        public string RequestLink { get; set; }

        /// <summary>
        /// Request image source
        /// </summary>
        public string RequestImgSrc { get; set; }

        /// <summary>
        /// Is Default image
        /// </summary>
        public bool IsDefaultImg { get; set; }

        /// <summary>
        /// Request type
        /// </summary>
        public string RequestType { get; set; }

        /// <summary>
        /// Request status
        /// </summary>
        public string RequestStatus { get; set; }

        /// <summary>
        /// Request status CSS
        /// </summary>
        public string RequestStatusCss { get; set; }

        /// <summary>
        /// Request creator
        /// </summary>
        public string RequestCreator { get; set; }

        /// <summary>
        /// RRequest status caption
        /// </summary>
        public string RequestStatusCaption { get; set; }

        /// <summary>
        /// Request by caption
        /// </summary>
        public string RequestByCaption { get; set; }

        /// <summary>
        /// Request Id
        /// </summary>
        public Guid RequestId { get; set; }
    }
}
