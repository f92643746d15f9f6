/*
 * Drives a reply screen built around one comment. OnDataRetrieved takes the comment from the
 * screen parameter, builds its cell and wires its handlers, then RefreshComments loads all of the
 * post's comments and keeps only direct replies to it. Posting a reply sends a feed update and an
 * UpdateCommentsInPostCard message, and this view model is itself subscribed to the latter. That
 * subscription lasts until OnViewDestroyed removes it.
 */
namespace TorveDor.Social.ViewModels
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using CyveTix.App.Helpers;
    using CyveTix.Exceptions;
    using CyveTix.Helpers;
    using CyveTix.DataSources.Interfaces;
    using CyveTix.Synergy.Interfaces;
    using TorveDor.Social.CellModels;
    using TorveDor.Social.Models;
    using TorveDor.Social.Repositories;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class ReplyCardViewModel : BasePostCardModel, IReplyCardViewModel
    {
        private SocialCommentCellModel _cell;
        private SocialComment _mainComment;

        public ReplyCardViewModel(
            ISocialRepository repository,
            INavigationService navigationService,
            ISettingsDataSource settingsDataSource,
            IApplicationInfo applicationInfo)
            : base(repository, navigationService, settingsDataSource, applicationInfo)
        {
            AnalyticsScreenName = "ReplyCard";
            // Any BasePostCardModel sender triggers a reload, this instance included, which is how
            // a reply posted here shows up in its own list without a separate add.
            MessagingCenter.Subscribe<BasePostCardModel>(this, "UpdateCommentsInPostCard", async (sender) =>
            {
                await this.RefreshComments();
            });
        }


        public SocialCommentCellModel Cell
        {
            get => _cell;
            set
            {
                if (Equals(_cell, value))
                {
                    return;
                }

                _cell = value;
                this.OnPropertyChanged();
            }
        }

        public SocialComment MainComment
        {
            get => _mainComment;
            set
            {
                if (Equals(_mainComment, value))
                {
                    return;
                }

                _mainComment = value;
                this.OnPropertyChanged();
            }
        }

        protected override async void HandlePostCommentCommand()
        {
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, "ReplyButtonTapped");

            // If the comment is empty...
            if (string.IsNullOrEmpty(this.MyComment?.Trim().Replace("\n", string.Empty)))
            {
                return;
            }

            // Posting is disabled for the duration of the request so a second tap cannot send the
            // same reply twice. It is re-enabled after the try block whether the post succeeded,
            // returned null or threw.
            this.PostCommentEnabled = false;

            var id = this._applicationInfo.UserInfo.SocialIdentity;

            try
            {
                // The main comment's identifier is passed as the parent, so the new comment is
                // stored as a reply to it rather than as a top-level comment on the post.
                var comment = await this._repository.PostComment(id.ToString(), this.MyComment, this.Post.Identifier, this.MainComment.Identifier);

                // A null result counts as nothing posted: the typed text is kept and no messages
                // go out.
                if (comment != null)
                {
                    AnalyticsCore.SendEvent(this.AnalyticsScreenName, "Comment Posted");
                    this.MyComment = string.Empty;

                    // comment is added to the post collection
                    this.Post.Comments.Add(comment);

                    // update post object for updating the main feed post
                    MessagingCenter.Send(this.Post, "UpdateCommentInFeed");

                    // send message to add comment to the feed
                    MessagingCenter.Send(this as BasePostCardModel, "UpdateCommentsInPostCard");
                }
            }
            catch (CalvetroAuthenticationException exc)
            {
                await Utilities.HandleAuthenticationException(exc);
            }
            catch (Exception)
            {
                AnalyticsCore.SendEvent(this.AnalyticsScreenName, "CommentedWithFailure");
                await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.NonTranslate("Unable to post comment"));
            }

            // These resets run on every path that reaches the end, so the entry is usable again
            // after a failure.
            this.IsRefreshing = false;
            this.PostCommentEnabled = true;
            this.PostCommentWaterMarkVisible = true;
        }

        /// <summary>
        /// Without a parameter or a main comment, only IsLoading is cleared: no cell is built and
        /// posting is not enabled here.
        /// </summary>
        protected override async void OnDataRetrieved()
        {
            // set the main comment
            if (Parameter != null)
            {
                MainComment = Parameter.Comment;
            }

            if (MainComment != null)
            {
                Titlebar.Title = MainComment.SenderName + Translator.TranslateToDo("'s reply");

                // create the cell and attach its handlers
                this.Cell = new SocialCommentCellModel(MainComment, string.Empty, false, false);
                // Likes on the main comment go to MainComment_LikeTapped, which also refetches the
                // comment to update this cell's counts.
                this.Cell.SenderTapped += this.Cell_SenderTapped;
                this.Cell.LikeTapped += this.MainComment_LikeTapped;
                this.Cell.ParentCommentTapped += this.Comment_ParentCommentTapped;
                this.Cell.MoreOptionsTapped += this.MainComment_MoreOptionsTapped;
                this.Cell.HandleUrl += Cell_HandleUrl;

                // build up all of the child comments
                await this.RefreshComments();
                // Posting and the reply-to banner are switched on only after the replies have
                // loaded.
                this.PostCommentEnabled = true;
                this.ReplyToVisible = true;
                this.ReplyToText = Translator.TranslateToDo("In reply to") + " " + MainComment.SenderName;
            }

            this.IsLoading = false;
        }

        private void Cell_HandleUrl(object sender, EntityStyle e)
        {
            if (!string.IsNullOrEmpty(e.URL) && Uri.TryCreate(e.URL, UriKind.Absolute, out var uri))
            {
                // Not awaited, so a failure to open the link is not reported here. A string that
                // is not a valid absolute URI is ignored.
                Launcher.OpenAsync(uri);
            }
        }

        private void MainComment_MoreOptionsTapped(object sender, SocialComment e)
        {
            // With no options component set, the tap does nothing.
            this._postOptions?.Show(e, this.Post.Identifier, true);
        }

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();

            // Removing the subscription stops this instance from reloading after its view is gone.
            MessagingCenter.Unsubscribe<BasePostCardModel>(this, "UpdateCommentsInPostCard");
        }

        /// <summary>
        /// This is when the main comment is liked. The comment is fetched again from the server so that
        /// the likes of the cell can be updated
        /// </summary>
        /// <param name="socialComment">social comment object</param>
        protected async void MainComment_LikeTapped(object o, SocialComment socialComment)
        {
            this.Comment_LikeTapped(o, socialComment);

            // update the comment
            try
            {
                var comments = await this._repository.GetCommentsForPost(this.Post.Identifier);
                // Matching is by Identifier over all of the post's comments. If the comment is no
                // longer there, the cell keeps its old like counts.
                var comment = comments?.FirstOrDefault(x => x.Identifier.Equals(socialComment.Identifier));

                if (comment != null)
                {
                    this.Cell.RefreshLikes(comment.LikeInfo);
                }
            }
            catch (CalvetroAuthenticationException exc)
            {
                await Utilities.HandleAuthenticationException(exc);
            }
            catch (Exception exc)
            {
                await Utilities.HandleException(exc);
            }
        }

        protected override async Task RefreshComments()
        {
            this.IsLoading = true;
            try
            {
                // get all of the comments
                var allComments = await this._repository.GetCommentsForPost(this.Post.Identifier);

                // get child comments and build the cells
                var comments = allComments.Where(x => x.ParentComment != null && x.ParentComment.Identifier.Equals(this.MainComment.Identifier)).ToList();
                // Only direct children are counted: a reply whose ParentComment is another reply
                // is left out of this list, though allComments is passed along as well.
                this.BuildCommentCells(comments, this.MainComment.Identifier, allComments);

                // turn on/off the show all replies
                this.Cell.SetHasChildren(comments.Count > 0);
            }
            catch (CalvetroAuthenticationException exc)
            {
                await Utilities.HandleAuthenticationException(exc);
            }
            catch (Exception exc)
            {
                await Utilities.HandleException(exc);
            }

            // IsLoading is cleared after the catch blocks, so loading ends even when the fetch
            // fails.
            this.IsLoading = false;
        }
    }
}
