/*
 * Describes one image attached to a post: its id, file name, full source and thumbnail.
 */
namespace TorveDor.Social.DataModels
{
    public class SocialImageAttachmentData
    {
        public string attachmentID { get; set; }
        public string attachmentFileName { get; set; }
        public string src { get; set; }
        public string thumbNail { get; set; }
    }
}
