/*
 * A popup view model for picking one employee to attach to a chat. When a row is tapped, it raises
 * EntityHandled with that employee's id and the Employee attachment type. A segmented bar switches
 * between Recent, Team and Search. Recent and Search both fill the same RecentList, and the
 * current search parameter decides which repository calls fill it. Team builds grouped lists from
 * the signed-in user's record. Per-tab flags cache each tab's first load, the next-page command
 * appends to RecentList, and closing or cancelling the load calls the repository's Cancel.
 */
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using TorveDor.Employee.Controls.CellModels;
using TorveDor.Employee.Repositories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ChatAttachmentType = CyveTix.App.Models.Chat.ChatAttachmentType;
using IApplicationInfo = CyveTix.Synergy.Interfaces.IApplicationInfo;
using BasePopupViewModel = CyveTix.App.ViewModels.BaseClasses.BasePopupViewModel;

namespace TorveDor.Employee.ViewModels
{
    public class ChatAddEmployeeViewModel : BasePopupViewModel, IChatAddEmployeeViewModel
    {
        /// <summary>
        /// Each value is cast to int and used as a segment identifier, both when the segments are
        /// added and in Segments_SelectionChanged, so the two stay in step.
        /// </summary>
        private enum Tabs
        {
            Team,
            Recent,
            Search
        }

        /// <summary>
        /// Raised only from HandleTapCommand, with the tapped row's Id formatted as a string.
        /// </summary>
        public event EventHandler<EntityResult> EntityHandled;

        /// <summary>
        /// Set after a tab's first load so that revisiting the tab skips the fetch.
        /// HandleSearchTabCommand clears _recentRetrieved because search results overwrite
        /// RecentList.
        /// </summary>
        private bool _teamRetrieved;
        private bool _recentRetrieved;

        private readonly IApplicationInfo _app;
        /// <summary>
        /// Null means RecentList shows recently viewed employees. Non-null means it shows search
        /// results for SearchTerm, both for the first page and for later pages.
        /// </summary>
        private SearchParameter _searchParameter;
        private readonly IEmployeeRepository _repository;

        /// <summary>
        /// Raised around next-page fetches so the view can show paging progress separately from
        /// IsDataLoading.
        /// </summary>
        private bool _isRetrievingNextPage;
        public bool IsRetrievingNextPage
        {
            get => _isRetrievingNextPage;
            set
            {
                if (_isRetrievingNextPage == value) return;
                _isRetrievingNextPage = value;
                OnPropertyChanged(nameof(IsRetrievingNextPage));
            }
        }

        /// <summary>
        /// The three visibility flags are always set together by the tab handlers. The Search tab
        /// keeps IsRecentVisible true because its results share RecentList.
        /// </summary>
        private bool _isRecentVisible;
        public bool IsRecentVisible
        {
            get => _isRecentVisible;
            set
            {
                if (_isRecentVisible == value) return;
                _isRecentVisible = value;
                OnPropertyChanged(nameof(IsRecentVisible));
            }
        }

        private bool _isTeamVisible;
        public bool IsTeamVisible
        {
            get => _isTeamVisible;
            set
            {
                if (_isTeamVisible == value) return;
                _isTeamVisible = value;
                OnPropertyChanged(nameof(IsTeamVisible));
            }
        }

        private bool _isSearchVisible;
        public bool IsSearchVisible
        {
            get => _isSearchVisible;
            set
            {
                if (_isSearchVisible == value) return;
                _isSearchVisible = value;
                OnPropertyChanged(nameof(IsSearchVisible));
            }
        }

        private string _search;
        public string Search
        {
            get => _search;
            set
            {
                if (string.Equals(_search, value, StringComparison.Ordinal)) return;
                _search = value;
                OnPropertyChanged(nameof(Search));
            }
        }

        private SearchOverlayViewModel _searchOverlay;
        public SearchOverlayViewModel SearchOverlay
        {
            get => _searchOverlay;
            set
            {
                if (object.Equals(_searchOverlay, value)) return;
                _searchOverlay = value;
                OnPropertyChanged(nameof(SearchOverlay));
            }
        }

        private SegmentedBarViewModel _segments;
        public SegmentedBarViewModel Segments
        {
            get => _segments;
            set
            {
                if (object.Equals(_segments, value)) return;
                _segments = value;
                OnPropertyChanged(nameof(Segments));
            }
        }

        public string SearchLabel =>
            Translator.Translate("41586", "Search Employees");

        /// <summary>
        /// Holds at most two groups, in this order: a Manager group, then a Subordinates or Team
        /// group.
        /// </summary>
        private ObservableCollection<GroupingCollection<EmployeeListCellModel>> _teamList;
        public ObservableCollection<GroupingCollection<EmployeeListCellModel>> TeamList
        {
            get => _teamList;
            set
            {
                if (object.Equals(_teamList, value)) return;
                _teamList = value;
                OnPropertyChanged(nameof(TeamList));
            }
        }

        /// <summary>
        /// Shared by the Recent and Search tabs. The private setter means the collection is
        /// assigned in the constructor and otherwise only cleared or appended to.
        /// </summary>
        private ObservableCollection<EmployeeListCellModel> _recentList;
        public ObservableCollection<EmployeeListCellModel> RecentList
        {
            get => _recentList;
            private set
            {
                if (object.Equals(_recentList, value)) return;
                _recentList = value;
                OnPropertyChanged(nameof(RecentList));
            }
        }

        private bool _isDataLoading;
        public bool IsDataLoading
        {
            get => _isDataLoading;
            private set
            {
                if (_isDataLoading == value) return;
                _isDataLoading = value;
                OnPropertyChanged(nameof(IsDataLoading));
            }
        }

        public ChatAddEmployeeViewModel(
            IEmployeeRepository repository,
            IApplicationInfo applicationInfo)
        {
            AnalyticsScreenName = "ChatAddEmployee";

            _app = applicationInfo;
            _repository = repository;

            TeamList = new ObservableCollection<GroupingCollection<EmployeeListCellModel>>();
            // Both collections must exist before any load, because GetRecent and GetTeam call
            // Clear and Add on them without null checks.
            RecentList = new ObservableCollection<EmployeeListCellModel>();

            SetTitle(Translator.Translate("41587", "Select Employee"));

            TapCommand = new Command<EmployeeListCellModel>(HandleTapCommand);
            NextPageCommand = new Command(HandleNextPage);

            IsDataLoading = false;

            SearchOverlay = new SearchOverlayViewModel(
                Translator.Translate("41586", "Search Employees"),
                false,
                AnalyticsScreenName,
                false);
            // Subscribed right after creation, so a search started from the overlay updates
            // _searchParameter and reloads RecentList.
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;

            SearchOverlay?.SetInMonitorTab(true);
            SearchOverlay?.SetBusy(false);

            Segments = new SegmentedBarViewModel();
            // Segments are added in display order Recent, Team, Search, which differs from the
            // enum's declaration order. Only the identifier ties a segment to its handler.
            Segments.AddSegment((int)Tabs.Recent, Translator.Translate("37590", "Recently Viewed"), null);
            Segments.AddSegment((int)Tabs.Team, Translator.Translate("37846", "Team"), null);
            // The search segment has no text label, only an icon stream.
            Segments.AddSegment((int)Tabs.Search, string.Empty, SvgIconLoader.GetStream(CoreIcons.Search));
            Segments.SelectionChanged += Segments_SelectionChanged;
        }

        private void Segments_SelectionChanged(object sender, int identifier)
        {
            switch (identifier)
            {
                case (int)Tabs.Team:
                    HandleTeamTabCommand();
                    break;
                case (int)Tabs.Recent:
                    HandleRecentTabCommand();
                    break;
                case (int)Tabs.Search:
                    HandleSearchTabCommand();
                    break;
            }
        }

        private async void HandleSearchOverlaySearchStarted(object sender, SearchParameter e)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SearchTapped");

            // Skips the reload only when there was no search before and there is still none. For
            // example, clearing an already empty search does nothing. Clearing an active search
            // (previous non-null, new null) reloads the recently viewed list.
            var fromEmpty = _searchParameter == null && e == null;

            _searchParameter = e;

            if (fromEmpty == false)
                await GetRecent();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            SearchOverlay?.SetBusy(false);
            SearchOverlay?.Hide(false, false);

            // Selects Recent in the bar and then loads it directly through HandleRecentTabCommand.
            Segments?.SelectSegment((int)Tabs.Recent);

            HandleRecentTabCommand();
        }

        /// <summary>
        /// With isNext false, it fetches the first page and replaces RecentList. With isNext true,
        /// it fetches the next page and appends to it. Exceptions are handed to Utilities rather
        /// than rethrown, so callers continue afterward.
        /// </summary>
        private async Task GetRecent(bool isNext = false)
        {
            try
            {
                if (isNext == false)
                    IsDataLoading = true;

                var recent = new List<Models.EmployeeListItem>();

                if (isNext)
                {
                    IsRetrievingNextPage = true;
                    if (_searchParameter != null)
                    {
                        recent = await _repository.SearchNextEmployees(_searchParameter.SearchTerm);
                    }
                    else
                    {
                        recent = await _repository.GetNextRecentEmployees();
                    }

                    // This is skipped if the fetch throws; the flag is then cleared after the
                    // catch.
                    IsRetrievingNextPage = false;
                }
                else
                {
                    if (_searchParameter != null)
                    {
                        recent = await _repository.SearchEmployees(_searchParameter.SearchTerm);
                    }
                    else
                    {
                        recent = await _repository.GetRecentEmployees();
                    }
                    // Clearing happens after the fetch returns, so the old rows stay on screen
                    // during loading. If the fetch throws, the old rows are kept.
                    RecentList.Clear();
                }

                // A null result adds nothing. On a first-page load this leaves the list empty.
                if (recent != null)
                {
                    foreach (var employee in recent)
                    {
                        RecentList.Add(new EmployeeListCellModel(employee));
                    }
                }
            }
            catch (CalvetroAuthenticationException e)
            {
                await Utilities.HandleAuthenticationException(e);
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }

            // Runs after success and after handled exceptions alike, so the empty-state check and
            // the flag resets always happen.
            base.CheckNoDataFound(RecentList.Count);

            SearchOverlay?.SetBusy(false);
            IsDataLoading = false;
            IsRetrievingNextPage = false;
        }

        /// <summary>
        /// Clears TeamList before fetching, unlike GetRecent. The signed-in user's record is looked
        /// up by _app.UserInfo.ResourceId and decides which team is shown.
        /// </summary>
        private async Task GetTeam(bool isNext = false)
        {
            try
            {
                if (isNext == false)
                    IsDataLoading = true;

                TeamList.Clear();

                var emp = await _repository.GetEmployee(_app.UserInfo.ResourceId);

                if (emp != null)
                {
                    // A user with subordinates, or with no manager, gets their own team by their
                    // own id. Otherwise the team is fetched by the manager's id. For example,
                    // SubordinatesCount 0 and ManagerId 42 calls GetTeam(42), while
                    // SubordinatesCount 3 and ManagerId 42 calls GetTeam(emp.Id).
                    var team = await _repository.GetTeam(emp.SubordinatesCount > 0 || emp.ManagerId == null ? emp.Id : emp.ManagerId.Value);

                    if (emp.ManagerId.HasValue)
                    {
                        // The Manager group is built from the manager fields already on the user's
                        // record, with no extra fetch. It is added only for a positive ManagerId.
                        if (emp.ManagerId.Value > 0)
                        {
                            var group = new GroupingCollection<EmployeeListCellModel>(Translator.Translate("29906", "Manager"));

                            var employee = new Models.EmployeeListItem()
                            {
                                Id = emp.ManagerId.Value,
                                JobTitle = emp.ManagerJobTitle,
                                Name = emp.ManagerFullName
                            };

                            group.Add(new EmployeeListCellModel(employee)
                            {
                                AnalyticsRoleDescription = "Manager"
                            });

                            TeamList.Add(group);
                        }
                    }

                    if (team != null)
                    {
                        // The heading and the analytics role both follow SubordinatesCount:
                        // "Subordinates"/"Subordinate" when it is above zero, otherwise
                        // "Team"/"TeamMember".
                        var group = new GroupingCollection<EmployeeListCellModel>(
                            emp.SubordinatesCount > 0 ? 
                                Translator.Translate("212", "Subordinates") : 
                                Translator.Translate("37846", "Team"));

                        foreach (var employee in team)
                        {
                            group.Add(new EmployeeListCellModel(employee)
                            {
                                AnalyticsRoleDescription = emp.SubordinatesCount > 0 ? "Subordinate" : "TeamMember"
                            });
                        }

                        TeamList.Add(group);
                    }
                }
            }
            catch (CalvetroAuthenticationException e)
            {
                await Utilities.HandleAuthenticationException(e);
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }

            // If GetEmployee returns null or throws, TeamList stays empty and the check receives
            // 0.
            base.CheckNoDataFound(TeamList.Count);

            IsDataLoading = false;
        }

        //Page commands
        private ICommand _nextPageCommand;
        public ICommand NextPageCommand
        {
            get => _nextPageCommand;
            set
            {
                if (object.Equals(_nextPageCommand, value)) return;
                _nextPageCommand = value;
                OnPropertyChanged(nameof(NextPageCommand));
            }
        }

        private ICommand _tapCommand;
        public ICommand TapCommand
        {
            get { return _tapCommand; }
            set
            {
                if (object.Equals(_tapCommand, value)) return;
                _tapCommand = value;
                OnPropertyChanged(nameof(TapCommand));
            }
        }

        /// <summary>
        /// Pages through whichever mode _searchParameter currently selects, either search results
        /// or recently viewed.
        /// </summary>
        private async void HandleNextPage(object obj)
        {
            await GetRecent(isNext: true);
        }

        private void HandleTapCommand(EmployeeListCellModel obj)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

            // Handlers receive only the id and the attachment type. The cell model itself is not
            // passed on.
            EntityHandled?.Invoke(this, new EntityResult()
            {
                Identifier = $"{obj.Id}",
                Type = ChatAttachmentType.Employee
            });
        }

        private void HandleSearchTabCommand()
        {
            // Search results will replace RecentList, so the next visit to the Recent tab must
            // refetch.
            _recentRetrieved = false;

            IsRecentVisible = true;
            IsTeamVisible = false;

            // Toggles rather than sets, so tapping the search segment again flips IsSearchVisible.
            // _searchParameter is left as is.
            IsSearchVisible = !IsSearchVisible;

            SearchOverlay.Show(false);
        }

        private async void HandleRecentTabCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "RecentTabTapped");

            // Resetting the parameter makes GetRecent load recently viewed employees rather than
            // search results.
            _searchParameter = null;

            IsRecentVisible = true;
            IsTeamVisible = false;
            IsSearchVisible = false;

            if (_recentRetrieved == false)
            {
                await GetRecent();
                // Set even when GetRecent handled an exception, because GetRecent does not
                // rethrow. A failed load is therefore not retried on the next visit.
                _recentRetrieved = true;
            }

            SearchOverlay.Hide(false, false);
        }

        protected override void OnBeforeClose()
        {
            // Cancels repository work before the base close logic runs.
            _repository.Cancel();

            base.OnBeforeClose();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();

            // Here the base handling runs first and the repository is cancelled afterward.
            _repository.Cancel();
        }

        private async void HandleTeamTabCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "TeamTabTapped");

            // Clearing the parameter here means that, on returning to Recent, paging and reloads
            // use recently viewed employees rather than a stale search.
            _searchParameter = null;

            IsRecentVisible = false;
            IsTeamVisible = true;
            IsSearchVisible = false;

            if (_teamRetrieved == false)
            {
                // Loaded only on the first visit. TeamList is otherwise kept across tab switches.
                await GetTeam();
                _teamRetrieved = true;
            }

            SearchOverlay.Hide(false, false);
        }


    }
}
