/*
 * Presents an action sheet with Hide and Delete options for a social post or a comment, and
 * carries out the chosen one through the social repository. A Show overload stores the target ids,
 * the mode and button visibility, then opens the sheet. The sheet's ButtonTapped event is routed
 * by identifier to the hide or delete handler, and those handlers read that stored state. Each
 * handler asks for confirmation, calls the repository and raises ActionCompleted with a
 * PostOptionResult, or with Cancelled if the user answers No. Show must therefore run before a
 * tap, and each call to Show replaces the ids from the previous one.
 */
using System;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.Models;
using TorveDor.Social.Repositories;

namespace TorveDor.Social.Controls
{

    public class PostOptionsOverlay
    {
        public enum OptionType
        {
            Post,
            Comment
        }

        /// <summary>
        /// Built once in the constructor and reused by every Show call, so its buttons and tap
        /// handler are wired only once.
        /// </summary>
        private ActionSheet _sheet = null;
        /// <summary>
        /// Read only in comment mode, where it decides between MainReplyDeleted and ReplyDeleted.
        /// </summary>
        private bool _isMainReply = false;
        /// <summary>
        /// Set by the Show overload that was called and read by HandleDeleteCommand to pick the
        /// post or the reply branch.
        /// </summary>
        private OptionType _mode;
        private readonly ISocialRepository _repository;
        private readonly IApplicationInfo _applicationInfo;
        public event EventHandler<PostOptionResult> ActionCompleted;

        private string _postId = null;
        /// <summary>
        /// Set only by the comment Show overload; in post mode it may still hold an earlier
        /// comment's id, but only the comment branch reads it.
        /// </summary>
        private string _replyId = null;

        /// <summary>
        /// Invoked without awaiting from the sheet's tap handler; it confirms, deletes the post or
        /// the reply and reports the outcome on ActionCompleted.
        /// </summary>
        private async void HandleDeleteCommand()
        {
            if (_mode == OptionType.Post)
            {
                AnalyticsCore.SendEvent("PostOptionsOverlay", "DeletePostTapped");
                var result = await Utilities.ShowDialog(string.Empty, Translator.Translate("42690", "Are you sure you want to delete this post ?"), Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No"));

                if (result)
                {
                    string deleteResult = string.Empty;

                    try
                    {
                        // Whatever string the repository returns is passed on as Error, and a
                        // caught exception's message replaces it.
                        deleteResult = await _repository.DeletePost(_postId);
                    }
                    catch (CalvetroAuthenticationException e)
                    {
                        // An authentication failure still raises ActionCompleted below, with the
                        // exception message as the error.
                        deleteResult = e.Message;
                        await Utilities.HandleAuthenticationException(e);
                    }
                    catch (Exception e)
                    {
                        deleteResult = e.Message;
                    }

                    ActionCompleted?.Invoke(this, new PostOptionResult() { Action = PostAction.PostDeleted, Error = deleteResult, PostId = _postId });
                }
                else
                {
                    ActionCompleted?.Invoke(this, new PostOptionResult() { Action = PostAction.Cancelled });
                }
            }
            else
            {
                AnalyticsCore.SendEvent("CommentOptionsOverlay", "DeleteCommentTapped");
                var result = await Utilities.ShowDialog(string.Empty, Translator.Translate("42739", "Are you sure you want to delete this comment?"), Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No"));

                if (result)
                {
                    string deleteResult = string.Empty;

                    try
                    {
                        deleteResult = await _repository.DeleteReply(_postId, _replyId);
                    }
                    catch (CalvetroAuthenticationException e)
                    {
                        deleteResult = e.Message;
                        await Utilities.HandleAuthenticationException(e);
                    }
                    catch (Exception e)
                    {
                        deleteResult = e.Message;
                    }

                    // The reply id is included only here, so listeners can remove the specific
                    // reply; the flag comes from the isMainReply argument of the comment Show
                    // call.
                    var postType = _isMainReply ? PostAction.MainReplyDeleted : PostAction.ReplyDeleted;

                    ActionCompleted?.Invoke(this, new PostOptionResult() { Action = postType, Error = deleteResult, PostId = _postId, ReplyId = _replyId });
                }
                else
                {
                    ActionCompleted?.Invoke(this, new PostOptionResult() { Action = PostAction.Cancelled });
                }
            }
        }
        
        /// <summary>
        /// Hides the stored post for the current user's social identity after confirmation, then
        /// raises Dismissed or Cancelled.
        /// </summary>
        private async void HandleDismissCommand()
        {
            AnalyticsCore.SendEvent("PostOptionsOverlay", "HidePostTapped");
            var result = await Utilities.ShowDialog(string.Empty, Translator.Translate("42741", "Are you sure you want to hide this post?"), Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No"));

            if (result)
            {
                Guid? socialId = _applicationInfo.UserInfo.SocialIdentity;

                string hideResult = string.Empty;

                try
                {
                    await _repository.Dismiss(socialId.ToString(), _postId);
                }
                catch (CalvetroAuthenticationException e)
                {
                    // Unlike the delete paths, an authentication failure here does not set
                    // hideResult, so the Dismissed result carries an empty Error.
                    await Utilities.HandleAuthenticationException(e);
                }
                catch (Exception e)
                {
                    hideResult = e.Message;
                }

                ActionCompleted?.Invoke(this, new PostOptionResult { Action = PostAction.Dismissed, Error = hideResult, PostId = _postId });
            }
            else
            {
                ActionCompleted?.Invoke(this, new PostOptionResult { Action = PostAction.Cancelled });
            }
        }

        /// <summary>
        /// Identifiers other than "hide" and "delete" are ignored, and the comparison is
        /// case-insensitive.
        /// </summary>
        private void SheetButtonTapped(string identifier, object parameter, object buttonparameter)
        {
            if ("hide".Equals(identifier, StringComparison.OrdinalIgnoreCase))
            {
                HandleDismissCommand();
            }
            else if ("delete".Equals(identifier, StringComparison.OrdinalIgnoreCase))
            {
                HandleDeleteCommand();
            }
        }

        public enum PostAction
        {
            Dismissed,
            PostDeleted,
            ReplyDeleted,
            Cancelled,
            MainReplyDeleted,
            Translated
        }

        public PostOptionsOverlay(ISocialRepository repository, IApplicationInfo applicationInfo)
        {
            _repository = repository;
            _applicationInfo = applicationInfo;

            _sheet = new ActionSheet();
            // These identifiers must match the strings tested in SheetButtonTapped and
            // ShowHideButton.
            _sheet.AddButton("hide", Translator.Translate("89", "Hide"), SvgIconLoader.GetStream(CoreIcons.Hide));
            _sheet.AddButton("delete", Translator.Translate("16636", "Delete"), SvgIconLoader.GetStream(CoreIcons.Delete));

            _sheet.ButtonTapped += SheetButtonTapped;
        }

        /// <summary>
        /// Comment mode always hides the Hide button and shows Delete only when the comment allows
        /// it, so a comment tap can only reach the delete handler.
        /// </summary>
        public void Show(SocialComment comment, string postId, bool isMainReply = false)
        {
            _isMainReply = isMainReply;
            _mode = OptionType.Comment;
            _replyId = comment.Identifier;
            _postId = postId;
            _sheet.ShowHideButton("hide", false);
            _sheet.ShowHideButton("delete", comment.CanDelete);
            _sheet.Show();
        }

        /// <summary>
        /// Post mode does not reset _isMainReply, which matters only in comment mode.
        /// </summary>
        public void Show(SocialPost post)
        {
            _mode = OptionType.Post;
            _postId = post.Identifier;
            _sheet.ShowHideButton("hide", post.CanHide);
            _sheet.ShowHideButton("delete", post.CanDelete);
            _sheet.Show();
        }
    }
}
