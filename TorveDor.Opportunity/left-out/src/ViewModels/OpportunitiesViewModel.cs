/*
 * Drives a paged list of opportunity and sales-forecast entries that is grouped by month, with a
 * filter control that sets both the sort date and whether the active set or the older set is
 * shown. The constructor builds the commands, the filter definition held in _filterData and two
 * MessagingCenter subscriptions. OnInitialized restores the stored sort choice and runs the first
 * load. ApplyFilter, the refresh and next-page commands and both messages all end in GetData,
 * which reads _filterData to choose the repository call and sort field and then fills List.
 * OnViewDestroyed removes the subscriptions.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using TorveDor.Opportunity.Cells.CellModels;
using TorveDor.Opportunity.Constants;
using TorveDor.Opportunity.DataSources;
using TorveDor.Opportunity.Models;
using TorveDor.Opportunity.Repositories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Opportunity.ViewModels
{
    public class OpportunitiesViewModel : BaseViewModel, IOpportunitiesViewModel
    {
        private bool _initialized;

        /// <summary>
        /// Supplies first and next pages for both the active list and the history list; GetData
        /// picks which of the four calls to await.
        /// </summary>
        private readonly IOpportunityRepository _opportunityRepository;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Persists the chosen SortingOption; OnInitialized reads it back and ApplyFilter writes
        /// it.
        /// </summary>
        private readonly IOpportunitySettingsDataSource _opportunitySettingsDataSource;


        private TitlebarViewModel _titlebar;
        public TitlebarViewModel Titlebar
        {
            get
            {
                return _titlebar;
            }
            set
            {
                if (Equals(_titlebar, value))
                {
                    return;
                }

                _titlebar = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Used as the caption of the Older option in the "showOlder" filter built in the
        /// constructor.
        /// </summary>
        public string OlderText => Translator.Translate("41767", "Older or without date");

        /// <summary>
        /// Each entry is one group whose GroupHeader is a month label or the no-date label; GetData
        /// finds groups by comparing that header text.
        /// </summary>
        private ObservableCollection<GroupingCollection<OpportunityCellModel>> _list;
        public ObservableCollection<GroupingCollection<OpportunityCellModel>> List
        {
            get
            {
                return _list;
            }
            set
            {
                if (Equals(_list, value))
                {
                    return;
                }

                _list = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set when a page comes back with fewer than 20 items or a load throws; while true,
        /// NextPageCommand fetches nothing.
        /// </summary>
        private bool _isEndOfList;
        public bool IsEndOfList
        {
            get => _isEndOfList;
            set
            {
                if (_isEndOfList == value)
                {
                    return;
                }

                _isEndOfList = value;
                RaisePropertyChanged();
            }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                {
                    return;
                }

                _isRefreshing = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True only while a next-page request is awaited, so the view can show a footer indicator
        /// instead of the full loading state.
        /// </summary>
        private bool _isRetrievingNextPage;
        public bool IsRetrievingNextPage
        {
            get => _isRetrievingNextPage;
            set
            {
                if (_isRetrievingNextPage == value)
                {
                    return;
                }

                _isRetrievingNextPage = value;
                RaisePropertyChanged();
            }
        }

        private FilterControlViewModel _filter;
        public FilterControlViewModel Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                if (Equals(_filter, value))
                {
                    return;
                }

                _filter = value;
                RaisePropertyChanged();
            }
        }

        public ICommand TapCommand { get; }
        /// <summary>
        /// Opportunity cells navigate by Id; any other cell is opened as a sales forecast using
        /// RequestId.Value.
        /// </summary>
        private async void HandleTapCommand(OpportunityCellModel cell)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
            if (cell.IsOpportunity)
            {
                await _navigationService.NavigateToEntity("Opportunity", cell.Id);
            }
            else
            {
                await _navigationService.NavigateToEntity("SalesForecast", cell.RequestId.Value);
            }
        }

        public ICommand NextPageCommand { get; }
        /// <summary>
        /// Appends the next page to the existing groups rather than clearing them, and only while
        /// IsEndOfList is false.
        /// </summary>
        private void HandleNextPageCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "GetNextPage");
            if (!IsEndOfList)
            {
                GetData(false, true);
            }
        }

        public ICommand RefreshCommand { get; }
        /// <summary>
        /// Reloads from the first page, using IsRefreshing rather than IsLoading as the busy flag.
        /// </summary>
        private void HandleRefreshCommand()
        {
            GetData(true, false);
        }

        /// <summary>
        /// Holds the sort column and the view filter; ApplyFilter replaces it as a whole and
        /// GetData reads it on every load.
        /// </summary>
        FilterData _filterData;
        public OpportunitiesViewModel(IOpportunityRepository opportunityRepository, INavigationService navigationService, IOpportunitySettingsDataSource opportunitySettingsDataSource)
        {
            _opportunityRepository = opportunityRepository;
            _navigationService = navigationService;
            _opportunitySettingsDataSource = opportunitySettingsDataSource;

            Titlebar = new TitlebarViewModel(Translator.Translate("34680", "Opportunities"), false, true);

            // Commands
            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            TapCommand = new Command<OpportunityCellModel>(HandleTapCommand);

            // Configure Data Interaction View
            List = new ObservableCollection<GroupingCollection<OpportunityCellModel>>();

            // An edit screen publishing "OpportunityRefresh", or a card publishing
            // "OpportunityFailed", reloads the list from the first page; the same message names
            // must be used in OnViewDestroyed to unsubscribe.
            MessagingCenter.Subscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh", (sender) =>
            {
                GetData(true, false);
            });

            MessagingCenter.Subscribe<IOpportunityCardViewModel>(this, "OpportunityFailed", (sender) =>
            {
                GetData(true, false);
            });

            Filter = new FilterControlViewModel(_navigationService);
            _filterData = new FilterData();
            // Keys are SortingOption values cast to int, which is why GetData compares
            // SelectedColumn with (int)SortingOption.FollowupDate.
            _filterData.Sorting.SortingColumns = new Dictionary<int, string>()
            {
                { (int)SortingOption.CloseDate, Translator.Translate("50914", "Close Date")},
                { (int)SortingOption.FollowupDate, Translator.Translate("13098", "Follow Up Date")}
            };
            // Provisional default only; OnInitialized overwrites it with the stored option.
            _filterData.Sorting.SelectedColumn = (int)SortingOption.CloseDate;
            _filterData.HasAscendingDescending = false;
            // GetData and ApplyFilter read Filters.First(), so this view filter has to stay first
            // in the list.
            _filterData.Filters.Add(
                new Filter
                {
                    Identifier = "showOlder",
                    Caption = Translator.Translate("55478", "View by"),
                    Icon = SvgIconLoader.GetStream(typeof(OpportunityIcons), OpportunityIcons.Overdue),
                    Options = new Dictionary<int, string>()
                    {
                        { (int)FilterView.Older, OlderText },
                        { (int)FilterView.Active, Translator.Translate("2212", "Active") },
                    },
                    SelectedOption = (int)FilterView.Active
                });


            // Passes ApplyFilter to the filter control as its callback, so a new selection comes
            // back here as a FilterData.
            Filter.Init(_filterData, ApplyFilter);

            AnalyticsScreenName = "OpportunityList";
        }

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();
            MessagingCenter.Unsubscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh");
            MessagingCenter.Unsubscribe<IOpportunityCardViewModel>(this, "OpportunityFailed");
        }

        /// <summary>
        /// A stored Undefined option is replaced by CloseDate and saved before being copied into
        /// the sort column, so every later load sees a real sort value; the header is then updated
        /// and the first load runs with the full loading indicator.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            //Default sorting options for Opportunity
            if (_opportunitySettingsDataSource.OpportunitiesSortingOption == SortingOption.Undefined)
            {
                _opportunitySettingsDataSource.OpportunitiesSortingOption = SortingOption.CloseDate;
            }

            _filterData.Sorting.SelectedColumn = (int)_opportunitySettingsDataSource.OpportunitiesSortingOption;

            Filter?.UpdateHeader(_filterData);

            Filter.IsVisible = true;

            GetData(false, false);

            _initialized = true;
        }

        /// <summary>
        /// Keeps the new filter data, saves its sort column and reloads from the first page.
        /// Choosing Older switches the analytics screen name to the history name.
        /// </summary>
        private void ApplyFilter(FilterData filterData)
        {
            _filterData = filterData;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SortingChanged", _filterData.Sorting.SelectedColumn.ToString());
            _opportunitySettingsDataSource.OpportunitiesSortingOption = (SortingOption)_filterData.Sorting.SelectedColumn;

            if (_filterData.Filters.First().SelectedOption == (int)FilterView.Older)
            {
                this.AnalyticsScreenName = "OpportunityHistoryList";
            }

            GetData(false, false);

            Filter?.UpdateHeader(_filterData);
        }

        /// <summary>
        /// Passes the cancel on to the repository so that its pending request can stop.
        /// </summary>
        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _opportunityRepository.Cancel();
        }

        /// <summary>
        /// Exactly one busy flag is raised per call: refreshing sets IsRefreshing, a next page sets
        /// IsRetrievingNextPage, and otherwise IsLoading. The Older option selects the history
        /// calls and the other option selects the list calls. A first-page load clears List only
        /// after its request returns, so the old rows stay visible while it waits.
        /// </summary>
        private async void GetData(bool refreshing, bool isNext)
        {
            // Cleared before the request, so a new load can page again after an earlier end or
            // failure.
            IsEndOfList = false;
            try
            {
                if (refreshing)
                {
                    IsRefreshing = true;
                }
                else if (!isNext)
                {
                    IsLoading = true;
                }

                // Follow-up sorting maps to "FollowUpDate"; any other column falls back to
                // "PlannedEndDate".
                string sortField = "PlannedEndDate";
                if (_filterData.Sorting.SelectedColumn == (int)SortingOption.FollowupDate)
                    sortField = "FollowUpDate";

                List<OpportunityListItem> opportunitiesResult;
                if (isNext)
                {
                    AnalyticsCore.SendEvent(AnalyticsScreenName, "GetNextPage");
                    IsRetrievingNextPage = true;
                    if (_filterData.Filters.First().SelectedOption == (int)FilterView.Older)
                    {
                        opportunitiesResult = await _opportunityRepository.GetNextOpportunityHistory(sortField);
                    }
                    else
                    {
                        opportunitiesResult = await _opportunityRepository.GetNextOpportunityList(sortField);
                    }
                    IsRetrievingNextPage = false;
                }
                else
                {
                    if (_filterData.Filters.First().SelectedOption == (int)FilterView.Older)
                    {
                        opportunitiesResult = await _opportunityRepository.GetOpportunityHistory(sortField);
                    }
                    else
                    {
                        opportunitiesResult = await _opportunityRepository.GetOpportunityList(sortField);
                    }
                    // Reached only when the request succeeded; if it throws, the previous rows are
                    // kept.
                    List.Clear();
                }

                if (opportunitiesResult != null)
                {
                    // For example, 13 items set the flag and stop paging, while a page of 20
                    // leaves further paging open.
                    IsEndOfList = (opportunitiesResult.Count < 20);
                    foreach (var item in opportunitiesResult)
                    {
                        // Items are grouped on the same date field used for sorting; a missing
                        // date becomes DateTime.MinValue and lands in the no-date group.
                        DateTime date = (item.EndDate == null) ? DateTime.MinValue : item.EndDate.Value;
                        if (sortField == "FollowUpDate")
                            date = (item.FollowUpDate == null) ? DateTime.MinValue : item.FollowUpDate.Value;
                        // The "MMMM yyyy" format gives the full month name and four-digit year in
                        // the current culture, so every day of one month shares a single header.
                        string currentGroupName = date == DateTime.MinValue ? Translator.TranslateToDo("No Date") : date.ToString("MMMM yyyy");

                        // Looks up the groups one by one, so a month that continues on a later
                        // page joins its existing group; groups keep the order in which they were
                        // first created.
                        var currentGroup = List.Where(e => e.GroupHeader.Equals(currentGroupName)).FirstOrDefault();

                        if (currentGroup == null)
                        {
                            currentGroup = new GroupingCollection<OpportunityCellModel>(currentGroupName);
                            List.Add(currentGroup);
                        }

                        bool IsAdmin = true;
                        currentGroup.Add(new OpportunityCellModel(item, false, IsAdmin));
                    }

                }
            }
            catch (Exception ex)
            {
                // Blocks further next-page requests until a new first-page load or refresh clears
                // the flag.
                IsEndOfList = true;
                await Utilities.HandleException(ex);
            }

            // Passes the number of groups, not items, so any single item counts as data found.
            CheckNoDataFound(List.Count, "");

            // The indicators are reset regardless of which one was set, so a load that fails
            // still clears them.
            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
        }

        /// <summary>
        /// The numeric values are the option keys in the "showOlder" filter: Older is 0 and Active
        /// is 1.
        /// </summary>
        private enum FilterView
        {
            Older = 0,
            Active
        }
    }
}
