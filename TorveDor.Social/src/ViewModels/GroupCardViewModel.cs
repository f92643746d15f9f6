/*
 * Shows one social group's header (title, description, mandatory badge, image) above a feed of
 * that group's posts, built on the shared feed base class. Parameter must be set before
 * OnInitialized, which copies the group's text into bindable properties and requests the group
 * image. GetData loads the first page of the group feed and resets the page counter.
 * NextPageCommand then fetches further pages until an empty result marks the end of the list. The
 * info button opens the group info view for the same group, new posts start with this group
 * preselected, and hiding the view or cancelling loading cancels pending repository requests.
 */
using System;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.CellModels;
using TorveDor.Social.Constants;
using TorveDor.Social.Models;
using TorveDor.Social.Repositories;
using Xamarin.Forms;

namespace TorveDor.Social.ViewModels
{
    public class GroupCardViewModel : BaseFeedModel, IGroupCardViewModel
    {
        /// <summary>
        /// Built in the constructor with the info icon and label, and bound to GroupInfoCommand, so
        /// tapping the button and running the command do the same thing.
        /// </summary>
        private IconLabelButtonViewModel _groupInfoButton;
        
        public IconLabelButtonViewModel GroupInfoButton
        {
            get => _groupInfoButton;
            set
            {
                if (Equals(_groupInfoButton, value))
                    return;
                _groupInfoButton = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Counts pages requested after the first one. GetData resets it to 0, and each next-page
        /// request adds one before fetching; it is only used as the analytics label.
        /// </summary>
        private int _pageNumber;
        private SocialGroup _parameter;
        /// <summary>
        /// Set from the image loaders' isLarge flag. Once it is true, LoadBigImage skips its
        /// download.
        /// </summary>
        private bool _bigLoaded;

        /// <summary>
        /// The group this card shows. OnInitialized, GetData, both commands and the image loaders
        /// read it without a null check, so it must be assigned before any of them run.
        /// </summary>
        public SocialGroup Parameter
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

        private bool _mandatoryVisible;
        
        public bool MandatoryVisible
        {
            get => _mandatoryVisible;
            set
            {
                if (_mandatoryVisible == value)
                    return;
                _mandatoryVisible = value;
                OnPropertyChanged();
            }
        }
        
        public string MandatoryLabel => Translator.Translate("42608", "Mandatory group");
        
        private string _groupTitle;

        public string GroupTitle
        {
            get => _groupTitle;
            set
            {
                if (string.Equals(_groupTitle, value, StringComparison.Ordinal))
                    return;
                _groupTitle = value;
                OnPropertyChanged();
            }
        }

        private string _groupDescription;

        public string GroupDescription
        {
            get => _groupDescription;
            set
            {
                if (string.Equals(_groupDescription, value, StringComparison.Ordinal))
                    return;
                _groupDescription = value;
                OnPropertyChanged();
            }
        }

        private ImageSource _groupImage;
        
        public ImageSource GroupImage
        {
            get => _groupImage;
            set
            {
                if (Equals(_groupImage, value))
                    return;
                _groupImage = value;
                OnPropertyChanged();
            }
        }
        
        public string PostText => Translator.Translate("42597", "Share an update");

        public ICommand GroupInfoCommand { get; }
        
        /// <summary>
        /// Async void, so an exception from navigation is not caught here. The info view receives
        /// the same SocialGroup instance as its parameter.
        /// </summary>
        private async void HandleGroupInfoCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "showInfo");
            await _navigationService.NavigateTo<IGroupInfoViewModel>(Parameter);
        }

        /// <summary>
        /// Takes the base composer and preselects this card's group, so a post started from here
        /// targets the group without further input.
        /// </summary>
        protected override NewSocialPostMainViewModel CreatePostView()
        {
            var controller = base.CreatePostView();
            controller.PreFillGroup(Parameter);
            return controller;
        }

        public ICommand NextPageCommand { get; }

        /// <summary>
        /// A tapped post of the group opens like one tapped in the feed.
        /// </summary>
        public ICommand TapCommand { get; }
        
        /// <summary>
        /// The checks run in order. Reaching the end of the list stops paging, and a feed of
        /// exactly one entry also stops it; in both cases the spinner flag is cleared.
        /// </summary>
        private async void HandleNextPageCommand()
        {
            // check if on end of list
            if (IsEndOfList)
            {
                IsRetrievingNextPage = false;
                return;
            }
            
            // check if we have cells at all
            if (FeedList.Count == 1)
            {
                IsRetrievingNextPage = false;
                return;
            }

            IsRetrievingNextPage = true;
            
            // Incremented before the request, so a failed fetch still counts. For example, the
            // third call after GetData sends "3" as the analytics label.
            _pageNumber++;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "GetNextPage", $"{_pageNumber}");
            
            try
            {
                // Passes true as the second argument, which GetData does not, and sends the group
                // identifier as a string.
                var result = await _socialRepository.GetFeedForGroup(Parameter.Identifier.ToString(), true);
                // A null or empty list sets IsEndOfList, so every later call returns at the first
                // check until IsEndOfList is reset.
                if (result.List != null && result.List.Any())
                {
                    BuildCells(result.List);
                }
                else IsEndOfList = true;
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
            
            // Reached after success, after an empty result and after a handled exception, so the
            // paging indicator never stays on.
            IsRetrievingNextPage = false;
        }



        /// <summary>
        /// The embedded default image is shown until a download replaces it. _needsRefresh starts
        /// true, and GetData clears it only after a non-null feed result.
        /// </summary>
        public GroupCardViewModel(ISocialRepository socialRepository, INavigationService navigationService, ISettingsDataSource settingsDataSource, IApplicationInfo applicationInfo) : base(navigationService, socialRepository, settingsDataSource, applicationInfo)
        {
            GroupImage = ImageSource.FromResource("TorveDor.Social.Assets.default_group.png", GetType());
            
            IsPullToRefreshEnabled = true;
            
            NextPageCommand = new Command(HandleNextPageCommand);
            GroupInfoCommand = new Command(HandleGroupInfoCommand);
            // The lambda reads cell.Post, so the command must be executed with a TimeLineCellModel
            // parameter, not null.
            TapCommand = new Command<TimeLineCellModel>(cell => Cell_Tapped(cell, cell.Post));
            
            AnalyticsScreenName = "GroupCard";
            GroupInfoButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.CircleInfo), Translator.Translate("4637", "Info"))
            {
                Command = GroupInfoCommand
            };
            
            ShowNewPostButton = true;
            _needsRefresh = true;
            _bigLoaded = false;
        }
        
        
        /// <summary>
        /// The base initialization runs first. Text and the mandatory flag are then copied from
        /// Parameter, and both image requests are started without waiting for them.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            
            GroupTitle = Parameter.Title;
            GroupDescription = Parameter.FullDescription;
            
            RefreshStatus();
            LoadSmallImage();
            LoadBigImage();
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            // Cancels any repository request still running when the page goes away, so late
            // results are not applied to a hidden view.
            _socialRepository.Cancel();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _socialRepository.Cancel();
        }
        
        private void RefreshStatus()
        {
            IsLoading = false;
            
            MandatoryVisible = Parameter.IsMandatory;
        }
        
        
        private async void NewMode_DoneTapped(object sender, EventArgs e)
        {
            IsLoading = true;
            await _navigationService.CloseAllPopups();
            GetData();
        }

        /// <summary>
        /// Resets paging to the first page and fetches it. After success or failure,
        /// CheckNoDataFound receives the current FeedList count and both loading flags are cleared.
        /// A failure sends a failure analytics event before the shared handler runs.
        /// </summary>
        protected override async void GetData()
        {
            base.GetData();
            
            try
            {
                _pageNumber = 0;
                IsRefreshing = true;
                var result = await _socialRepository.GetFeedForGroup(Parameter.Identifier.ToString());
                if (result != null)
                {
                    BuildCells(result.List);
                    _needsRefresh = false;
                }
            }
            catch (Exception ex)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "retrieveFeedWithFailure");
                await Utilities.HandleException(ex);
            }

            var noDataText = "";
            CheckNoDataFound(FeedList.Count, noDataText);
            
            IsLoading = false;
            IsRefreshing = false;
        }

        /// <summary>
        /// Does nothing when the group has no image source. The callback may not run on the UI
        /// thread, so the bound GroupImage is assigned through the main thread. A null image leaves
        /// the current image in place.
        /// </summary>
        private void LoadSmallImage()
        {
            if (!string.IsNullOrWhiteSpace(Parameter?.ImageSource))
            {
                CoreImageLoader.LoadSmallImage(Parameter.ImageSource + "/?fullsize=true", (image, isLarge) =>
                {
                    if (image == null)
                        return;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        GroupImage = image;
                    });
                    _bigLoaded = isLarge;
                });
            }
        }
        
        /// <summary>
        /// Requests the full-size image unless an earlier load already reported a large image. A
        /// null result keeps whatever image is shown.
        /// </summary>
        private void LoadBigImage()
        {
            if (!_bigLoaded)
            {
                ImageLoader.LoadImage(Parameter.ImageSource + "/?fullsize=true", (image, isLarge) =>
                {
                    if (image == null)
                        return;
                    Device.BeginInvokeOnMainThread(()=> 
                    {
                        GroupImage = image;
                    });
                    
                    _bigLoaded = isLarge;
                });
            }
        }
    }
}
