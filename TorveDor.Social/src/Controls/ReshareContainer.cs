/*
 * Holds display values for a reshared post, copied once from a SocialPost in the constructor. It
 * also offers a rich-text version of the post's content that is built on demand.
 */
using System;
using TorveDor.Social.Helpers;
using TorveDor.Social.Models;
using Xamarin.Forms;

namespace TorveDor.Social.Controls
{
    /// <summary>
    /// ReshareContainer that has sender's image, name, date created, shared with, content
    /// </summary>
    public class ReshareContainer
    {
        public string SenderName { get; private set; }
        public string Content { get; private set; }
        public string SharedWith { get; private set; }
        public string DateLabel { get; private set; }
        public SenderImageContainer SenderImageContainer { get; private set; }

        private FormattedString _formattedContent;

        /// <summary>
        /// Built on the first read through FormatRichContent, using the post's content blocks,
        /// text, HTML flag and the supplied URL handler. The result is cached, so later reads
        /// return the same instance.
        /// </summary>
        public FormattedString FormattedContent
        {
            get
            {
                if (_formattedContent == null && _post != null)
                {
                    _formattedContent = _post.ContentBlocks.FormatRichContent(_post.Content, _handleUrl, _post.IsHtmlContent);
                }
                return _formattedContent;
            }
        }

        private readonly SocialPost _post = null;
        private readonly Action<EntityStyle> _handleUrl = null;
        public ReshareContainer(SocialPost post, Action<EntityStyle> handleUrl)
        {
            _post = post;
            _handleUrl = handleUrl;
            SenderName = post.SenderName;
            Content = post.Content;
            SharedWith = post.SharedWithLabel;
            DateLabel = post.CreatedDateFormatted;
            // The sender image is created from the post's SenderResId at construction time, not on
            // demand.
            SenderImageContainer = new SenderImageContainer(post.SenderResId);
        }
    }
}
