/*
 * Pairs a message Guid with one attachment Guid; both are Guid.Empty until set.
 */
using System;
namespace TorveDor.Social.DataModels
{
    public class FeedAttachmentData
    {
        public Guid MessageID { get; set; }
        public Guid AttachmentID { get; set; }
    }
}
