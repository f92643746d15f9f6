namespace TorveDor.Social.CellModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CyveTix.App.Controls;
    using CyveTix.App.Helpers;
    using CyveTix.App.ViewModels;
    using CyveTix.Synergy.Interfaces;
    using TorveDor.Social.CellViews;
    using TorveDor.Social.Controls;
    using TorveDor.Social.Helpers;
    using TorveDor.Social.Models;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    /// <summary>
    /// One post in the activity feed. The constructor works out which blocks of the cell the post
    /// needs (sender, news, text, poll, request, reminder, photos, one linked entity, a reshared
    /// post, the bottom bar) and builds a container for each; TimeLineCellView copies them onto its
    /// views. Taps are handed to the feed through the events.
    /// </summary>
    public class TimeLineCellModel : BaseCellModel<TimeLineCellView>
    {
        protected readonly IApplicationInfo _applicationInfo;

        public event EventHandler<SocialPost> Tapped;
        public event EventHandler<SocialPost> LikeTapped;
        public event EventHandler<SocialPost> ReshareTapped;
        public event EventHandler<SocialPost> MoreOptionsTapped;
        public event EventHandler<ImageLargeViewParameter> ImageTapped;
        public event EventHandler<List<SocialAttachedPhoto>> ShowMorePhotosTapped;
        public event EventHandler<SocialAttachedPollInfo> PollImageTapped;

        /// <param name="settingsDataSource">Kept for the callers' signature; the cell reads no
        /// setting.</param>
        public TimeLineCellModel(SocialPost post, IApplicationInfo applicationInfo, object settingsDataSource)
        {
            _applicationInfo = applicationInfo;
            Post = post;
            Build(post);
        }

        /// <summary>
        /// The post shown; replaced when a like or reply changes it elsewhere.
        /// </summary>
        public SocialPost Post { get; set; }

        /// <summary>
        /// The cell that shows this post right now, or null while it is off screen.
        /// </summary>
        public TimeLineCellView CurrentView { get; set; }

        public bool IsSenderVisible { get; private set; }
        public SenderImageContainer SenderImageContainer { get; private set; }
        public string SenderName { get; private set; }
        public string DateLabel { get; private set; }
        public Thickness PostMargin { get; private set; }

        public bool IsContentVisible { get; private set; }
        public string Content { get; private set; }

        public bool IsNewsVisible { get; private set; }
        public RealNewsContainer NewsContainer { get; private set; }

        public bool IsPollVisible { get; private set; }
        public PollContainer PollContainer { get; private set; }

        public bool IsRequestVisible { get; private set; }
        public string RequestType { get; private set; }
        public string RequestStatus { get; private set; }

        public bool IsReminderVisible { get; private set; }
        public string ReminderText { get; private set; }

        public ImagesContainer ImagesContainer { get; private set; }
        public bool IsVideo { get; private set; }

        public bool IsSingleEntityVisible { get; private set; }
        public SingleEntityContainer SingleEntityContainer { get; private set; }

        public bool ReshareVisible { get; private set; }
        public ReshareContainer ReshareContainer { get; private set; }

        public bool IsSharedWithVisible { get; private set; }
        public string SharedWith { get; private set; }

        public PostBottomBarContainer BottomBar { get; protected set; }

        private void Build(SocialPost post)
        {
            IsNewsVisible = post.Type == PostType.news || post.Type == PostType.realNews;
            if (IsNewsVisible)
            {
                NewsContainer = new RealNewsContainer(post);
            }

            IsSenderVisible = !IsNewsVisible;
            SenderName = post.SenderName;
            DateLabel = post.CreatedDateFormatted;
            // Groups are shown by their picture address, people by their employee photo.
            SenderImageContainer = post.SenderIsGroup ? new SenderImageContainer(post.SenderImageURL) : new SenderImageContainer(post.SenderResId);

            Content = post.Content;
            IsContentVisible = !IsNewsVisible && !string.IsNullOrWhiteSpace(post.Content);

            IsRequestVisible = post.Type == PostType.request && post.RequestInfo != null;
            if (IsRequestVisible)
            {
                RequestType = post.RequestInfo.TypeDescription;
                RequestStatus = post.RequestInfo.StatusDescription;
            }

            IsReminderVisible = post.Type == PostType.reminder;
            if (IsReminderVisible)
            {
                ReminderText = !string.IsNullOrWhiteSpace(post.Title) ? post.Title : post.Content;
            }

            if (post.AttachedObjects != null)
            {
                if (post.GetAttachmentsOfType(SocialAttachmentType.poll).FirstOrDefault() is SocialAttachedPollInfo poll)
                {
                    PollContainer = new PollContainer(poll);
                    IsPollVisible = true;
                }

                if (post.HasImages())
                {
                    ImagesContainer = new ImagesContainer(post);
                }

                IsVideo = post.GetFirstVideo() != null;

                var entity = post.GetSingleEntity();
                if (entity != null && !(entity is SocialPost))
                {
                    SingleEntityContainer = new SingleEntityContainer(entity);
                    IsSingleEntityVisible = true;
                }
            }

            // A reshare shows the original post in a frame under the resharer's text.
            if (post.OriginalPost != null)
            {
                ReshareVisible = true;
                ReshareContainer = new ReshareContainer(post.OriginalPost, HandleUrl);
            }

            PostMargin = ReshareVisible ? new Thickness(8, 0) : new Thickness(0);

            SharedWith = post.SharedWithLabel;
            IsSharedWithVisible = !string.IsNullOrWhiteSpace(post.SharedWithLabel);

            BottomBar = new PostBottomBarContainer(post, _applicationInfo);
        }

        /// <summary>
        /// Tells the feed about the like first, with the state before the tap, which decides
        /// between liking and unliking; then shows the new state at once.
        /// </summary>
        public void HandleLikeClick()
        {
            if (Post?.LikeInfo == null)
            {
                return;
            }

            LikeTapped?.Invoke(this, Post);

            Post.LikeInfo.LikeStatus = !Post.LikeInfo.LikeStatus;
            Post.LikeInfo.NumberOfLikes = Math.Max(0, Post.LikeInfo.NumberOfLikes + (Post.LikeInfo.LikeStatus ? 1 : -1));
            BottomBar?.UpdateLikes();
        }

        /// <summary>
        /// Opens the post with its replies.
        /// </summary>
        public void HandleCommentClick()
        {
            Tapped?.Invoke(this, Post);
        }

        public void HandleReshareClick()
        {
            ReshareTapped?.Invoke(this, Post);
        }

        public void HandleMoreOptionsClick()
        {
            MoreOptionsTapped?.Invoke(this, Post);
        }

        /// <summary>
        /// Opens every photo of the post, not only the four the cell shows.
        /// </summary>
        public virtual void HandleShowMoreCommand()
        {
            ShowMorePhotosTapped?.Invoke(this, Post.GetAttachmentsOfType(SocialAttachmentType.photo).OfType<SocialAttachedPhoto>().ToList());
        }

        public void HandlePollImageClick()
        {
            var poll = PollContainer?.GetPollInfo();
            if (poll != null)
            {
                PollImageTapped?.Invoke(this, poll);
            }
        }

        protected void OnImageTapped(ImageLargeViewParameter parameter)
        {
            ImageTapped?.Invoke(this, parameter);
        }

        protected void HandleUrl(EntityStyle style)
        {
            if (!string.IsNullOrEmpty(style?.URL) && Uri.TryCreate(style.URL, UriKind.Absolute, out var uri))
            {
                Launcher.OpenAsync(uri);
            }
        }
    }
}
