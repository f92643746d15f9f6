/*
 * Describes one chat attachment whose type is fixed at construction, while its text, image URL and
 * key stay settable.
 */
namespace CyveTix.App.Models.Chat
{
    public class ChatAttachment
    {
        public ChatAttachmentType Type { get; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string ImageUrl { get; set; }

        public string Key { get; set; }

        public ChatAttachment(ChatAttachmentType type)
        {
            Type = type;
        }
    }
}
