using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Social.Models;
using TorveDor.Social.Repositories;
using TorveDor.Social.Views;
using PropertyChanged;
using Xamarin.Forms;

namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// Post options overlay view model.
    /// </summary>
    [SuppressMessage("Critical Code Smell", "S1450:Private fields only used as local variables in methods should become local variables", Justification = "For fody.")]
    [ExcludeFromCodeCoverage]
    [AddINotifyPropertyChangedInterface]
    public class PostOptionsOverlayViewModel : BaseUserControl<PostOptionsOverlayView>
    {
        /// <summary>
        /// Set by the comment Show overload and read only when a deleted comment is reported, to
        /// choose MainReplyDeleted over ReplyDeleted.
        /// </summary>
        private bool _isMainReply;

        /// <summary>
        /// Possible results after making a choice.
        /// </summary>
        public enum PostAction
        {
            /// <summary>
            /// Outcomes carried in PostOptionResult.Action to the ActionCompleted subscriber.
            /// </summary>
            Dismissed, PostDeleted, ReplyDeleted, Cancelled,
            MainReplyDeleted
        }

        public enum OptionType { Post, Comment }
        /// <summary>
        /// Chooses which confirmation and repository call the delete command uses. Set by whichever
        /// Show overload ran last.
        /// </summary>
        private OptionType _mode;
        readonly ISocialRepository _repository;
        readonly CyveTix.Synergy.Interfaces.IApplicationInfo _applicationInfo;
        private string _postId;
        private string _replyId;

        /// <summary>
        /// Gets or sets if the delete is visible.
        /// </summary>
        /// <value>The delete visible.</value>
        public bool DeleteVisible { get; set; }

        /// <summary>
        /// Gets or sets if the dismiss option is visible.
        /// </summary>
        /// <value>The dismiss visible.</value>
        public bool DismissVisible { get; set; }

        /// <summary>
        /// Gets the delete label.
        /// </summary>
        /// <value>The delete label.</value>
        public string DeleteLabel => Translator.Translate("16636", "Delete");

        /// <summary>
        /// Gets the dismiss label.
        /// </summary>
        /// <value>The dismiss label.</value>
        public string DismissLabel => Translator.Translate("89", "Hide");

        /// <summary>
        /// Gets or sets the height of the container.
        /// </summary>
        /// <value>The height of the container.</value>
        public double ContainerHeight { get; set; }

        /// <summary>
        /// Gets the delete icon.
        /// </summary>
        /// <value>The delete icon.</value>
        public Stream DeleteIcon => SvgIconLoader.GetStream(CoreIcons.Delete);

        /// <summary>
        /// Gets the eye icon.
        /// </summary>
        /// <value>The eye icon.</value>
        public Stream EyeIcon => SvgIconLoader.GetStream(CoreIcons.Eye);

        /// <summary>
        /// Event for when an action completes.
        /// </summary>
        public event EventHandler<PostOptionResult> ActionCompleted;

        #region DELETE COMMAND

        /// <summary>
        /// The delete command.
        /// </summary>
        private ICommand deleteCommand;

        /// <summary>
        /// Gets the delete command.
        /// </summary>
        /// <value>The delete command.</value>
        public ICommand DeleteCommand
        {
            get => deleteCommand;
            private set
            {
                // No notification when the same command instance is assigned again.
                if (Equals(deleteCommand, value))
                    return;
                deleteCommand = value;
                RaisePropertyChanged(nameof(DeleteCommand));
            }
        }

        /// <summary>
        /// Handles the delete command.
        /// </summary>
        private async void HandleDeleteCommand()
        {
            // The menu is hidden before the confirmation dialog opens, so the two never appear at
            // once.
            await Hide();

            // Post mode returns at the end of this block. Every other mode falls through to
            // comment deletion.
            if (_mode == OptionType.Post)
            {
                CyveTix.App.Helpers.Analytics.SendEvent("PostOptionsOverlay", "DeletePostTapped");

                // ShowDialog returns true for the "Yes" button. Any other answer reports Cancelled
                // with no post id.
                if (await Utilities.ShowDialog(string.Empty, Translator.Translate("42690", "Are you sure you want to delete this post ?"), Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No")))
                {
                    // Stays empty when the call succeeds and returns nothing. An exception,
                    // authentication included, supplies its message instead.
                    string error = string.Empty;

                    try
                    {
                       error = await _repository.DeletePost(_postId);
                    }
                    catch (CyveTix.Exceptions.CalvetroAuthenticationException authException) { error = authException.Message; await Utilities.HandleAuthenticationException(authException); }
                    catch (Exception exception) { error = exception.Message; }

                    // Raised after the attempt whether it succeeded or not. The subscriber tells
                    // the two apart by Error.
                    ActionCompleted?.Invoke(this, new PostOptionResult { Action = PostAction.PostDeleted, Error = error, PostId = _postId });
                }
                else
                {
                    ActionCompleted?.Invoke(this, new PostOptionResult { Action = PostAction.Cancelled });
                }

                return;
            }

            // Reached only in Comment mode.
            CyveTix.App.Helpers.Analytics.SendEvent("CommentOptionsOverlay", "DeleteCommentTapped");

            if (await Utilities.ShowDialog(string.Empty, Translator.Translate("42739", "Are you sure you want to delete this comment?"), Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No")))
            {
                string error = string.Empty;
                try
                {
                    // A reply is addressed by both its post id and its own id.
                    error = await _repository.DeleteReply(_postId, _replyId);
                }
                catch (CyveTix.Exceptions.CalvetroAuthenticationException authException) { error = authException.Message; await Utilities.HandleAuthenticationException(authException); }
                catch (Exception exception) { error = exception.Message; }

                // Lets the subscriber treat removing the main reply differently from removing a
                // nested one.
                PostAction action = _isMainReply ? PostAction.MainReplyDeleted : PostAction.ReplyDeleted;
                // Carries both ids so the subscriber can locate the removed reply.
                ActionCompleted?.Invoke(this, new PostOptionResult { Action = action, Error = error, PostId = _postId, ReplyId = _replyId });
            }
            else
            {
                ActionCompleted?.Invoke(this, new PostOptionResult { Action = PostAction.Cancelled });
            }

        }
        #endregion

        #region DISMISS COMMAND
        /// <summary>
        /// The dismiss command.
        /// </summary>
        private ICommand dismissCommand;

        /// <summary>
        /// Gets the dismiss command.
        /// </summary>
        /// <value>The dismiss command.</value>
        public ICommand DismissCommand
        {
            get => dismissCommand;
            private set
            {
                if (Equals(dismissCommand, value))
                    return;
                dismissCommand = value;
                RaisePropertyChanged(nameof(DismissCommand));
            }
        }

        /// <summary>
        /// Handles the dismiss command.
        /// </summary>
        private async void HandleDismissCommand()
        {
            // The analytics event is sent before the menu hides. Delete sends its event only after
            // hiding.
            CyveTix.App.Helpers.Analytics.SendEvent("PostOptionsOverlay", "HidePostTapped");

            await Hide();

            if (await Utilities.ShowDialog(string.Empty, Translator.Translate("42741", "Are you sure you want to hide this post?"), Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No")))
            {
                // The repository takes the identity as text. It is read when the user confirms,
                // not when the menu opened.
                Guid? socialidentity = _applicationInfo.UserInfo.SocialIdentity;

                string error = string.Empty;
                try
                {
                    await _repository.Dismiss(socialidentity.ToString(), _postId);
                }
                catch (CyveTix.Exceptions.CalvetroAuthenticationException authException) { await Utilities.HandleAuthenticationException(authException); }
                catch (Exception exception)
                {
                    error = exception.Message;
                }

                // Raised after the attempt whatever its outcome. A failure shows up only in Error.
                ActionCompleted?.Invoke(this, new PostOptionResult { Action = PostAction.Dismissed, Error = error, PostId = _postId });
            }
            else
            {
                // A "No" answer reports Cancelled with no post id.
                ActionCompleted?.Invoke(this, new PostOptionResult { Action = PostAction.Cancelled });
            }
        }

        #endregion

        #region CANCEL COMMAND
        /// <summary>
        /// The cancel command.
        /// </summary>
        private ICommand cancelCommand;

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public ICommand CancelCommand
        {
            get => cancelCommand;
            private set
            {
                if (Equals(cancelCommand, value))
                    return;
                cancelCommand = value;
                RaisePropertyChanged(nameof(CancelCommand));
            }
        }

        /// <summary>
        /// Handles the cancel command.
        /// </summary>
        private async void HandleCancelCommand()
        {
            // The hide animation completes before the subscriber is notified.
            await Hide();
            ActionCompleted?.Invoke(this, new PostOptionResult { Action = PostAction.Cancelled });
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PostOptionsOverlayViewModel"/> class.
        /// </summary>
        public PostOptionsOverlayViewModel(ISocialRepository repository, CyveTix.Synergy.Interfaces.IApplicationInfo applicationInfo)
        {
            // Commands are bound once. The dependencies below are used only when a command runs.
            CancelCommand = new Command(HandleCancelCommand);
            DismissCommand = new Command(HandleDismissCommand);
            DeleteCommand = new Command(HandleDeleteCommand);
            _repository = repository;
            _applicationInfo = applicationInfo;
        }

        /// <summary>
        /// Shows the overlay with a comment.
        /// </summary>
        /// <param name="comment">Comment.</param>
        public void Show(SocialComment comment, string postId, bool isMainReply = false)
        {
            // All state for the coming choice is set before the overlay appears, so the commands
            // act on this comment.
            _isMainReply = isMainReply;
            _mode = OptionType.Comment;
            _replyId = comment.Identifier;
            _postId = postId;

            // Hiding applies only to posts, so it is always turned off for comments.
            DismissVisible = false;
            DeleteVisible = comment.CanDelete;
            // With delete as the only possible option, the container is 50 tall when it is shown
            // and 0 when the comment offers nothing.
            ContainerHeight = DeleteVisible ? 50 : 0;

            Show();
        }

        /// <summary>
        /// Shows the overlay with a post.
        /// </summary>
        /// <param name="post">Post.</param>
        public void Show(SocialPost post)
        {
            // _isMainReply is left unchanged here. It is not read in Post mode.
            _mode = OptionType.Post;
            _postId = post.Identifier;

            DismissVisible = post.CanHide;
            DeleteVisible = post.CanDelete;

            // A base of 10 plus 40 per visible option gives 90 with both options, 50 with one and
            // 10 with none.
            ContainerHeight = 10;

            if (DismissVisible)
            {
                ContainerHeight += 40;
            }

            if (DeleteVisible)
            {
                ContainerHeight += 40;
            }

            Show();
        }

        /// <summary>
        /// Hides the overlay.
        /// </summary>
        /// <returns>The hide.</returns>
        public async System.Threading.Tasks.Task Hide()
        {
            // If View is not a PostOptionsOverlayView, both lookups yield null.
            var container = (View as PostOptionsOverlayView)?.GetOverlay();
            var modal = (View as PostOptionsOverlayView)?.GetPopup();

            // The scale-out runs alongside the 300 ms fade, so awaiting the fade covers both.
            modal?.ScaleTo(0, 300, Easing.Linear);

            await container?.FadeTo(0, 300, Easing.Linear);
        }

        /// <summary>
        /// Private and parameterless. Callers go through the two overloads, which set the mode and
        /// ids first.
        /// </summary>
        private async void Show()
        {
            var container = (View as PostOptionsOverlayView)?.GetOverlay();
            var modal = (View as PostOptionsOverlayView)?.GetPopup();

            // Zero-length animations reset both elements to hidden before the 100 ms scale-in and
            // 200 ms fade-in, which run together without being awaited.
            await modal?.ScaleTo(0, 0);
            await container?.FadeTo(0, 0);

            modal?.ScaleTo(1, 100, Easing.Linear);
            container?.FadeTo(1, 200, Easing.Linear);
        }
    }
}
