/*
 * A list cell that renders one timeline post from a TimeLineCellModel, built on FastCell.
 * InitializeCell builds the XAML tree and static icons once. SetupCell runs on each use: it clears
 * image sources, picks up the bound model, calls SetControls and starts image loads whose
 * callbacks move results onto the main thread. OnBindingContextChanged stores the model, registers
 * the cell as the model's CurrentView and resubscribes to the "UpdateCommentInFeed" and "Liked"
 * MessagingCenter messages, so a post changed elsewhere refreshes this cell when identifiers
 * match. OnDisappearing clears that CurrentView link again.
 */
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Helpers;
using TorveDor.Social.CellModels;
using TorveDor.Social.Constants;
using TorveDor.Social.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeLineCellView : FastCell
    {
        /// <summary>
        /// Model of the post currently shown. It is set from the binding context and read by the
        /// click handlers, the message callbacks and the image-load callbacks, and may be null
        /// before a model is bound.
        /// </summary>
        TimeLineCellModel _currentModel;

        public TimeLineCellView()
        {

        }

        /// <summary>
        /// Loads a stream only when the icon has none or an empty one, so a later call never
        /// replaces a stream that is already set. This overload passes only the path to
        /// SvgIconLoader.GetStream.
        /// </summary>
        private void TrySetIcon(CalvetroSvgIcon icon, string filePath)
        {
            if (icon.IconStream == null || icon.IconStream.Length == 0)
            {
                icon.IconStream = SvgIconLoader.GetStream(filePath);
            }
        }

        /// <summary>
        /// Same guard as the path-only overload, but also passes the given type to
        /// SvgIconLoader.GetStream along with the path.
        /// </summary>
        private void TrySetIcon(CalvetroSvgIcon icon, Type type, string filePath)
        {
            if (icon.IconStream == null || icon.IconStream.Length == 0)
            {
                icon.IconStream = SvgIconLoader.GetStream(type, filePath);
            }
        }

        protected override void InitializeCell()
        {
            // Must run before any named control below is touched, since those fields are only
            // populated by the XAML load.
            InitializeComponent();
            Image1.LoadingPlaceholder = ImageLoader.DefaultPhotoImage();
            Image2.LoadingPlaceholder = ImageLoader.DefaultPhotoImage();
            Image3.LoadingPlaceholder = ImageLoader.DefaultPhotoImage();
            Image4.LoadingPlaceholder = ImageLoader.DefaultPhotoImage();

            // Icons from SocialIcons go through the overload that passes this cell's type, while
            // CoreIcons paths use the path-only overload.
            TrySetIcon(ReminderIcon, GetType(), SocialIcons.Calendar);
            TrySetIcon(NewsIcon, GetType(), SocialIcons.News);
            TrySetIcon(ReshareIcon, GetType(), SocialIcons.Reshare);
            TrySetIcon(AttachmentsIcon, CoreIcons.PaperClip);
            TrySetIcon(ActivitiesIcon, GetType(), SocialIcons.Request);
            TrySetIcon(CommentsIcon, GetType(), SocialIcons.Comment);
            TrySetIcon(AttachmentsIcon, CoreIcons.PaperClip);
            TrySetIcon(LinkIcon, CoreIcons.Link);
            TrySetIcon(OptionsIcon, CoreIcons.VerticalDots);
            TrySetIcon(PlayIcon, GetType(), SocialIcons.Video);
        }

        protected override void SetupCell(bool isRecycled)
        {
            // Clearing first keeps a recycled cell from showing the previous post's pictures while
            // the new asynchronous loads are still pending.
            ClearImages();
            // The binding context is adopted here only when no model was set yet;
            // OnBindingContextChanged normally assigns it earlier.
            if (_currentModel == null && BindingContext is TimeLineCellModel cellModel)
            {
                _currentModel = cellModel;
            }
            SetControls();
            LoadImages();
        }

        protected override void OnBindingContextChanged()
        {
            // Only a TimeLineCellModel context replaces the stored model, so any other context
            // leaves the previous model in place.
            if (BindingContext is TimeLineCellModel cellModel)
            {
                _currentModel = cellModel;
                if (_currentModel != null)
                {
                    _currentModel.CurrentView = this;
                }
            }

            // Unsubscribing before subscribing keeps repeated binding changes from stacking
            // duplicate handlers for this cell instance.
            MessagingCenter.Unsubscribe<SocialPost>(this, "UpdateCommentInFeed");
            MessagingCenter.Unsubscribe<SocialPost>(this, "Liked");
            MessagingCenter.Subscribe<SocialPost>(this, "UpdateCommentInFeed", async post =>
            {
                SocialPost socialpost = post;

                // The handler reads _currentModel when the message arrives, so a recycled cell
                // compares against the post it shows now, not the one it showed when it
                // subscribed.
                if (socialpost.Identifier.Equals(_currentModel.Post.Identifier))
                {
                    // The message may be sent off the UI thread, so the poll, post, bottom bar and
                    // comment label are all updated on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _currentModel?.PollContainer?.Rebuild(post);
                        _currentModel.Post = socialpost;
                        _currentModel.BottomBar.UpdateComments();
                        SetComments();
                    });
                }
            });

            // Mirrors the comment handler, but refreshes the like state and like label instead of
            // the comment count.
            MessagingCenter.Subscribe<SocialPost>(this, "Liked", post =>
            {
                SocialPost socialpost = post;
                if (socialpost.Identifier.Equals(_currentModel.Post.Identifier))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _currentModel?.PollContainer?.Rebuild(post);
                        _currentModel.Post = socialpost;
                        _currentModel.BottomBar.UpdateLikes();
                        SetLikes();
                    });
                }
            });

            // PrepareCell is only called while IsInitialized is false, after the base class has
            // seen the new context.
            base.OnBindingContextChanged();
            if (!IsInitialized)
            {
                PrepareCell();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Removes the back-reference set in OnBindingContextChanged, so the model no longer
            // points at this cell once it leaves the screen.
            if (_currentModel != null)
            {
                _currentModel.CurrentView = null;
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// Copies the like icon stream and like count from the model's bottom bar, and does nothing
        /// when the model or its bottom bar is null.
        /// </summary>
        public void SetLikes()
        {
            if (_currentModel?.BottomBar != null)
            {
                LikeIcon.IconStream = _currentModel.BottomBar.LikeIcon;
                LikeCount.Text = _currentModel.BottomBar.LikeCount;
            }
        }

        /// <summary>
        /// Shows the comment count from the bottom bar; called from the "UpdateCommentInFeed"
        /// handler after the bar has been updated.
        /// </summary>
        public void SetComments()
        {
            if (_currentModel?.BottomBar != null)
            {
                CommentsCount.Text = _currentModel.BottomBar.CommentCount;
            }
        }


        /// <summary>
        /// Copies poll texts and visibility flags into the controls, then starts both poll image
        /// loads. The second callback passed to LoadResultImage shows the answer layout with the
        /// voted, answer and thanks texts.
        /// </summary>
        public void SetPoll()
        {
            if (_currentModel?.PollContainer != null)
            {
                PollResultBlock.IsVisible = _currentModel.PollContainer.ResultImageIsVisible;
                PollQuestion.Text = _currentModel.PollContainer.PollQuestion;
                PollVotes.Text = _currentModel.PollContainer.VotesLabel;
                ClosedMessageOverlay.IsVisible = _currentModel.PollContainer.IsClosedMessageVisible;
                ClosedLabel.IsVisible = _currentModel.PollContainer.IsClosedMessageVisible;
                ClosedLabel.Text = _currentModel.PollContainer.ClosedMessage;

                PollVoteNow.Text = _currentModel.PollContainer.VoteNowLabel;
                PollVoteNow.IsVisible = _currentModel.PollContainer.VoteNowIsVisible;

                _currentModel.PollContainer?.LoadPollImage(image =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PollImage.Source = image;
                    });
                });
                _currentModel.PollContainer?.LoadResultImage(image =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PollResultImage.Source = image;
                    });
                }, () =>
                {
                    if (_currentModel?.PollContainer != null)
                    {
                        ClosedMessageOverlay.IsVisible = _currentModel.PollContainer.IsClosedMessageVisible;
                        ClosedLabel.IsVisible = _currentModel.PollContainer.IsClosedMessageVisible;
                        PollAnswerLayout.IsVisible = true;
                        PollYouHaveVoted.Text = _currentModel.PollContainer?.YouHaveVoted;
                        PollYourVote.Text = _currentModel.PollContainer?.AnswerWhenNoResult;
                        PollThanks.Text = _currentModel.PollContainer?.ThanksMessage;
                        PollVoteNow.IsVisible = _currentModel.PollContainer.VoteNowIsVisible;
                    }
                });
            }
        }

        /// <summary>
        /// The model handles the like first; SetLikes then re-reads the bottom bar so the new state
        /// appears without waiting for a "Liked" message.
        /// </summary>
        void LikeClicked(object sender, EventArgs e)
        {
            _currentModel.HandleLikeClick();
            SetLikes();
        }
        void CommentClicked(object sender, EventArgs e)
        {
            _currentModel?.HandleCommentClick();
        }
        void ReshareClicked(object sender, EventArgs e)
        {
            _currentModel?.HandleReshareClick();
        }
        void MoreOptionsMoreClicked(object sender, EventArgs e)
        {
            _currentModel?.HandleMoreOptionsClick();
        }
        void ShowMoreImagesClicked(object sender, EventArgs e)
        {
            _currentModel?.HandleShowMoreCommand();
        }
        void PollImageClicked(object sender, EventArgs e)
        {
            _currentModel?.HandlePollImageClick();
        }

        /// <summary>
        /// Sets every image this cell can show to null, including the poll images, so nothing
        /// survives from an earlier binding.
        /// </summary>
        void ClearImages()
        {
            ReshareSenderImage.Source = null;
            SenderImage.Source = null;
            NewsImage.Source = null;
            Image1.Source = null;
            Image2.Source = null;
            Image3.Source = null;
            Image4.Source = null;
            SingleEntityImage.Source = null;
            PollImage.Source = null;
            PollResultImage.Source = null;
        }

        /// <summary>
        /// Each container is optional; the null-conditional calls skip the sections a post does not
        /// have, and their images stay cleared.
        /// </summary>
        void LoadImages()
        {
            if (_currentModel != null)
            {
                _currentModel.ReshareContainer?.SenderImageContainer?.LoadImage(image =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ReshareSenderImage.Source = image;
                    });
                });

                _currentModel.SenderImageContainer?.LoadImage(image =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SenderImage.Source = image;
                    });
                });

                _currentModel.NewsContainer?.LoadImage(image =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        NewsImage.Source = image;
                    });
                });

                // The callback's id selects the slot: for example, id 3 sets Image3. Ids other
                // than 1 to 4 are ignored.
                _currentModel.ImagesContainer?.LoadImages((imageId, image) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (imageId == 1)
                        {
                            Image1.Source = image;
                        }
                        else if (imageId == 2)
                        {
                            Image2.Source = image;
                        }
                        else if (imageId == 3)
                        {
                            Image3.Source = image;
                        }
                        else if (imageId == 4)
                        {
                            Image4.Source = image;
                        }
                    });
                });

                _currentModel.SingleEntityContainer?.LoadImage(image =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SingleEntityImage.Source = image;
                    });
                });

                // The play overlay and icon follow IsVideo on every setup, so a recycled cell
                // never keeps the previous post's state.
                if (_currentModel.IsVideo)
                {
                    PlayOverlay.IsVisible = true;
                    PlayIcon.IsVisible = true;
                }
                else
                {
                    PlayOverlay.IsVisible = false;
                    PlayIcon.IsVisible = false;
                }

                _currentModel.PollContainer?.LoadPollImage(image =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PollImage.Source = image;
                    });
                });

                // Hidden before the result load starts; only the load's second callback shows it
                // again, so a recycled cell does not keep the previous poll's answered view.
                PollAnswerLayout.IsVisible = false;
                _currentModel.PollContainer?.LoadResultImage(image =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // A null result image hides the control instead of leaving an empty
                        // placeholder visible.
                        if (image != null)
                        {
                            PollResultImage.Source = image;
                            PollResultImage.IsVisible = true;
                        }
                        else
                        {
                            PollResultImage.IsVisible = false;
                        }
                        if (_currentModel?.PollContainer != null)
                        {
                            ClosedMessageOverlay.IsVisible = _currentModel.PollContainer.IsClosedMessageVisible;
                            ClosedLabel.IsVisible = _currentModel.PollContainer.IsClosedMessageVisible;
                        }
                    });
                }, () =>
                {
                    // Unlike SetPoll, this callback always hides the closed overlay and label
                    // rather than reading IsClosedMessageVisible.
                    if (_currentModel?.PollContainer != null)
                    {
                        ClosedMessageOverlay.IsVisible = false;
                        ClosedLabel.IsVisible = false;
                        PollAnswerLayout.IsVisible = true;
                        PollYouHaveVoted.Text = _currentModel.PollContainer?.YouHaveVoted;
                        PollYourVote.Text = _currentModel.PollContainer?.AnswerWhenNoResult;
                        PollThanks.Text = _currentModel.PollContainer?.ThanksMessage;
                        PollVoteNow.IsVisible = _currentModel.PollContainer.VoteNowIsVisible;
                    }
                });
            }
        }
    }
}
