/*
 * Builds the bindable fields of a reshare preview cell from one SocialPost. Because every setter
 * is private, the constructor is the only place that sets values. It copies the sender name,
 * sharing label and date label, and turns the post's content into a FormattedString through
 * SocialHelpers.FormatRichContent. It also picks the sender image source based on whether the
 * sender is a group. Each setter raises a change notification only when the value differs.
 */
using CyveTix.App.Controls;
using TorveDor.Social.CellViews;
using TorveDor.Social.Controls;
using TorveDor.Social.Models;
using Xamarin.Forms;
using TorveDor.Social.Helpers;

namespace TorveDor.Social.ViewModels
{
    public class ResharePreviewCellModel : BaseCellModel<ResharePreviewCellView>
    {
        private string _senderName;
        private FormattedString _formattedContent;
        private SenderImageContainer _senderImageContainer;
        private string _sharedWith;
        private string _dateLabel;

        public string SenderName
        {
            get => _senderName;
            private set
            {
                // Ordinal comparison, so the event fires on any character difference, including
                // case.
                if (string.Equals(_senderName, value, System.StringComparison.Ordinal))
                    return;

                _senderName = value;
                RaisePropertyChanged(nameof(SenderName));
            }
        }

        public FormattedString FormattedContent
        {
            get => _formattedContent;
            private set
            {
                // The static Equals helper handles null on either side, so the first assignment of
                // a non-null value always notifies.
                if (Equals(_formattedContent, value))
                    return;

                _formattedContent = value;
                RaisePropertyChanged(nameof(FormattedContent));
            }
        }

        public SenderImageContainer SenderImageContainer
        {
            get => _senderImageContainer;
            private set
            {
                if (Equals(_senderImageContainer, value))
                    return;

                _senderImageContainer = value;
                RaisePropertyChanged(nameof(SenderImageContainer));
            }
        }

        public string SharedWith
        {
            get => _sharedWith;
            private set
            {
                if (string.Equals(_sharedWith, value, System.StringComparison.Ordinal))
                    return;

                _sharedWith = value;
                RaisePropertyChanged(nameof(SharedWith));
            }
        }

        public string DateLabel
        {
            get => _dateLabel;
            private set
            {
                if (string.Equals(_dateLabel, value, System.StringComparison.Ordinal))
                    return;

                _dateLabel = value;
                RaisePropertyChanged(nameof(DateLabel));
            }
        }

        /// <summary>
        /// The source post is kept as a read-only reference next to the copied fields, and nothing
        /// here copies its values again after construction.
        /// </summary>
        public SocialPost Post { get; }

        public ResharePreviewCellModel(SocialPost post)
        {
            Post = post;

            SenderName = post.SenderName;
            // The helper receives the structured blocks, the raw content text and the HTML flag,
            // with null passed as the third argument.
            FormattedContent = SocialHelpers.FormatRichContent(post.ContentBlocks, post.Content, null, post.IsHtmlContent);

            SharedWith = post.SharedWithLabel;
            DateLabel = post.CreatedDateFormatted;
            // Group senders get an image built from SenderImageURL and other senders one built
            // from SenderResId, so each post uses exactly one of those two values.
            if (post.SenderIsGroup)
            {
                SenderImageContainer = new SenderImageContainer(post.SenderImageURL);
            }
            else
            {
                SenderImageContainer = new SenderImageContainer(post.SenderResId);
            }
        }
    }

}
