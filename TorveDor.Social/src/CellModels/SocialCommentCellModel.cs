namespace TorveDor.Social.CellModels
{
    using System;
    using System.IO;
    using System.Windows.Input;
    using CyveTix.App.Constants;
    using CyveTix.App.Controls;
    using CyveTix.App.Helpers;
    using CyveTix.Synergy.Helpers;
    using TorveDor.Social.CellViews;
    using TorveDor.Social.Constants;
    using TorveDor.Social.Models;
    using Xamarin.Forms;

    /// <summary>
    /// Cell for one reply on a post: sender, date, text, likes, and a link to the reply it
    /// answers. The card that lists it handles the taps through the events.
    /// </summary>
    public class SocialCommentCellModel : BaseCellModel<SocialCommentCellView>
    {
        public event EventHandler<SocialPost> SenderTapped;
        public event EventHandler<SocialComment> LikeTapped;
        public event EventHandler<SocialComment> ReplyTapped;
        public event EventHandler<SocialComment> ParentCommentTapped;
        public event EventHandler<SocialComment> MoreOptionsTapped;
        public event EventHandler<EntityStyle> HandleUrl;

        /// <param name="mainCommentIdentifier">The reply whose thread is shown; its direct answers
        /// don't repeat whom they answer.</param>
        /// <param name="hasChildren">Whether other replies answer this one.</param>
        /// <param name="inList">True for a row of the list, false for the reply a card is about,
        /// which is not indented.</param>
        public SocialCommentCellModel(SocialComment comment, string mainCommentIdentifier, bool hasChildren, bool inList)
        {
            Comment = comment;
            SenderName = comment.SenderName;
            DateLabel = !string.IsNullOrEmpty(comment.DateFormatted) ? comment.DateFormatted : comment.Date.ToString("g");
            Content = comment.Content;
            HasMoreOptions = comment.CanDelete;
            ContentMargin = inList ? new Thickness(24, 8, 16, 8) : new Thickness(16, 8, 16, 8);
            OptionsIcon = SvgIconLoader.GetStream(CoreIcons.VerticalDots);

            ParentCommentVisible = comment.ParentComment != null && !string.Equals(comment.ParentComment.Identifier, mainCommentIdentifier);
            if (ParentCommentVisible)
            {
                ReplyToText = Translator.TranslateToDo("In reply to") + " " + comment.ParentComment.SenderName;
            }

            SenderCommand = new Command(() => SenderTapped?.Invoke(this, new SocialPost { SenderResId = comment.SenderResId, SenderName = comment.SenderName }));
            LikeCommand = new Command(() => LikeTapped?.Invoke(this, Comment));
            ReplyCommand = new Command(() => ReplyTapped?.Invoke(this, Comment));
            ParentCommentCommand = new Command(() => ParentCommentTapped?.Invoke(this, Comment.ParentComment));
            MoreOptionsCommand = new Command(() => MoreOptionsTapped?.Invoke(this, Comment));

            SetHasChildren(hasChildren);
            RefreshLikes(comment.LikeInfo);
            LoadSenderImage();
        }

        public SocialComment Comment { get; }

        public string SenderName { get; }
        public string DateLabel { get; }
        public string Content { get; }
        public bool HasMoreOptions { get; }
        public Thickness ContentMargin { get; }
        public bool ParentCommentVisible { get; }
        public string ReplyToText { get; }
        public Stream OptionsIcon { get; }

        public ImageSource SenderImage { get; private set; }
        public bool IsLikeVisible { get; private set; }
        public Stream LikeIcon { get; private set; }
        public string LikeCount { get; private set; }
        public Stream ReplyIcon { get; private set; }

        public ICommand SenderCommand { get; }
        public ICommand LikeCommand { get; }
        public ICommand ReplyCommand { get; }
        public ICommand ParentCommentCommand { get; }
        public ICommand MoreOptionsCommand { get; }

        /// <summary>
        /// A reply that others answer shows the reply icon with answers.
        /// </summary>
        public void SetHasChildren(bool hasChildren)
        {
            ReplyIcon = SvgIconLoader.GetStream(typeof(SocialIcons), hasChildren ? SocialIcons.CommentWithReply : SocialIcons.Comment);
        }

        /// <summary>
        /// Shows the like state and count; a count of zero shows no number.
        /// </summary>
        public void RefreshLikes(SocialLikeInfo likeInfo)
        {
            Comment.LikeInfo = likeInfo;
            IsLikeVisible = likeInfo != null;
            LikeIcon = SvgIconLoader.GetStream(typeof(SocialIcons), likeInfo?.LikeStatus == true ? SocialIcons.LikeFilled : SocialIcons.Like);
            LikeCount = likeInfo != null && likeInfo.NumberOfLikes > 0 ? likeInfo.NumberOfLikes.ToString() : string.Empty;
        }

        private async void LoadSenderImage()
        {
            if (!string.IsNullOrEmpty(Comment.SenderImageURL))
            {
                ImageLoader.LoadImage(Comment.SenderImageURL, (image, isLarge) =>
                {
                    if (image != null)
                        Device.BeginInvokeOnMainThread(() => SenderImage = image);
                });
            }
            else if (Comment.SenderResId != 0)
            {
                SenderImage = await ImageLoader.LoadEmployeeImageAsync(Comment.SenderResId);
            }
        }
    }
}
