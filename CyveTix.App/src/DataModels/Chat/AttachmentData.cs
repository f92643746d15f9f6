/*
 * Carries one file attachment: short and full file names, size as text, and its URL.
 */
namespace CyveTix.App.DataModels.Chat
{
    public class AttachmentData
    {
        public string attachmentFileName { get; set; }
        public string attachmentFileFullName { get; set; }
        public string attachmentSize { get; set; }
        public string attachmentURL { get; set; }
    }
}
