/*
 * One file attachment described entirely by strings, size included, so any arithmetic or sorting
 * on attachmentSize needs parsing first.
 */
namespace TorveDor.Social.DataModels
{
    public class SocialAttachmentData
    {
        public string attachmentID { get; set; }
        public string attachmentFileName { get; set; }
        public string attachmentFileFullName { get; set; }
        public string attachmentURL { get; set; }
        public string attachmentIcon { get; set; }
        public string attachmentSize { get; set; }
    }
}
