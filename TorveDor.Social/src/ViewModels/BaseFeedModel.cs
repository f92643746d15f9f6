/*
 * Base view model for a social timeline feed: a subclass overrides GetData to load posts and calls
 * BuildCells to turn each SocialPost into a TimeLineCellModel wired to the shared tap handlers
 * below. New posts start from an action sheet whose button opens a composer popup, with a
 * PostParameter prefilled from Parameter. Composers come from CreatePostView, which hooks their
 * PopupClosed event. MessagingCenter messages edit FeedList in place ("RemovePostFromFeed",
 * "PollVoted") or set _needsRefresh ("FeedRefresh"), which is acted on when the view appears again
 * or a hooked composer closes. All four subscriptions are removed in OnViewDestroyed.
 */
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.Constants;
using TorveDor.Social.Controls;
using TorveDor.Social.Helpers;
using TorveDor.Social.CellModels;
using TorveDor.Social.Models;
using TorveDor.Social.Repositories;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq;
using DryIoc;

namespace TorveDor.Social.ViewModels
{
    public abstract class BaseFeedModel : BaseViewModel
    {
        /// <summary>
        /// Composer most recently created by CreatePostView; the "FeedRefresh" popup handler
        /// compares against it to tell the feed's own composer from one it did not open.
        /// </summary>
        protected INewSocialPostMainViewModel _newPostView;
        protected readonly INavigationService _navigationService;
        private readonly IApplicationInfo _applicationInfo;
        protected readonly ISocialRepository _socialRepository;
        protected readonly ISettingsDataSource _settingsDataSource;
        /// <summary>
        /// Set by any "FeedRefresh" message and read by OnViewIsAppearing and NewMode_PopupClosed;
        /// only NewMode_PopupClosed sets it back to false.
        /// </summary>
        protected bool _needsRefresh;
        /// <summary>
        /// Overlay behind a cell's more-options button; its ActionCompleted event removes deleted
        /// or dismissed posts from FeedList.
        /// </summary>
        PostOptionsOverlay _postOptions;

        ActionSheet _newPostOptions;
        /// <summary>
        /// Each member's ToString() is both the button identifier given to AddButton and the string
        /// NewPostOptions_ButtonTapped compares against, so the two stay in step when a member is
        /// renamed.
        /// </summary>
        enum NewSocialPostType
        {
            Post,
            Entity,
            Photo
        }

        protected BaseFeedModel(
            INavigationService navigationService,
            ISocialRepository socialRepository,
            ISettingsDataSource settingsDataSource,
            IApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo;
            _settingsDataSource = settingsDataSource;
            _navigationService = navigationService;
            _socialRepository = socialRepository;
            RefreshCommand = new Command(HandleRefreshCommand);
            NewPostCommand = new Command(HandleNewPostCommand);

            // The sheet stays open after a tap; NewPostOptions_ButtonTapped closes it itself
            // before acting.
            _newPostOptions = new ActionSheet() { CloseOnButtonTap = false };
            _newPostOptions.AddButton(NewSocialPostType.Post.ToString(), Translator.TranslateToDo("Write"), SvgIconLoader.GetStream(GetType(), SocialIcons.Post));
            _newPostOptions.AddButton(NewSocialPostType.Photo.ToString(), Translator.Translate("445", "Attachments"), SvgIconLoader.GetStream(CoreIcons.PaperClip));
            _newPostOptions.AddButton(NewSocialPostType.Entity.ToString(), Translator.Translate("42684", "Synergy Link"), SvgIconLoader.GetStream(CoreIcons.Link));
            _newPostOptions.ButtonTapped += NewPostOptions_ButtonTapped;

            _postOptions = new PostOptionsOverlay(_socialRepository, _applicationInfo);
            _postOptions.ActionCompleted += PostOptionsOverlay_ActionCompleted;

            // The floating button runs the same handler as NewPostCommand, so both open the same
            // action sheet.
            NewPostButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus), true, false)
            {
                Command = new Command(HandleNewPostCommand)
            };

            // The message body is a post identifier; only the first cell whose post matches is
            // removed, and an unknown identifier leaves the feed as it is.
            MessagingCenter.Subscribe<string>(this, "RemovePostFromFeed", (sender) =>
            {
                var cell = FeedList.FirstOrDefault(x => x.Post != null && x.Post.Identifier.Equals(sender));
                if (cell != null)
                {
                    FeedList.Remove(cell);
                }
            });

            // Only flags the feed; the reload happens later, when the view appears or a hooked
            // composer popup closes.
            MessagingCenter.Subscribe<BaseViewModel>(this, "FeedRefresh", (sender) =>
            {
                _needsRefresh = true;
            });

            // A new post sent from a composer this feed did not open (a file shared into the app)
            // reloads the feed when that popup closes too, as the feed's own composers do.
            MessagingCenter.Subscribe<BasePopupViewModel>(this, "FeedRefresh", (sender) =>
            {
                    _needsRefresh = true;
                    // The feed's own composer was already hooked in CreatePostView, so only a
                    // foreign composer is hooked here; hooking _newPostView again would run
                    // NewMode_PopupClosed twice for one close.
                    if (sender is NewSocialPostMainViewModel composer && composer != _newPostView)
                        composer.PopupClosed += NewMode_PopupClosed;
            });

            // Replaces the voted post's cell with a fresh one built from the updated post, at the
            // same index, so the feed keeps its order and scroll position. The handlers attached
            // here must match those in BuildCells, or the new cell would lose taps.
            MessagingCenter.Subscribe<SocialPost>(this, "PollVoted", (post) =>
            {
                var cell = FeedList.FirstOrDefault(f => f.Post != null && f.Post.Identifier.Equals(post.Identifier));
                if (cell != null)
                {
                    int i = FeedList.IndexOf(cell);
                    // IndexOf can return -1 if the cell was removed between the search and this
                    // call; then nothing is replaced.
                    if (i >= 0)
                    {
                        FeedList.RemoveAt(i);

                        var newCell = new TimeLineCellModel(post, _applicationInfo, _settingsDataSource);

                        newCell.LikeTapped += Cell_LikeTapped;
                        newCell.ImageTapped += Cell_ImageTapped;
                        newCell.MoreOptionsTapped += Cell_MoreOptionsTapped;
                        newCell.ShowMorePhotosTapped += Cell_ShowMorePhotosImagesTapped;
                        newCell.ReshareTapped += Cell_ReshareTapped;
                        newCell.Tapped += Cell_Tapped;
                        newCell.PollImageTapped += Cell_PollImageTapped;
                        FeedList.Insert(i, newCell);
                    }
                }
            });
        }

        /// <summary>
        /// A pending refresh triggers a full reload; otherwise only the loading state is cleared.
        /// _needsRefresh is not reset here, so it stays set until a hooked composer popup closes.
        /// </summary>
        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);

            if (_needsRefresh)
            {
                GetData();
            }
            else
            {
                IsLoading = false;
            }
        }

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();

            // Each subscription was made with this instance as subscriber, so each is removed here
            // by the same message name and sender type.
            MessagingCenter.Unsubscribe<BaseViewModel>(this, "FeedRefresh");
            MessagingCenter.Unsubscribe<BasePopupViewModel>(this, "FeedRefresh");
            MessagingCenter.Unsubscribe<SocialPost>(this, "PollVoted");
            MessagingCenter.Unsubscribe<string>(this, "RemovePostFromFeed");
        }

        bool _loadingOverlayIsVisible;
        public bool LoadingOverlayIsVisible
        {
            get => _loadingOverlayIsVisible;
            set => SetProperty(ref _loadingOverlayIsVisible, value);
        }

        RoundButtonViewModel _newPostButton;
        public RoundButtonViewModel NewPostButton
        {
            get => _newPostButton;
            set => SetProperty(ref _newPostButton, value);
        }

        /// <summary>
        /// GetData replaces this collection with an empty one instead of clearing it, so bindings
        /// receive a new instance on every reload.
        /// </summary>
        ObservableRangeCollection<TimeLineCellModel> _feedList;
        public ObservableRangeCollection<TimeLineCellModel> FeedList
        {
            get => _feedList;
            set => SetProperty(ref _feedList, value);
        }

        bool _isRetrievingNextPage;
        public bool IsRetrievingNextPage
        {
            get => _isRetrievingNextPage;
            set => SetProperty(ref _isRetrievingNextPage, value);
        }

        bool _isEndOfList;
        public bool IsEndOfList
        {
            get => _isEndOfList;
            set => SetProperty(ref _isEndOfList, value);
        }

        bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        bool _isPullToRefreshEnabled;
        public bool IsPullToRefreshEnabled
        {
            get => _isPullToRefreshEnabled;
            set => SetProperty(ref _isPullToRefreshEnabled, value);
        }

        bool _showNewPostButton;
        public bool ShowNewPostButton
        {
            get => _showNewPostButton;
            set => SetProperty(ref _showNewPostButton, value);
        }

        BaseTimelineMonitorItem _parameter;
        /// <summary>
        /// When set, its EntityType decides which person or project fields are prefilled on a new
        /// post.
        /// </summary>
        public BaseTimelineMonitorItem Parameter
        {
            get => _parameter;
            set => SetProperty(ref _parameter, value);
        }

        public ICommand RefreshCommand { get; }
        /// <summary>
        /// Both loading flags are cleared before GetData so the reload starts from a clean state.
        /// </summary>
        private void HandleRefreshCommand()
        {
            IsLoading = false;
            IsRetrievingNextPage = false;
            GetData();
        }

        public ICommand NewPostCommand { get; }
        /// <summary>
        /// Only shows the sheet; the user's choice is handled in NewPostOptions_ButtonTapped.
        /// </summary>
        private void HandleNewPostCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "NewPostButtonTapped");
            _newPostOptions.Show();
        }

        /// <summary>
        /// Deleted and hidden posts are handled. An error shows a message and leaves the feed
        /// unchanged. On success the matching cell is removed locally, with no reload.
        /// </summary>
        private async void PostOptionsOverlay_ActionCompleted(object sender, Controls.PostOptionResult result)
        {
            switch (result.Action)
            {
                // Dismissed shares the PostDeleted branch, so any action that reports a post id
                // without an error removes that post's cell.
                case PostOptionsOverlay.PostAction.Dismissed:
                case PostOptionsOverlay.PostAction.PostDeleted:

                    if (!string.IsNullOrWhiteSpace(result.Error))
                    {
                        await Utilities.ShowMessage(Translator.Translate("4467", "Error"), result.Error);
                    }
                    else
                    {
                        var cell = FeedList.FirstOrDefault(x => x.Post != null && x.Post.Identifier.Equals(result.PostId));
                        if (cell != null)
                        {
                            FeedList?.Remove(cell);
                        }
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the popup parameter from Parameter first, then sets Type from the tapped button,
        /// which overwrites the Attachment type a project sets. Example: on a project feed, tapping
        /// the Photo button yields ProjectId, ProjectName and Receivers with Type Camera. An
        /// identifier matching no button opens nothing.
        /// </summary>
        private async void NewPostOptions_ButtonTapped(string identifier, object sheetParameter, object buttonParameter)
        {
            _newPostOptions.Close();
            var parameter = new PostParameter();
            if (Parameter != null)
            {
                switch (Parameter.EntityType)
                {
                    case EntityType.Employee:
                        // The cast relies on Parameter's runtime type matching its EntityType; a
                        // mismatch throws InvalidCastException.
                        var employeeItem = (EmployeeTimelineMonitorItem)Parameter;
                        parameter.PersonId = employeeItem.PersonId;
                        parameter.PersonFullName = employeeItem.PersonName;
                        break;
                    case EntityType.Project:
                        var projectItem = (ProjectTimelineMonitorItem)Parameter;
                        parameter.ProjectId = projectItem.ProjectId;
                        parameter.ProjectName = projectItem.ProjectName;
                        parameter.Receivers = projectItem.Receivers;
                        parameter.Type = NewPostType.Attachment;
                        break;
                }
            }

            if (identifier.Equals(NewSocialPostType.Post.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "NewPostTapped");
                parameter.Type = NewPostType.Text;
                _navigationService.ShowPopUp<INewSocialPostMainViewModel>(CreatePostView(), parameter);
            }
            else if (identifier.Equals(NewSocialPostType.Photo.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "NewPostCameraTapped");
                parameter.Type = NewPostType.Camera;
                _navigationService.ShowPopUp<INewSocialPostMainViewModel>(CreatePostView(), parameter);
            }

            if (identifier.Equals(NewSocialPostType.Entity.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "NewPostAttachmentTapped");
                parameter.Type = NewPostType.Attachment;
                _navigationService.ShowPopUp<INewSocialPostMainViewModel>(CreatePostView(), parameter);
            }
        }

        /// <summary>
        /// Resolves a composer from the container and stores it in _newPostView, so later
        /// "FeedRefresh" messages from it are recognised. The resolved instance must be a
        /// NewSocialPostMainViewModel, or the as-cast yields null and the hook below throws.
        /// </summary>
        protected virtual NewSocialPostMainViewModel CreatePostView()
        {
            _newPostView = IoC.Container.Resolve<INewSocialPostMainViewModel>();
            var view = _newPostView as NewSocialPostMainViewModel;
            view.PopupClosed += NewMode_PopupClosed;
            return view;
        }

        /// <summary>
        /// Reloads only if a "FeedRefresh" arrived while the popup was open; the flag is cleared
        /// first so the next OnViewIsAppearing does not reload again.
        /// </summary>
        void NewMode_PopupClosed(object sender, EventArgs e)
        {
            if (_needsRefresh)
            {
                _needsRefresh = false;
                GetData();
            }
        }

        /// <summary>
        /// Base reset for a reload: shows the overlay and swaps in an empty list. BuildCells
        /// appends to FeedList, so an override that fills the feed relies on this new list existing
        /// first.
        /// </summary>
        protected virtual void GetData()
        {
            LoadingOverlayIsVisible = true;
            FeedList = new ObservableRangeCollection<TimeLineCellModel>();
        }

        /// <summary>
        /// Appends one cell per post in the order given; an empty list adds nothing. The handler
        /// set must match the one in the "PollVoted" handler.
        /// </summary>
        protected void BuildCells(List<SocialPost> data)
        {
            foreach (var post in data)
            {
                var timelineCell = new TimeLineCellModel(post, _applicationInfo, _settingsDataSource);
                timelineCell.LikeTapped += Cell_LikeTapped;
                timelineCell.ImageTapped += Cell_ImageTapped;
                timelineCell.MoreOptionsTapped += Cell_MoreOptionsTapped;
                timelineCell.ShowMorePhotosTapped += Cell_ShowMorePhotosImagesTapped;
                timelineCell.ReshareTapped += Cell_ReshareTapped;
                timelineCell.Tapped += Cell_Tapped;
                timelineCell.PollImageTapped += Cell_PollImageTapped;
                FeedList.Add(timelineCell);
            }
        }

        protected async void Cell_Tapped(object sender, SocialPost post)
        {
            // ignore groupinfo now
            AnalyticsCore.SendEvent(AnalyticsScreenName, "PostTapped");
            // Group info posts do nothing beyond the analytics event. Reminder and request posts
            // open the request entity, and any other post opens its post card.
            if (post.Type != PostType.groupInfo)
            {
                if (post.Type == PostType.reminder)
                {
                    AnalyticsCore.SendEvent(AnalyticsScreenName, "ReminderTapped");
                    // Guid.Parse throws FormatException on a malformed id, and nothing in this
                    // handler catches it; an empty Guid parses and is then skipped by the check
                    // below.
                    Guid id = Guid.Parse(post.ParentRequestID);
                    if (NavigationService.CanNavigateToEntity("Request") && !id.Equals(Guid.Empty))
                    {
                        await _navigationService.NavigateToEntity<Guid>("Request", id);
                    }
                }
                else if (post.Type == PostType.request && post.RequestInfo != null)
                {
                    // Build-in request entity
                    AnalyticsCore.SendEvent(AnalyticsScreenName, "RequestPostTapped");
                    Guid id = Guid.Parse(post.RequestInfo.Id);
                    if (NavigationService.CanNavigateToEntity("Request") && !id.Equals(Guid.Empty))
                    {
                        await _navigationService.NavigateToEntity<Guid>("Request", id);
                    }
                }
                else
                {
                    var p = new PostCardParameter { Post = post };
                    await _navigationService.NavigateTo<IPostCardViewModel>(p);
                }
            }
        }

        protected void Cell_ShowMorePhotosImagesTapped(object sender, List<SocialAttachedPhoto> e)
        {
            // The gallery gets the src of every attached photo, in attachment order.
            var viewModel = IoC.Container.Resolve<IImageGalleryViewModel>() as ImageGalleryViewModel;
            List<string> list = new List<string>();

            foreach (var x in e)
            {
                list.Add(x.src);
            }

            _navigationService.ShowFlyout<IImageGalleryViewModel>(viewModel, list);
        }

        protected void Cell_ImageTapped(object sender, ImageLargeViewParameter parameter)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AttachmentTapped");
            _navigationService.ShowTransparentFlyout<IImageLargeViewModel>(parameter);
        }

        protected void Cell_ReshareTapped(object o, SocialPost socialPost)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ReshareTapped");
            // Going through CreatePostView hooks PopupClosed, so a reshare that sends a
            // "FeedRefresh" reloads the feed when the popup closes. ReshareMe is set before the
            // popup is shown.
            var newpostView = CreatePostView();
            newpostView.ReshareMe = socialPost;
            _navigationService.ShowPopUp<INewSocialPostMainViewModel>(newpostView, new PostParameter() { Type = NewPostType.Post });
        }

        protected void Cell_MoreOptionsTapped(object sender, SocialPost e)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "MoreOptionsTapped");
            _postOptions.Show(e);
        }

        protected async void Cell_LikeTapped(object sender, SocialPost p)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "LikeTapped");
            try
            {
                // Toggles the like from the post's current LikeStatus. Errors are only reported to
                // analytics, with no message to the user, and the cell is not updated here.
                if (p.LikeInfo.LikeStatus)
                {
                    await _socialRepository.LikePostDelete(p.Identifier);
                }
                else
                {
                    await _socialRepository.LikePost(p.Identifier);
                }
            }
            catch (Exception ex)
            {
                AnalyticsCore.SendException(ex, nameof(BaseFeedModel), nameof(Cell_LikeTapped));
            }
        }

        /// <summary>
        /// Chooses the chart source in three cases. Example: a closed poll with zero votes opens
        /// the web viewer at SynergyAddress + "/docs/" + VoteCloseImageSource. A closed no-result
        /// poll seen by a non-creator shows VoteCloseImageSource. Every other poll shows
        /// PollVoteChartUrl.
        /// </summary>
        private async void Cell_PollImageTapped(object sender, SocialAttachedPollInfo e)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "PollImageTapped");
            string src = "";
            // Closed poll with not voted.
            if (e.PollVoteCount == 0 && e.PollStatus == PollStatus.Closed)
            {
                src = _settingsDataSource.SynergyAddress + "/docs/" + e.VoteCloseImageSource;
                await _navigationService.NavigateTo<IWebViewerViewModel>(new WebViewerNavigationParameter(new Uri(src), "chart.png", false));
            }
            // Closed poll without results, viewed by someone other than the creator.
            else if (e.PollStatus == PollStatus.Closed && e.PollResultType == PollResultType.NoResult && !e.IsPollCreator)
            {
                // Replace turns a relative path like "../img/c.png" into "/img/c.png"; a null
                // source becomes an empty string, so the flyout still gets one location.
                src = e.VoteCloseImageSource?.Replace("../", "/") ?? "";
                ImageLargeViewParameter param = new ImageLargeViewParameter
                {
                    ImageLocations = new List<string> { src },
                    SelectedIndex = 0,
                    Title = Translator.Translate("1644", "Results")
                };
                _navigationService.ShowTransparentFlyout<IImageLargeViewModel>(param);
            }
            else
            {
                src = e.PollVoteChartUrl?.Replace("../", "/") ?? "";
                ImageLargeViewParameter param = new ImageLargeViewParameter
                {
                    ImageLocations = new List<string> { src },
                    SelectedIndex = 0,
                    Title = Translator.Translate("1644", "Results")
                };
                _navigationService.ShowTransparentFlyout<IImageLargeViewModel>(param);
            }
        }
    }

    /// <summary>
    /// Navigation parameter for IPostCardViewModel; the feed fills in only Post when a cell is
    /// tapped.
    /// </summary>
    public class PostCardParameter
    {
        public SocialPost Post { get; set; }
        public string PostID { get; set; }
        public bool FromPush { get; set; }

        public SocialComment Comment { get; set; }
    }
}
