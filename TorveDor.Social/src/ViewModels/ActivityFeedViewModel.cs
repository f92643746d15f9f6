/*
 * Loads a social activity feed into the base class's feed list and lets the user narrow it with
 * one filter whose choice is saved. The constructor sets up the commands, the filter and the title
 * bar. When the user has no social identity, it shows an error text and marks the list as ended
 * instead of loading. OnInitialized restores the saved filter option and registers ApplyFilter as
 * its callback; ApplyFilter saves the new choice and reloads through GetData. Parameter decides
 * whether GetData and HandleNextPageCommand fetch one person's feed, one project's feed, or the
 * user feed chosen by GetFeedFilter.
 */
using System;
using System.Linq;
using System.Windows.Input;
using JetBrains.Annotations;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.Constants;
using TorveDor.Social.DataSources;
using TorveDor.Social.Helpers;
using TorveDor.Social.Models;
using TorveDor.Social.Repositories;
using Xamarin.Forms;

namespace TorveDor.Social.ViewModels
{
    public class ActivityFeedViewModel : BaseFeedModel, IActivityFeedViewModel
    {
        /// <summary>
        /// Used both as the filter's Identifier and as the key in the saved SelectedFilters
        /// dictionary, so the two must stay equal.
        /// </summary>
        private const string MainFilter = "MainFilter";
        /// <summary>
        /// These option values are the keys of the filter's Options, the numbers saved in settings
        /// and the cases in GetFeedFilter; renumbering them changes what a saved setting selects.
        /// </summary>
        private const int AllOption = 0;
        private const int MessagesOnlyOption = 1;
        private const int NewsOnlyOption = 2;
        private const int RequestsOnlyOption = 3;

        private readonly ISocialSettingsDataSource _socialSettingsDataSource;
        /// <summary>
        /// Read once in the constructor; null and Guid.Empty are both treated as having no
        /// identity.
        /// </summary>
        private readonly Guid? _socialIdentity;
        /// <summary>
        /// Reset to 0 by GetData and raised once per requested page; here it only feeds the
        /// analytics event.
        /// </summary>
        private int _pageNumber;
        /// <summary>
        /// Set at the end of OnInitialized; until then HandleNextPageCommand does nothing.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Stays null until OnInitialized fills it; GetFeedFilter reads it, so it must be set
        /// before the user feed is requested.
        /// </summary>
        private FilterData _filterData;
        private FilterControlViewModel _filter;
        private TitlebarViewModel _titlebar;
        private string _postText;
        private bool _isTitlebarVisible;

        public ActivityFeedViewModel([NotNull] ISocialRepository socialRepository, [NotNull] INavigationService navigationService, [NotNull] IApplicationInfo applicationInfo, [NotNull] ISocialSettingsDataSource socialSettingsDataSource, [NotNull] ISettingsDataSource settingsDataSource)
            : base(navigationService, socialRepository, settingsDataSource, applicationInfo)
        {
            IsPullToRefreshEnabled = true;

            _socialSettingsDataSource = socialSettingsDataSource;
            _socialIdentity = applicationInfo.UserInfo.SocialIdentity;
            AnalyticsScreenName = "ActivityFeed";

            PostText = Translator.Translate("42597", "Share an update");
            NextPageCommand = new Command(HandleNextPageCommand);
            // Starts hidden; only GetData's user-feed branch makes it visible, so person and
            // project feeds never show it.
            Filter = new FilterControlViewModel(_navigationService) { IsVisible = false };
            Titlebar = new TitlebarViewModel(Translator.Translate("42826", "Timeline"), true, true);
            IsTitlebarVisible = true;

            _needsRefresh = true;
            ShowNewPostButton = false;

            // With no identity the error text is shown and IsEndOfList stops paging; GetData skips
            // its load for the same condition.
            if (!_socialIdentity.HasValue || _socialIdentity.Equals(Guid.Empty))
            {
                CheckNoDataFound(0, Translator.TranslateToDo("Social collaboration is not working at the moment. Please report this to your administrator."), false);
                IsRefreshing = false;
                IsLoading = false;
                IsEndOfList = true;
                AnalyticsCore.SendEvent(AnalyticsScreenName, "RetrieveSocialIdentityWithFailure");
            }
        }


        protected override void OnInitialized()
        {
            base.OnInitialized();

            var socialTimelineSettings = _socialSettingsDataSource.TimelineFilterOption;
            // Uses the saved option only when settings exist and hold the MainFilter key,
            // otherwise All. Example: saved {MainFilter: 2} selects News and hides the new-post
            // button.
            var filterSelectedOption = socialTimelineSettings != null && socialTimelineSettings.SelectedFilters.ContainsKey(MainFilter) ? socialTimelineSettings.SelectedFilters[MainFilter] : AllOption;

            _filterData = new FilterData();
            _filterData.HasSummary = false;
            _filterData.HasSorting = false;
            _filterData.Filters.Add(new Filter
            {
                Identifier = MainFilter,
                Caption = Translator.Translate("1378", "Filter"),
                SelectedOption = filterSelectedOption,
                Icon = SvgIconLoader.GetStream(typeof(SocialIcons), SocialIcons.TimeLine),
                Options = new System.Collections.Generic.Dictionary<int, string>
                {
                    {AllOption, Translator.Translate("5614", "All")},
                    {MessagesOnlyOption, Translator.Translate("30399", "Messages")},
                    {NewsOnlyOption, Translator.Translate("32264", "News")},
                    {RequestsOnlyOption, Translator.Translate("17", "Requests")}
                }
            });
            // Gives the control its data and ApplyFilter as the callback it calls with the user's
            // new choice.
            Filter.Init(_filterData, ApplyFilter);
            // The new-post button shows for All and Messages only; ApplyFilter applies the same
            // rule when the choice changes.
            ShowNewPostButton = filterSelectedOption != RequestsOnlyOption && filterSelectedOption != NewsOnlyOption;
            _isInitialized = true;
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            // Stops pending repository work when the view goes away, so a late result is not
            // loaded into a hidden screen.
            _socialRepository.Cancel();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _socialRepository.Cancel();
        }

        private void ApplyFilter(FilterData filter)
        {
            // Replacing _filterData here is what makes the GetData call below use the new option
            // through GetFeedFilter.
            _filterData = filter;

            var socialSettings = new FilterSettings
            {
                SelectedFilters = new System.Collections.Generic.Dictionary<string, int>()
            };

            foreach (var f in filter.Filters)
            {
                // Dictionary.Add throws if two filters share an Identifier; only one filter is
                // added in OnInitialized.
                socialSettings.SelectedFilters.Add(f.Identifier, f.SelectedOption);
                if (f.Identifier.Equals(MainFilter))
                {
                    ShowNewPostButton = f.SelectedOption != RequestsOnlyOption && f.SelectedOption != NewsOnlyOption;
                }
            }

            // Saved so the next OnInitialized restores this choice.
            _socialSettingsDataSource.TimelineFilterOption = socialSettings;
            // Reloads from the first page with the new filter before the header is updated.
            GetData();
            Filter?.UpdateHeader(filter);
        }

        private FeedFilter GetFeedFilter()
        {
            // Only the first filter matters; it relies on OnInitialized having added one, since an
            // empty list gives null here.
            var firstFilter = _filterData.Filters.FirstOrDefault();
            var filter = FeedFilter.getlist;
            // Maps the option to a feed type, e.g. 3 (Requests) gives getwfl; any unknown value
            // falls back to getlist like All.
            switch (firstFilter.SelectedOption)
            {
                case AllOption:
                    filter = FeedFilter.getlist;
                    break;
                case NewsOnlyOption:
                    filter = FeedFilter.getnews;
                    break;
                case MessagesOnlyOption:
                    filter = FeedFilter.getposts;
                    break;
                case RequestsOnlyOption:
                    filter = FeedFilter.getwfl;
                    break;
                default:
                    filter = FeedFilter.getlist;
                    break;
            }

            return filter;
        }

        public ICommand NextPageCommand { get; }

        private async void HandleNextPageCommand()
        {
            // Ignores calls before initialization and while a page is already loading, so repeated
            // scroll triggers do not start overlapping requests.
            if (_isInitialized && !IsRetrievingNextPage)
            {
                // A feed holding exactly one entry ends here without a request and without raising
                // the page number.
                if (FeedList.Count == 1)
                {
                    IsRetrievingNextPage = false;
                    return;
                }

                IsRetrievingNextPage = true;

                _pageNumber++;

                AnalyticsCore.SendEvent(AnalyticsScreenName, "GetNextPage", $"{_pageNumber}");

                try
                {
                    FeedResult result;

                    // Same source choice as GetData: a person when PersonId is above 0, else a
                    // project with a non-empty id, else the user feed with the current filter;
                    // each call passes true as its extra argument.
                    if (EmployeeParameter != null && EmployeeParameter.PersonId > 0)
                    {
                        result = await _socialRepository.GetFeedForSpecificUser(EmployeeParameter.PersonId.Value, true);
                    }
                    else if (ProjectParameter != null && !string.IsNullOrEmpty(ProjectParameter.ProjectId))
                    {
                        result = await _socialRepository.GetFeedForSpecificProject(ProjectParameter.ProjectId, true);
                    }
                    else
                    {
                        result = await _socialRepository.GetFeedForUser(GetFeedFilter(), true);
                    }

                    if (result != null)
                    {
                        // A null or empty list marks the end so no more pages are requested; a
                        // null result changes nothing.
                        if (result.List != null && result.List.Any())
                        {
                            BuildCells(result.List);
                        }
                        else // No more entries were returned by the server, 
                        {
                            IsEndOfList = true;
                        }
                    }
                }
                catch (CalvetroAuthenticationException ex)
                {
                    // Authentication failures get their own handler; IsEndOfList is left as is, so
                    // paging may be tried again.
                    await Utilities.HandleAuthenticationException(ex);
                }
                catch (Exception ex)
                {
                    await Utilities.HandleException(ex, null, "HandleNextPageCommand");
                }

                // Reached after success and after handled errors alike, so a later page request is
                // not blocked.
                IsRetrievingNextPage = false;
            }
        }

        public FilterControlViewModel Filter
        {
            get => _filter;
            set
            {
                // Like the other setters, raises PropertyChanged only when the value really
                // changes.
                if (Equals(_filter, value))
                {
                    return;
                }

                _filter = value;
                OnPropertyChanged();
            }
        }

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value))
                {
                    return;
                }

                _titlebar = value;
                OnPropertyChanged();
            }
        }

        public string PostText
        {
            get => _postText;
            set
            {
                // Ordinal comparison, so only an exact text change raises PropertyChanged.
                if (string.Equals(_postText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _postText = value;
                OnPropertyChanged();
            }
        }

        public bool IsTitlebarVisible
        {
            get => _isTitlebarVisible;
            private set
            {
                if (_isTitlebarVisible == value)
                {
                    return;
                }

                _isTitlebarVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each is null unless Parameter is of that exact type, which is what sends GetData and
        /// paging to the user feed by default.
        /// </summary>
        public EmployeeTimelineMonitorItem EmployeeParameter => Parameter as EmployeeTimelineMonitorItem;
        public ProjectTimelineMonitorItem ProjectParameter => Parameter as ProjectTimelineMonitorItem;

        protected override async void GetData()
        {
            // Base loading runs first, even when no identity exists and nothing below is fetched.
            base.GetData();

            if (_socialIdentity.HasValue && !_socialIdentity.Equals(Guid.Empty))
            {
                try
                {
                    // A reload starts over: the page count is reset and the end flag cleared so
                    // paging can resume.
                    _pageNumber = 0;
                    IsEndOfList = false;

                    FeedResult result;

                    if (EmployeeParameter != null && EmployeeParameter.PersonId > 0)
                    {
                        result = await _socialRepository.GetFeedForSpecificUser(EmployeeParameter.PersonId.Value);
                        Titlebar?.SetSubTitle(EmployeeParameter?.PersonName);

                        // On tablets and desktops the title bar is hidden for person and project
                        // feeds; phones keep it with the name as subtitle.
                        if (Device.Idiom != TargetIdiom.Phone)
                        {
                            IsTitlebarVisible = false;
                        }
                    }
                    else if (ProjectParameter != null && !string.IsNullOrEmpty(ProjectParameter.ProjectId))
                    {
                        result = await _socialRepository.GetFeedForSpecificProject(ProjectParameter.ProjectId);
                        Titlebar?.SetSubTitle(ProjectParameter?.ProjectName);

                        if (Device.Idiom != TargetIdiom.Phone)
                        {
                            IsTitlebarVisible = false;
                        }
                    }
                    else
                    {
                        // The filter control only appears for the user's own feed, where
                        // GetFeedFilter applies.
                        Filter.IsVisible = true;
                        result = await _socialRepository.GetFeedForUser(GetFeedFilter());
                    }

                    if (result != null)
                    {
                        BuildCells(result.List);
                        // The refresh flag is cleared only when a result came back.
                        _needsRefresh = false;
                    }
                }
                catch (CalvetroAuthenticationException ex)
                {
                    await Utilities.HandleAuthenticationException(ex);
                }
                catch (Exception ex)
                {
                    // A general failure stops the spinners and ends the list so paging does not
                    // retry; authentication failures skip this block.
                    IsLoading = false;
                    IsRefreshing = false;
                    IsEndOfList = true;

                    await Utilities.HandleException(ex, null, "GetData");
                }

                // Runs after success and failure alike, with the current item count and an empty
                // message text.
                CheckNoDataFound(FeedList.Count, "", false);
            }

            // Runs in every case, including the no-identity path, so no loading indicator is left
            // showing.
            IsLoading = false;
            IsRefreshing = false;
            LoadingOverlayIsVisible = false;
        }
    }
}
