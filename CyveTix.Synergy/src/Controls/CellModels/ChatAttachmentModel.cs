/*
 * Wraps a chat attachment for display, decoding its title and, for attachment-type items, choosing
 * an icon, icon color and a text color that depends on whether the message is the user's own.
 * Tapping runs a command that raises AttachmentTapped with the wrapped attachment.
 */
using CyveTix.App.Helpers;
using System.Windows.Input;
using CyveTix.App.Models.Chat;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyveTix.Synergy.Controls.CellModels
{
    public class ChatAttachmentModel
    {
        private readonly ChatAttachment _currentAttachment;
        public event System.Action<ChatAttachment> AttachmentTapped;

        public Color TextForegroundColor { get; set; }
        public System.IO.Stream AttachmentIconSource { get; set; }

        public ICommand AttachmentTappedCommand
        {
            get
            {
                // A new Command is built on every read of this property.
                return new Command(OnAttachmentTappedCommand);
            }
        }

        public ChatAttachmentModel(ChatAttachment attachment, bool isMe)
        {
            _currentAttachment = attachment;
            // Percent-escapes in the title are decoded, so "a%20b.pdf" becomes "a b.pdf".
            EntityTitle = System.Uri.UnescapeDataString(attachment.Title);

            // Other types keep default icon, icon color and text color.
            if (attachment.Type == ChatAttachmentType.Attachment)
            {
                //Icon
                var _attachmentVisualModel = AttachmentVisualHelper.GetmAttachmentVisualModel(attachment.Title);
                AttachmentIconColor = _attachmentVisualModel.Color;
                AttachmentIconSource = _attachmentVisualModel.Icon;
                TextForegroundColor = isMe ? (Color)Application.Current.Resources["ChatMeForeground"] : (Color)Application.Current.Resources["NeutralSuperDark"];
            }
        }

        private void OnAttachmentTappedCommand()
        {
            // Does nothing when no handler is subscribed.
            AttachmentTapped?.Invoke(_currentAttachment);
        }

        public bool IsAttachment { get; set; }
        public bool IsEntity { get; set; }

        public Color AttachmentIconColor { get; set; }
        public string EntityTitle { get; set; }
        public ImageSource ImageSource { get; set; }
    }
}
