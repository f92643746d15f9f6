using CyveTix.App.ViewModels;
using TorveDor.Social.Controls;
using TorveDor.Social.Models;
using System;
using System.Collections.Generic;

namespace TorveDor.Social.Interfaces
{
    /// <summary>
    /// Indicates that something supports attachments
    /// </summary>
    public interface ISupportAttachments
    {
        /// <summary>
        /// Occcurs when attachments inside social update is tapped
        /// </summary>
        event EventHandler<SocialAttachedAttachment> AttachmentTapped;
        /// <summary>
        /// Occureds when show more button inside update is tapped in list of photos
        /// </summary>
        event EventHandler<List<SocialAttachedPhoto>> ShowMoreTapped;
        /// <summary>
        /// Raised with the parameters for showing an image in a large view when an image inside the
        /// update is tapped.
        /// </summary>
        event EventHandler<ImageLargeViewParameter> ImageTapped;
        /// <summary>
        /// Raised with the whole post when its sender is tapped, so a handler can read any sender
        /// detail from it.
        /// </summary>
        event EventHandler<SocialPost> SenderTapped;
        /// <summary>
        /// Holds the attachments shown for the update; get-only, so the implementer owns the
        /// instance.
        /// </summary>
        AttachmentsContainer AttachmentsContainer { get; }
    }
}
