/*
 * Drives a paged, filterable list of projects: depending on Parameter it shows the projects of the
 * current user or of a given resource, or the child projects of one project. The constructor wires
 * the commands, search overlay, title bar and filter control, and OnInitialized rebuilds filter
 * and sorting state from the persisted settings before starting the first load. Every load goes
 * through GetDataAsync, which picks the repository call from Parameter and the current search
 * term, turns the filter choices into query filters via GetIFilter, and either replaces or extends
 * ProjectList. ApplyFilter saves new choices and reloads, and tapping a row either reports the
 * project to an EntityHandled subscriber or opens it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models.Chat;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Project.Controls.CellModels;
using TorveDor.Project.DataSources;
using TorveDor.Project.Models;
using TorveDor.Project.Repositories;
using Xamarin.Forms;
using SearchParameter = CyveTix.App.Models.SearchParameter;

namespace TorveDor.Project.ViewModels
{
    public class ProjectListViewModel : BaseViewModel, IProjectListViewModel
    {
        /// <summary>
        /// These option keys appear in three places: as keys of the Options dictionaries, as the
        /// integers stored in the persisted FilterSettings, and as the cases of the switches in
        /// GetIFilter. Changing a value would make previously saved settings select a different
        /// option.
        /// </summary>
        private const int InvolvementAllOption = 0;
        private const int InvolvementMemberOption = 1;
        private const int InvolvementManagerOption = 2;
        private const int ActiveAllOption = 0;
        private const int ActiveOnlyOption = 1;
        private const int InactiveOnlyOption = 2;
        /// <summary>
        /// The identifier strings double as keys in FilterSettings.SelectedFilters and as fallback
        /// captions passed to the translator.
        /// </summary>
        private const string InvolvementFilter = "Involvement";
        private const string ActiveFilter = "Active";

        private readonly IApplicationInfo _applicationInfo;
        private readonly INavigationService _navigationService;
        private readonly IProjectRepository _projectRepository;
        private readonly IProjectSettingsDataSource _projectSettingsDataSource;

        private bool _hasMore;
        private bool _isInitialized;
        private SearchParameter _searchParameter;
        private FilterData _filterData;

        /// <summary>
        /// When something subscribes, a tapped row is reported back as a project entity and the
        /// page navigates back instead of opening the project.
        /// </summary>
        public event EventHandler<EntityResult> EntityHandled;

        public ProjectListViewModel(INavigationService navigationService, IProjectRepository projectRepository,
            IApplicationInfo applicationInfo, IProjectSettingsDataSource projectSettingsDataSource)
        {
            AnalyticsScreenName = "ProjectList";
            _projectSettingsDataSource = projectSettingsDataSource;
            _applicationInfo = applicationInfo;
            _navigationService = navigationService;
            _projectRepository = projectRepository;

            // SearchCommand is assigned before SearchButton is built because the button's object
            // initializer reads the SearchCommand property; in the other order the button would
            // get a null command.
            ProjectList = new ObservableCollection<ProjectListCellModel>();
            TapCommand = new Command<ProjectListCellModel>(HandleTapCommand);
            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            SearchCommand = new Command(HandleSearchCommand);
            SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Search))
            {
                Command = SearchCommand
            };
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), analyticsScreenName:AnalyticsScreenName);
            // A search started in the overlay reaches HandleSearchOverlaySearchStarted, which
            // stores the term and reloads the list.
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay.SetSearchButton(SearchButton.View);

            Titlebar = new TitlebarViewModel(Translator.Translate("8671", "Projects"));
            Titlebar.AddRightButton(SearchButton);

            Filter = new FilterControlViewModel(_navigationService)
            {
                IsVisible = true,
            };
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // May be null when nothing was saved yet; each filter and the sorting below then fall
            // back to their defaults.
            var filterSettings = _projectSettingsDataSource.ProjectListFilters;

            _filterData = new FilterData();

            _filterData.Filters.Add(new Filter
            {
                Identifier = InvolvementFilter,
                Caption = Translator.Translate("237", InvolvementFilter),
                SelectedOption = filterSettings != null && filterSettings.SelectedFilters.ContainsKey(InvolvementFilter)
                    ? filterSettings.SelectedFilters[InvolvementFilter]
                    : InvolvementAllOption,
                Icon = SvgIconLoader.GetStream(CoreIcons.Role),
                Options = new Dictionary<int, string>
                {
                    { InvolvementAllOption, Translator.Translate("5614", "All") },
                    { InvolvementMemberOption, Translator.Translate("6282", "Member") },
                    { InvolvementManagerOption, Translator.Translate("29906", "Manager") }
                }
            });

            // The Status filter is added only when the server reports version 265 or above;
            // otherwise GetIFilter finds no Active filter and adds no status condition.
            if(_applicationInfo.ServerInfo.ServerVersion >= 265)
            {
                _filterData.Filters.Add(new Filter
                {
                    Identifier = ActiveFilter,
                    Caption = Translator.Translate("4332", "Status"),
                    SelectedOption = filterSettings != null && filterSettings.SelectedFilters.ContainsKey(ActiveFilter)
                        ? filterSettings.SelectedFilters[ActiveFilter]
                        : ActiveOnlyOption,
                    Icon = SvgIconLoader.GetStream(CoreIcons.Flag),
                    Options = new Dictionary<int, string>
                    {
                        { ActiveAllOption, Translator.Translate("5614", "All") },
                        { ActiveOnlyOption, Translator.Translate("2212", ActiveFilter) }, //Active only
                        { InactiveOnlyOption, Translator.Translate("2359", "Completed") } //Completed only
                    }
                });
            }

            // Without saved settings the list sorts by project number, ascending.
            _filterData.Sorting.IsDescending = filterSettings != null && filterSettings.SortingDescending;
            _filterData.HasSummary = false;
            _filterData.Sorting.SelectedColumn = filterSettings != null
                ? filterSettings.SelectedSorting
                : (int)SortingOption.ProjectNo;

            _filterData.Sorting.SortingColumns = new Dictionary<int, string>
            {
                {(int)SortingOption.ProjectNo, Translator.Translate("2690", "Project Number")},
                {(int)SortingOption.EndDate, Translator.Translate("22526", "End Date")},
                {(int)SortingOption.StartDate, Translator.Translate("3392", "StartDate")}
            };

            Filter.IsVisible = true;
            // ApplyFilter is handed to the filter control as its callback, so user changes in the
            // control come back through it.
            Filter.Init(_filterData, ApplyFilter);

            GetDataAsync(false, false);

            // Because && binds tighter than ||, this is true when a ProjectID is given, or when a
            // Resource is given on a non-tablet device. Example: on a phone with a Resource,
            // reserveSpace is true, so ReserveSpaceForTitleBar becomes false; on a tablet it is
            // always true.
            var reserveSpace = Parameter?.ProjectID != null ||
                                 Parameter?.Resource != null && Device.Idiom != TargetIdiom.Tablet;
            ReserveSpaceForTitleBar = Device.Idiom == TargetIdiom.Tablet || !reserveSpace;

            // Parameter is read only here for the layout, so changing it after initialization does
            // not recompute ReserveSpaceForTitleBar.
            Titlebar?.ShowHide(ReserveSpaceForTitleBar, alsoShowHideSubTitle:true);

            _isInitialized = true;
        }

        /// <summary>
        /// Replaces the current filter state, persists every filter's selected option plus the
        /// sorting, then reloads from the first page.
        /// </summary>
        private void ApplyFilter(FilterData filter)
        {
            _filterData = filter;

            //Save filter/sorting options
            var settings = new FilterSettings()
            {
                    SelectedFilters = new Dictionary<string, int>()
            };
            
            foreach (var f in filter.Filters)
            {
                // Dictionary.Add throws on a duplicate key; the identifiers created in
                // OnInitialized are distinct.
                settings.SelectedFilters.Add(f.Identifier, f.SelectedOption);
            }
            
            settings.SelectedSorting = filter.Sorting.SelectedColumn;
            settings.SortingDescending = filter.Sorting.IsDescending;

            _projectSettingsDataSource.ProjectListFilters = settings;

            // A filter change always reloads as a non-refresh first page, clearing the existing
            // rows.
            GetDataAsync(false, false);
            Filter?.UpdateHeader(filter);
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);

            //Stop all requests
            _projectRepository.Cancel();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            // Same cancellation as when the view disappears, triggered by the user aborting the
            // loading indicator.
            _projectRepository.Cancel();
        }

        /// <summary>
        /// Set to true at the start of every load in GetDataAsync and cleared at its end; like the
        /// other properties here, the setter raises a change only when the value actually differs.
        /// </summary>
        private bool _loadingOverlayIsVisible;
        public bool LoadingOverlayIsVisible
        {
            get => _loadingOverlayIsVisible;
            set
            {
                if (_loadingOverlayIsVisible == value)
                    return;

                _loadingOverlayIsVisible = value;
                OnPropertyChanged();
            }
        }

        private FilterControlViewModel _filter;
        public FilterControlViewModel Filter
        {
            get => _filter;
            set
            {
                if (Equals(_filter, value))
                    return;

                _filter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selects the data source in GetDataAsync: null means the signed-in user, a Resource means
        /// that person's projects, and a ProjectID without a Resource means that project's
        /// children.
        /// </summary>
        private ProjectMonitorItem _parameter;
        public ProjectMonitorItem Parameter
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

        private TitlebarViewModel _titlebar;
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

        private ObservableCollection<ProjectListCellModel> _projectList;
        public ObservableCollection<ProjectListCellModel> ProjectList
        {
            get => _projectList;
            set
            {
                if (Equals(ProjectList, value))
                    return;

                _projectList = value;
                OnPropertyChanged();
            }
        }

        private bool _isRefreshing;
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

        private bool _isRetrievingNextPage;
        public bool IsRetrievingNextPage
        {
            get => _isRetrievingNextPage;
            set
            {
                if (_isRetrievingNextPage == value)
                    return;

                _isRetrievingNextPage = value;
                OnPropertyChanged();
            }
        }

        private bool _reserveSpaceForTitleBar;
        public bool ReserveSpaceForTitleBar
        {
            get => _reserveSpaceForTitleBar;
            set
            {
                if (_reserveSpaceForTitleBar == value)
                    return;

                _reserveSpaceForTitleBar = value;
                OnPropertyChanged();
            }
        }

        private ICommand _searchCommand;
        public ICommand SearchCommand
        {
            get => _searchCommand;
            set
            {
                if (Equals(_searchCommand, value))
                    return;

                _searchCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _tapCommand;
        public ICommand TapCommand
        {
            get => _tapCommand;
            set
            {
                if (Equals(_tapCommand, value))
                    return;

                _tapCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _nextPageCommand;
        public ICommand NextPageCommand
        {
            get => _nextPageCommand;
            set
            {
                if (Equals(_nextPageCommand, value))
                    return;

                _nextPageCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get => _refreshCommand;
            set
            {
                if (Equals(_refreshCommand, value))
                    return;

                _refreshCommand = value;
                OnPropertyChanged();
            }
        }

        private IconLabelButtonViewModel _searchButton;
        public IconLabelButtonViewModel SearchButton
        {
            get => _searchButton;
            set
            {
                if (Equals(_searchButton, value))
                    return;

                _searchButton = value;
                OnPropertyChanged();
            }
        }

        private SearchOverlayViewModel _searchOverlay;
        public SearchOverlayViewModel SearchOverlay
        {
            get => _searchOverlay;
            set
            {
                if (Equals(_searchOverlay, value))
                    return;

                _searchOverlay = value;
                OnPropertyChanged();
            }
        }
        
        private void HandleRefreshCommand(object obj)
        {
            GetDataAsync(true, false);
        }

        private void HandleNextPageCommand(object obj)
        {
            // Once a page came back empty, further scroll-triggered requests are skipped until a
            // refresh, search or filter change loads a non-empty first page again.
            if(!IsEndOfList)
                GetDataAsync(false, true);
        }

        private bool _isEndOfList;
        public bool IsEndOfList
        {
            get => _isEndOfList;
            private set
            {
                if (_isEndOfList == value)
                    return;
                _isEndOfList = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The _itemTapped flag blocks further taps while navigation is in progress; it is cleared
        /// after the try/catch, so a failed navigation still allows a new tap.
        /// </summary>
        private async void HandleTapCommand(ProjectListCellModel cell)
        {
            if (cell == null || _itemTapped) return;
            _itemTapped = true;

            Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");

            try
            {
                if (EntityHandled != null)
                {
                    // The project number is the only identifier passed on, both to the subscriber
                    // and to entity navigation.
                    EntityHandled.Invoke(this, new EntityResult {Identifier = cell.ProjectNumber, Type = ChatAttachmentType.Project});
                    await _navigationService.GoBack();
                }
                else
                {
                    await _navigationService.NavigateToEntity<string>("Project", cell.ProjectNumber);
                }

            }
            catch (CalvetroAuthenticationException e)
            {
                // Authentication failures go to the shared handler; any other exception is
                // swallowed so the tap flag is still reset below.
                await Utilities.HandleAuthenticationException(e);
            }
            catch (Exception)
            {
            }
            _itemTapped = false;
        }

        private void HandleSearchCommand()
        {
            SearchOverlay?.ShowHide();
        }

        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
        {
            // Only a transition from no search to no search counts as unchanged. Example:
            // searching the same term twice reloads both times, and clearing a search (non-null to
            // null) reloads the unfiltered list.
            var valueEqual = _searchParameter == null && newSearchParameter == null;
            _searchParameter = newSearchParameter;
            if (!valueEqual)
            {
                GetDataAsync(true, false);
            }
        }

        /// <summary>
        /// Translates the UI filter choices into repository filters. Involvement Manager adds
        /// IsProjectManager = true, Member adds false, and All adds nothing; Status adds "A" or
        /// "C", or nothing for All.
        /// </summary>
        private List<IFilter> GetIFilter(FilterData data)
        {
            var filter = new List<IFilter>();

            var involvement = data.Filters.Find(x => x.Identifier.Equals(InvolvementFilter));
            if (involvement != null)
            {
                switch (involvement.SelectedOption)
                {
                    case InvolvementAllOption:
                        break;
                    case InvolvementManagerOption:
                        filter.Add(new BoolFilter("and", "IsProjectManager", true));
                        break;
                    case InvolvementMemberOption:
                        filter.Add(new BoolFilter("and", "IsProjectManager", false));
                        break;
                    default:
                        // An unknown option throws here; because GetIFilter is called inside
                        // GetDataAsync's try block, the exception ends up in
                        // Utilities.HandleException and the list keeps its previous contents.
                        throw new ArgumentOutOfRangeException();
                }
            }

            var active = data.Filters.Find(x => x.Identifier.Equals(ActiveFilter));
            if (active != null)
            {
                switch (active.SelectedOption)
                {
                    case ActiveAllOption:
                        break;
                    case ActiveOnlyOption:
                        filter.Add(new StringFilter("and", "Status",
                            "A"));
                        break;
                    case InactiveOnlyOption:
                        filter.Add(new StringFilter("and", "Status",
                            "C"));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return filter;
        }

        /// <summary>
        /// Loads one page. refreshing is not read in the body; isNext asks the repository for the
        /// following page and keeps the rows already shown. The method is async void, so callers
        /// cannot await it, and overlapping calls can each clear and fill ProjectList.
        /// </summary>
        private async void GetDataAsync(bool refreshing, bool isNext)
        {
            try
            {
                LoadingOverlayIsVisible = true;
                IsRetrievingNextPage = isNext;

                _hasMore = false;
                List<ProjectListItem> result = new List<ProjectListItem>();

                // The personal branch covers both the signed-in user and another resource; a
                // Parameter with neither Resource nor ProjectID matches no branch and yields an
                // empty result.
                if (Parameter == null || Parameter.Resource != null)
                {
                    var userId = _applicationInfo.UserInfo.ResourceId;
                    if (Parameter != null && Parameter.Resource != null)
                        userId = Parameter.Resource.Value;

                    // An active search takes precedence: it ignores the user id, the filters and
                    // the sorting.
                    if (_searchParameter != null)
                        result = await _projectRepository.SearchProject(_searchParameter.SearchTerm, isNext);
                    else
                        result = await _projectRepository.GetPersonalProjectList(userId, (SortingOption)_filterData.Sorting.SelectedColumn,
                        _filterData.Sorting.IsDescending, GetIFilter(_filterData), isNext);

                    if (Parameter != null && Parameter.Resource != null)
                    {
                        Titlebar?.SetSubTitle(Parameter.PersonName);
                    }

                    SearchButton.ControlVisible = true;
                }
                else if (Parameter.ProjectID != null)
                {
                    result = await _projectRepository.GetChildProjects(Parameter?.ProjectID, isNext);
                    Titlebar?.SetTitle(Translator.Translate("34066", "Child projects"));
                    Titlebar?.SetSubTitle(Parameter.ProjectID);

                    // The search button is hidden for child projects because that branch never
                    // consults the search term.
                    SearchButton.ControlVisible = false;
                }

                //Do not clear project list when loading next page, because the list needs to be contiguous
                if (!isNext)
                    ProjectList.Clear();

                // Paging ends on the first empty page, not on a short one. Example: pages of 20,
                // 20 and 5 rows need a fourth, empty request before IsEndOfList turns true.
                IsEndOfList = result.Count == 0;

                foreach (var content in result)
                {
                    ProjectList.Add(new ProjectListCellModel(content));
                }
            }
            catch (CalvetroAuthenticationException ex)
            {
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // These steps follow the catch blocks, so after a handled failure the busy indicators
            // are still reset and the empty-state check still runs on whatever rows remain.
            CheckNoDataFound(ProjectList.Count);

            IsRetrievingNextPage = false;
            IsLoading = false;
            IsRefreshing = false;
            LoadingOverlayIsVisible = false;
            SearchOverlay?.SetBusy(false);
        }
    }
}
