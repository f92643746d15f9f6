/*
 * Base view model for a page that shows one social post and its comments. Each time the view
 * appears, GetData takes the post from Parameter or fetches it by PostID, then calls the
 * subclass's OnDataRetrieved. Subclasses supply RefreshComments and HandlePostCommentCommand, and
 * they call BuildCommentCells to turn comment lists into cell models wired to the tap handlers
 * here. Likes, navigation and post-option results go through the repository, the navigation
 * service and the PostOptionsOverlay built in the constructor. MessagingCenter carries changes
 * between this card, reply cards and the feed, and the constructor's subscription is removed in
 * OnViewDestroyed.
 */
using CyveTix.App.ViewModels.BaseClasses;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorveDor.Social.CellModels;
using Xamarin.CommunityToolkit.Helpers;
using CyveTix.App.Helpers;
using CyveTix.App.Controls.ViewModels;
using CyveTix.Synergy.Interfaces;
using CyveTix.DataSources.Interfaces;
using TorveDor.Social.Models;
using TorveDor.Social.Constants;
using TorveDor.Social.Repositories;
using System.Windows.Input;
using CyveTix.App.Models;
using CyveTix.Synergy.Helpers;
using CyveTix.Helpers;
using Xamarin.Essentials;
using TorveDor.Social.Controls;
using TorveDor.Social.Helpers;

namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// Abstract, so a page model must derive from it and implement OnDataRetrieved, which runs once
    /// GetData has set Post.
    /// </summary>
    public abstract class BasePostCardModel : BaseViewModel
    {
        protected readonly ISocialRepository _repository;
        protected readonly INavigationService _navigationService;
        protected readonly ISettingsDataSource _settingsDataSource;
        protected IApplicationInfo _applicationInfo;
        /// <summary>
        /// Created once in the constructor, and its ActionCompleted event is routed to
        /// PostOptionsOverlay_ActionCompleted for the life of this model.
        /// </summary>
        protected PostOptionsOverlay _postOptions;

        SocialPost _post;
        ObservableCollection<SocialCommentCellModel> _comments;
        TitlebarViewModel _titlebar;
        bool _isRefreshing;
        PostCardParameter _parameter;
        ImageSource _postCommentUserPic;
        string _myComment;
        bool _postCommentEnabled;
        bool _postCommentCommandVisible;
        bool _postCommentWaterMarkVisible;
        bool _replyToVisible;
        string _replyToText;
        bool _myCommentFocused;

        #region Properties

        public SocialPost Post
        {
            get => _post;
            set
            {
                if (Equals(_post, value))
                    return;
                _post = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<SocialCommentCellModel> Comments
        {
            get => _comments;
            set
            {
                if (Equals(_comments, value))
                    return;
                _comments = value;
                OnPropertyChanged();
            }
        }

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value))
                    return;
                _titlebar = value;
                OnPropertyChanged();
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                    return;
                _isRefreshing = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Must be set before the view appears, because GetData reads it to decide where the post
        /// comes from; while it is null, GetData only loads the user picture and shows the
        /// watermark.
        /// </summary>
        public PostCardParameter Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                    return;
                _parameter = value;
                OnPropertyChanged();
            }
        }

        public ImageSource PostCommentUserPic
        {
            get => _postCommentUserPic;
            set
            {
                if (Equals(_postCommentUserPic, value))
                    return;
                _postCommentUserPic = value;
                OnPropertyChanged();
            }
        }

        public string MyComment
        {
            get => _myComment;
            set
            {
                if (string.Equals(_myComment, value, StringComparison.Ordinal))
                    return;
                _myComment = value;
                OnPropertyChanged();
            }
        }

        public bool PostCommentEnabled
        {
            get => _postCommentEnabled;
            set
            {
                if (_postCommentEnabled == value)
                    return;
                _postCommentEnabled = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Uses a translation key with "Post" as the fallback text, while the watermark below has
        /// only untranslated default text.
        /// </summary>
        public string PostCommentText => Translator.Translate("42756", "Post");

        public string PostCommentWaterMarkText => Translator.TranslateToDo("Add a reply");

        public bool PostCommentCommandVisible
        {
            get => _postCommentCommandVisible;
            set
            {
                if (_postCommentCommandVisible == value)
                    return;
                _postCommentCommandVisible = value;
                OnPropertyChanged();
            }
        }

        public bool PostCommentWaterMarkVisible
        {
            get => _postCommentWaterMarkVisible;
            set
            {
                if (_postCommentWaterMarkVisible == value)
                    return;
                _postCommentWaterMarkVisible = value;
                OnPropertyChanged();
            }
        }

        public bool ReplyToVisible
        {
            get => _replyToVisible;
            set
            {
                if (_replyToVisible == value)
                    return;
                _replyToVisible = value;
                OnPropertyChanged();
            }
        }

        public string ReplyToText
        {
            get => _replyToText;
            set
            {
                if (string.Equals(_replyToText, value, StringComparison.Ordinal))
                    return;
                _replyToText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Calls the icon loader on every read, and nothing is cached here.
        /// </summary>
        public Stream SendIcon
        {
            get => SvgIconLoader.GetStream(typeof(SocialIcons), SocialIcons.Paperplane);
        }

        public bool MyCommentFocused
        {
            get { return _myCommentFocused; }
            set
            {
                if (_myCommentFocused == value)
                    return;
                _myCommentFocused = value;
                OnPropertyChanged();

                // The watermark shows only when the entry is unfocused and holds nothing but
                // whitespace. For example, losing focus with "hi" typed keeps it hidden. The
                // MyComment setter does not recompute it, so it changes only on focus changes.
                PostCommentWaterMarkVisible = !_myCommentFocused && string.IsNullOrWhiteSpace(MyComment);
                PostCommentCommandVisible = _myCommentFocused;
            }
        }
        public ICommand RefreshCommand { get; }
        /// <summary>
        /// async void because Command takes an Action. IsRefreshing is cleared only after
        /// RefreshComments completes, which stops the pull-to-refresh indicator.
        /// </summary>
        async void HandleRefreshCommandAsync()
        {
            await RefreshComments();

            IsRefreshing = false;
        }

        public ICommand PostCommentCommand { get; }
        /// <summary>
        /// Does nothing by default, so the post button has no effect unless a subclass overrides
        /// this.
        /// </summary>
        protected virtual void HandlePostCommentCommand()
        {
        }

        #endregion
        protected BasePostCardModel(ISocialRepository repository, INavigationService navigationService, ISettingsDataSource settingsDataSource, IApplicationInfo applicationInfo)
        {
            _repository = repository;
            _navigationService = navigationService;
            _settingsDataSource = settingsDataSource;
            _applicationInfo = applicationInfo;
            // Starts with an empty title.
            Titlebar = new TitlebarViewModel("", true, false);
            PostCommentCommand = new Command(HandlePostCommentCommand);
            RefreshCommand = new Command(HandleRefreshCommandAsync);
            Comments = new ObservableCollection<Social.CellModels.SocialCommentCellModel>();

            // When any sender publishes a SocialComment under "CommentLikedInReplyCard"
            // (Comment_LikeTapped does so after each like toggle), the matching cell is found. All
            // comments for the post are then reloaded so that cell's like info matches the server,
            // which requires Post to be set. Comments that have no cell here are ignored.
            MessagingCenter.Subscribe<SocialComment>(this, "CommentLikedInReplyCard", async (m) =>
            {
                var cell = Comments.FirstOrDefault(x => x.Comment != null && x.Comment.Identifier.Equals(m.Identifier));
                if (cell != null)
                {
                    try
                    {
                        var socialComments = await _repository.GetCommentsForPost(Post.Identifier);
                        var comment = socialComments?.FirstOrDefault(x => x.Identifier.Equals(cell.Comment.Identifier));
                        if (comment != null)
                        {
                            cell.RefreshLikes(comment.LikeInfo);
                        }
                    }
                    catch (Exception e)
                    {
                        await Utilities.HandleException(e);
                    }
                }
            });

            _postOptions = new PostOptionsOverlay(repository, applicationInfo);
            _postOptions.ActionCompleted += PostOptionsOverlay_ActionCompleted;
        }

        protected abstract void OnDataRetrieved();
        /// <summary>
        /// async void override, so appearance does not wait for loading, and every appearance runs
        /// GetData again.
        /// </summary>
        protected override async void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            await GetData();
        }
        /// <summary>
        /// Removes the subscription made in the constructor, so later like messages no longer reach
        /// this model.
        /// </summary>
        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();

            MessagingCenter.Unsubscribe<SocialComment>(this, "CommentLikedInReplyCard");
        }
        /// <summary>
        /// async void and not awaited by GetData, so the picture arrives independently of the post.
        /// It reads the current user's ResourceId.
        /// </summary>
        private async void LoadUserImage()
        {
            PostCommentUserPic = await ImageLoader.LoadEmployeeImageAsync(_applicationInfo.UserInfo.ResourceId);
        }
        /// <summary>
        /// Cancels pending repository requests when the page hides.
        /// </summary>
        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            _repository.Cancel();
        }
        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _repository.Cancel();
        }
        /// <summary>
        /// Default completes at once without touching Comments.
        /// </summary>
        protected virtual async Task RefreshComments()
        {
            await Task.FromResult(0);
        }
        /// <summary>
        /// A post passed in Parameter always wins. Otherwise the post is fetched only when PostID
        /// is non-empty and differs, ignoring case, from the current Post. For example, if
        /// Post.Identifier is "ab12" and PostID is "AB12", there is no fetch and no OnDataRetrieved
        /// call, so coming back to the page does not reload.
        /// </summary>
        protected async Task GetData()
        {
            LoadUserImage();
            PostCommentWaterMarkVisible = true;
            if (Parameter != null)
            {
                if (Parameter.Post != null)
                {
                    Post = Parameter.Post;
                    OnDataRetrieved();
                }
                else if (!String.IsNullOrEmpty(Parameter.PostID) && (Post == null || (Post != null && !Post.Identifier.Equals(Parameter.PostID, StringComparison.OrdinalIgnoreCase))))
                {
                    try
                    {
                        Post = await _repository.GetPostById(Parameter.PostID);

                        // After the message and back navigation, execution falls through, so
                        // OnDataRetrieved still runs and overrides see a null Post in this case.
                        if (Post == null)
                        {
                            await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.TranslateToDo("Social Post cannot be found"));
                            await _navigationService.GoBack();
                        }

                        OnDataRetrieved();
                    }
                    catch (CyveTix.Exceptions.CalvetroAuthenticationException ex)
                    {
                        await Utilities.HandleAuthenticationException(ex);
                    }
                    catch (Exception)
                    {
                        await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.TranslateToDo("Social Post cannot be found"));
                        await _navigationService.GoBack();
                    }
                }

                // Runs whether or not a post was loaded, and asks listeners of "FeedRefresh" to
                // reload.
                if (Parameter.FromPush)
                {
                    MessagingCenter.Instance.Send<BaseViewModel>(this, "FeedRefresh");
                }
            }
        }

        /// <summary>
        /// Rebuilds Comments from data. The old cells' tap handlers are detached first so they stop
        /// calling back into this model. When data is null, Comments is simply left empty.
        /// allComments lets child detection look beyond data, for example when data holds one
        /// thread's replies but allComments holds the whole post. mainCommentIdentifier is passed
        /// unchanged to each cell.
        /// </summary>
        protected void BuildCommentCells(List<SocialComment> data, string mainCommentIdentifier = "", List<SocialComment> allComments = null)
        {
            foreach (var cell in Comments)
            {
                cell.SenderTapped -= Cell_SenderTapped;
                cell.LikeTapped -= Comment_LikeTapped;
                cell.ParentCommentTapped -= Comment_ParentCommentTapped;
                cell.ReplyTapped -= Comment_ReplyTapped;
                cell.MoreOptionsTapped -= Comment_MoreOptionsTapped;
            }

            Comments.Clear();

            if (data != null)
            {
                var collection = new List<SocialCommentCellModel>();
                foreach (var comment in data)
                {
                    // Falls back to data itself when no wider list is given.
                    var listOfAllComments = allComments != null ? allComments : data;

                    // For example, if C2.ParentComment has C1's Identifier, C1 gets hasChildren
                    // true and C2 gets false unless something else points to it.
                    bool hasChildren = CommentHasChildren(comment, listOfAllComments);

                    var cell = new SocialCommentCellModel(comment, mainCommentIdentifier, hasChildren, true);
                    cell.SenderTapped += Cell_SenderTapped;
                    cell.LikeTapped += Comment_LikeTapped;
                    cell.ReplyTapped += Comment_ReplyTapped;
                    cell.ParentCommentTapped += Comment_ParentCommentTapped;
                    cell.MoreOptionsTapped += Comment_MoreOptionsTapped;
                    cell.HandleUrl += Cmt_HandleUrl;
                    collection.Add(cell);
                }
                // Replaces the cleared collection with a new instance in one step, so the change
                // notification fires once instead of once per added cell.
                Comments = new ObservableCollection<Social.CellModels.SocialCommentCellModel>(collection);
            }

        }

        /// <summary>
        /// Forwards a cell's link tap to HandleUrl.
        /// </summary>
        private void Cmt_HandleUrl(object sender, EntityStyle e)
        {
            HandleUrl(e);
        }

        private void HandleUrl(EntityStyle obj)
        {
            // Empty URLs and strings that are not absolute are skipped, and
            // OpenAsync is not awaited.
            if (!String.IsNullOrEmpty(obj.URL) && Uri.TryCreate(obj.URL, UriKind.Absolute, out var uri))
            {
                Launcher.OpenAsync(uri);
            }
        }


        /// <summary>
        /// Toggles by the post's current LikeStatus, passing 1 where Comment_LikeTapped passes 2.
        /// LikeInfo is not changed locally, and a failure goes only to analytics without telling
        /// the user.
        /// </summary>
        protected virtual async Task HandleLikeTapped(object sender, SocialPost p)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "LikeTapped", string.Empty, 0);

            try
            {
                if (p.LikeInfo.LikeStatus)
                {
                    await _repository.LikePostDelete(p.Identifier);
                }
                else
                {
                    await _repository.LikePost(p.Identifier, 1);
                }
            }
            catch (Exception ex)
            {
                AnalyticsCore.SendException(ex, nameof(BasePostCardModel), "HandleLikeTapped");
            }
        }

        /// <summary>
        /// A null result is ignored, and a non-empty Error takes precedence over the reported
        /// action.
        /// </summary>
        private async void PostOptionsOverlay_ActionCompleted(object sender, Controls.PostOptionResult result)
        {
            if (result != null)
            {
                if (!string.IsNullOrWhiteSpace(result.Error))
                {
                    await Utilities.ShowMessage(Translator.Translate("4467", "Error"), result.Error);
                }
                else if (result.Action == PostOptionsOverlay.PostAction.MainReplyDeleted || result.Action == PostOptionsOverlay.PostAction.ReplyDeleted)
                {
                    // Deleting a reply removes just its cell and keeps the card open, while
                    // MainReplyDeleted closes the card.
                    if (result.Action == PostOptionsOverlay.PostAction.ReplyDeleted)
                    {
                        var commentCell = Comments.FirstOrDefault(x => x.Comment != null && x.Comment.Identifier.Equals(result.ReplyId));
                        Comments.Remove(commentCell);
                    }
                    else
                    {
                        await _navigationService.GoBack();
                    }
                    // The timeline counts the post's comments, so the deleted one leaves them too.
                    Post.Comments?.RemoveAll(x => x.Identifier.Equals(result.ReplyId));
                    // Broadcasts the changed post to the feed and this model to other post card
                    // listeners so they can update their counts.
                    MessagingCenter.Send(Post, "UpdateCommentInFeed");
                    MessagingCenter.Send(this, "UpdateCommentsInPostCard");
                }
                else if (result.Action == PostOptionsOverlay.PostAction.PostDeleted || result.Action == PostOptionsOverlay.PostAction.Dismissed)
                {
                    // Deleting, hiding and translating remove the post from the feed and close the
                    // card. This uses Post.Identifier, so Post must be set when an option
                    // completes.
                    MessagingCenter.Send(Post.Identifier, "RemovePostFromFeed");
                    await _navigationService.GoBack();
                }
                else if (result.Action == PostOptionsOverlay.PostAction.Translated)
                {
                    // A translated post is handled the same way as a deleted or dismissed one.
                    MessagingCenter.Send(Post.Identifier, "RemovePostFromFeed");
                    await _navigationService.GoBack();
                }
            }
        }
        /// <summary>
        /// Opens the options for a comment, using the current post's Identifier, so Post must be
        /// set.
        /// </summary>
        private void Comment_MoreOptionsTapped(object sender, SocialComment e)
        {
            _postOptions?.Show(e, Post.Identifier, false);
        }
        /// <summary>
        /// Opens the options for a whole post.
        /// </summary>
        protected void Cell_MoreOptionsTapped(object sender, SocialPost e)
        {
            _postOptions?.Show(e);
        }
        /// <summary>
        /// IsLoading stays true while the lookup runs, and it is reset afterwards even when an
        /// exception was handled. A group sender is loaded with the current user's social identity
        /// and then opened as a group card, while any other sender is opened as a "Resource"
        /// entity.
        /// </summary>
        protected async void Cell_SenderTapped(object sender, SocialPost p)
        {
            IsLoading = true;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SenderButtonTapped", string.Empty, 0);

            try
            {
                if (p.SenderIsGroup)
                {
                    SocialGroup group = await _repository.GetGroup(_applicationInfo.UserInfo.SocialIdentity.ToString(), p.SenderGroupId.ToString());
                    await _navigationService.NavigateTo<IGroupCardViewModel>(group);
                }
                else
                {
                    await _navigationService.NavigateToEntity("Resource", p.SenderResId);
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            IsLoading = false;
        }
        private void Comment_ReplyTapped(object sender, SocialComment e)
        {
            // This local variable shadows the Parameter property, so the current card's parameter
            // is left unchanged. The navigation call is not awaited.
            PostCardParameter Parameter = new PostCardParameter();
            Parameter.Comment = e;
            Parameter.Post = Post;
            _navigationService.NavigateTo<IReplyCardViewModel>(Parameter);
        }
        /// <summary>
        /// Toggles like the post version but passes 2. The message is sent even if the call failed,
        /// so the subscription in the constructor reloads the true like state from the server.
        /// </summary>
        protected async void Comment_LikeTapped(object sender, SocialComment comment)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "LikeCommentTapped", string.Empty, 0);

            try
            {
                if (comment.LikeInfo.LikeStatus)
                {
                    await _repository.LikePostDelete(comment.Identifier);
                }
                else
                {
                    await _repository.LikePost(comment.Identifier, 2);
                }
            }
            catch (Exception ex)
            {
                AnalyticsCore.SendException(ex, nameof(BasePostCardModel), "Comment_LikeTapped");
            }

            MessagingCenter.Send(comment, "CommentLikedInReplyCard");
        }
        protected void Comment_ParentCommentTapped(object sender, SocialComment comment)
        {
            // Opens a reply card focused on the tapped comment.
            _navigationService.NavigateTo<IReplyCardViewModel>(new PostCardParameter { Post = Post, Comment = comment });
        }
        /// <summary>
        /// Linear scan of allComments, so BuildCommentCells does n×n checks for n comments. A null
        /// comment or comments without a parent never match, and the scan stops at the first child
        /// found.
        /// </summary>
        static bool CommentHasChildren(SocialComment comment, List<SocialComment> allComments)
        {
            foreach (var c in allComments)
            {
                if (comment != null && c.ParentComment != null && c.ParentComment.Identifier.Equals(comment.Identifier))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
