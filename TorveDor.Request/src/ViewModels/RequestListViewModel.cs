/*
 * Request list screen with two views: a paged list and a per-type summary. Both are narrowed by
 * involvement, sorting and an optional entity or request type taken from the monitor item
 * parameter. OnInitialized builds the filter data from saved settings, picks the view mode and
 * calls GetData. GetData, GetNextPage and the search handler all read the shared state
 * (_filterData, _searchParameter, SelectedViewMode) through the computed properties that feed the
 * repository calls. Filter, view mode and search changes each persist or reset that state and then
 * reload from the first page. Other request screens can trigger a reload through a message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using TorveDor.Request.Constants;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.DataSources;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.Views;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.ViewModels
{
    /// <summary>
    /// The requests the user is involved in (as person, in the workflow or as creator), of one
    /// type or of one entity (account, employee, project) when a monitor item opens it. Pages of
    /// twenty, a search on description that also finds a request by its number, and a summary
    /// per request type.
    /// </summary>
    public class RequestListViewModel : BaseViewModel, IRequestListViewModel
    {
        /// <summary>
        /// The same identifier names the involvement filter entry, lets the Involvement property
        /// find that entry again, and becomes the key in the saved filter dictionary.
        /// </summary>
        private const string InvolvementFilter = "Involvement";

        private readonly INavigationService _navigationService;
        private readonly IRequestRepository _requestRepository;
        private readonly IRequestSettingsDataSource _settingsDataSource;
        /// <summary>
        /// Stays null until OnInitialized runs. Until then, Involvement and Sorting fall back to
        /// the settings and to ModifiedDate.
        /// </summary>
        private FilterData _filterData;
        /// <summary>
        /// Non-null only while a search with a non-blank term is active. It switches LoadPage to
        /// the search calls.
        /// </summary>
        private SearchParameter _searchParameter;
        /// <summary>
        /// Set while a tapped request is being opened, so a second tap is ignored until that
        /// navigation finishes.
        /// </summary>
        private bool _itemTapped;

        public RequestListViewModel(INavigationService navigationService, IRequestRepository requestRepository, IRequestSettingsDataSource settingsDataSource)
        {
            _navigationService = navigationService;
            _requestRepository = requestRepository;
            _settingsDataSource = settingsDataSource;
            AnalyticsScreenName = "RequestList";

            RequestList = new ObservableRangeCollection<RequestListCellModel>();
            SummaryList = new ObservableCollection<GroupingCollection<SummaryCellModel>>();
            Titlebar = new TitlebarViewModel(Translator.TranslateToDo("Requests"), false, true);
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("42217", "Search Requests"), false, AnalyticsScreenName);
            // Every search start or clear from the overlay goes through HandleSearchStarted.
            SearchOverlay.SearchStarted += HandleSearchStarted;
            Titlebar.AddRightButton(new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Search)) { Command = new Command(() => SearchOverlay.ShowHide()) });
            ViewSwitchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.VerticalDots)) { Command = new Command(() => IsModePanelVisible = !IsModePanelVisible) };
            Filter = new FilterControlViewModel(navigationService);
            AddButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus)) { Command = new Command(HandleAddCommand) };

            // A refresh reloads the first page, or the summary, without the loading overlay.
            RefreshCommand = new Command(() => GetData(true));
            NextPageCommand = new Command(() => GetNextPage());
            CloseModePanelCommand = new Command(() => IsModePanelVisible = false);
            ListModeCommand = new Command(() => SetViewMode(RequestViewMode.List));
            SummaryModeCommand = new Command(() => SetViewMode(RequestViewMode.Summary));

            // A "WorkflowRefresh" message from any BaseRequestViewModel reloads the current view
            // with the overlay shown.
            MessagingCenter.Subscribe<BaseRequestViewModel>(this, "WorkflowRefresh", sender => GetData(false));
        }

        public RequestMonitorItem Parameter { get; set; }

        public RequestListView View { get; set; }

        public TitlebarViewModel Titlebar { get; }
        public SearchOverlayViewModel SearchOverlay { get; }
        public FilterControlViewModel Filter { get; }
        public IconLabelButtonViewModel ViewSwitchButton { get; }
        public RoundButtonViewModel AddButton { get; }

        public ObservableRangeCollection<RequestListCellModel> RequestList { get; set; }
        public ObservableCollection<GroupingCollection<SummaryCellModel>> SummaryList { get; set; }
        public RequestViewMode SelectedViewMode { get; private set; }
        public bool RequestListVisible => SelectedViewMode == RequestViewMode.List;
        public bool RequestSummaryVisible => SelectedViewMode == RequestViewMode.Summary;
        public bool IsSummaryButtonVisible { get; set; }
        public bool IsRefreshing { get; set; }
        public bool IsRetrievingNextPage { get; set; }
        public bool IsEndOfList { get; set; }
        public bool LoadingOverlayIsVisible { get; set; }
        public bool IsModePanelVisible { get; set; }

        public bool IsRequestNumberSearchResultVisible => RequestNumberSearchCell != null;
        public RequestListCellModel RequestNumberSearchCell { get; set; }
        public string RequestNumberSearchCaption => Translator.Translate("35748", "Request ID");
        public string OtherSearchCaption => Translator.Translate("8788", "Search");

        public Stream ListIcon => SvgIconLoader.GetStream(GetType(), RequestIcons.Inbox);
        public Stream SummaryIcon => SvgIconLoader.GetStream(GetType(), RequestIcons.Request);
        public string ListLabel => Translator.Translate("24737", "List");
        public string SummaryLabel => Translator.Translate("25", "Summary");
        public Color ListModeColor => ModeColor(RequestListVisible);
        public Color SummaryModeColor => ModeColor(RequestSummaryVisible);

        public ICommand RefreshCommand { get; }
        public ICommand NextPageCommand { get; }
        public ICommand CloseModePanelCommand { get; }
        public ICommand ListModeCommand { get; }
        public ICommand SummaryModeCommand { get; }

        /// <summary>
        /// -1 means no request type. The rest of the class tests this with &lt; 0 and &gt;= 0: a
        /// type hides the filter and the summary button and selects the per-type repository calls.
        /// </summary>
        private int RequestType => Parameter?.RequestType ?? -1;

        /// <summary>
        /// The entity the list is narrowed to: the monitor item's entity, else its employee.
        /// </summary>
        private string FilterEntity => !string.IsNullOrEmpty(Parameter?.EntityName) ? Parameter.EntityName : Parameter?.ResourceId > 0 ? "Resource" : string.Empty;

        /// <summary>
        /// Pairs with FilterEntity. An entity name of "Account" with value "X" gives "X". With no
        /// entity name and ResourceId 42, the pair is "Resource" and "42". With neither, both are
        /// empty strings.
        /// </summary>
        private string FilterValue => !string.IsNullOrEmpty(Parameter?.EntityName) ? Parameter.EntityValue : Parameter?.ResourceId > 0 ? Parameter.ResourceId.ToString() : string.Empty;

        /// <summary>
        /// The selected option of the involvement filter entry, cast to the enum. With no filter
        /// data or no such entry, it uses the stored list involvement.
        /// </summary>
        private Involvement Involvement => (Involvement)(_filterData?.Filters.FirstOrDefault(f => f.Identifier == InvolvementFilter)?.SelectedOption ?? (int)_settingsDataSource.RequestListInvolvement);

        /// <summary>
        /// The selected sorting column, or ModifiedDate before the filter data exists.
        /// </summary>
        private SortingOption Sorting => (SortingOption)(_filterData?.Sorting.SelectedColumn ?? (int)SortingOption.ModifiedDate);

        protected override void OnInitialized()
        {
            base.OnInitialized();

            if (Parameter != null)
            {
                AnalyticsScreenName = Parameter.ScreenName ?? AnalyticsScreenName;
                Titlebar.SetSubTitle(Parameter.Caption);
            }

            // Only the saved sorting direction and column are read from these settings. The
            // involvement filter starts from the separately stored RequestListInvolvement.
            var saved = _settingsDataSource.RequestListFilters;
            _filterData = new FilterData();
            _filterData.Filters.Add(new Filter
            {
                Identifier = InvolvementFilter,
                Caption = Translator.Translate("237", InvolvementFilter),
                SelectedOption = (int)_settingsDataSource.RequestListInvolvement,
                Icon = SvgIconLoader.GetStream(CoreIcons.Role),
                Options = new Dictionary<int, string>
                {
                    { (int)Involvement.Person, Translator.Translate("12", "Person") },
                    { (int)Involvement.Workflow, Translator.Translate("224", "Workflow") },
                    { (int)Involvement.Creator, Translator.Translate("257", "Creator") }
                }
            });
            _filterData.HasSorting = true;
            // With nothing saved, the list sorts by modified date, newest first.
            _filterData.Sorting.IsDescending = saved?.SortingDescending ?? true;
            _filterData.Sorting.SelectedColumn = saved?.SelectedSorting ?? (int)SortingOption.ModifiedDate;
            _filterData.Sorting.SortingColumns = new Dictionary<int, string>
            {
                { (int)SortingOption.ModifiedDate, Translator.Translate("31394", "Modified") },
                { (int)SortingOption.StartDate, Translator.Translate("3392", "Start date") },
                { (int)SortingOption.EndDate, Translator.Translate("22526", "End date") }
            };
            // A list for one request type has no filter bar, since the type calls take involvement
            // but no sorting.
            Filter.IsVisible = RequestType < 0;
            // ApplyFilter is the callback the filter control uses to hand back the edited filter
            // data.
            Filter.Init(_filterData, ApplyFilter);

            // A list for one type, or one opened from a summary cell, always starts as a list.
            // Otherwise it starts in the stored view mode.
            SelectedViewMode = RequestType >= 0 || Parameter?.SummaryDetail == true ? RequestViewMode.List : _settingsDataSource.AccountRequestViewMode;
            IsSummaryButtonVisible = RequestType < 0;
            RaiseModeChanged();
            // The first load runs only after the filter data and view mode are set, because
            // LoadPage and LoadSummary read both.
            GetData(false);
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _requestRepository.Cancel();
        }

        private void ApplyFilter(FilterData filter)
        {
            _filterData = filter;
            // Involvement is read after _filterData is replaced, so the newly chosen option is
            // what gets stored.
            _settingsDataSource.RequestListInvolvement = Involvement;
            _settingsDataSource.RequestListFilters = new FilterSettings
            {
                SelectedFilters = filter.Filters.ToDictionary(f => f.Identifier, f => f.SelectedOption),
                SelectedSorting = filter.Sorting.SelectedColumn,
                SortingDescending = filter.Sorting.IsDescending
            };
            Filter.UpdateHeader(filter);
            GetData(false);
        }

        private async void GetData(bool refreshing)
        {
            // A pull refresh shows its own spinner, so the full loading overlay appears only for
            // other loads.
            LoadingOverlayIsVisible = !refreshing;
            try
            {
                if (SelectedViewMode == RequestViewMode.Summary)
                {
                    await LoadSummary();
                }
                else
                {
                    // The first page replaces the whole collection, so the rows of an earlier
                    // filter, mode or search do not survive.
                    RequestList = new ObservableRangeCollection<RequestListCellModel>(ToCells(await LoadPage(false)));
                    // The flag tells CheckNoDataFound whether the empty result comes from a
                    // search.
                    CheckNoDataFound(RequestList.Count, _searchParameter != null);
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // The exception is caught above, so the overlay, the refresh spinner and the search
            // busy state are always reset.
            LoadingOverlayIsVisible = false;
            IsRefreshing = false;
            SearchOverlay.SetBusy(false);
        }

        private async void GetNextPage()
        {
            // A page is fetched only in list mode, only when more pages may exist, and only when
            // no fetch is already running.
            if (IsEndOfList || IsRetrievingNextPage || SelectedViewMode != RequestViewMode.List)
            {
                return;
            }

            IsRetrievingNextPage = true;
            try
            {
                // Later pages are appended to the existing collection instead of replacing it.
                RequestList.AddRange(ToCells(await LoadPage(true)));
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
            IsRetrievingNextPage = false;
        }

        /// <summary>
        /// A search looks on description; a type, an entity or neither picks the list to page
        /// through. A short page means the end of the list.
        /// </summary>
        private async Task<List<RequestListItem>> LoadPage(bool isNext)
        {
            List<RequestListItem> items;
            // A search ignores the request type and the sorting. It passes only the term and the
            // entity narrowing.
            if (_searchParameter != null)
            {
                items = isNext
                    ? await _requestRepository.SearchNextRequests(_searchParameter.SearchTerm, FilterEntity, FilterValue)
                    : await _requestRepository.SearchRequests(_searchParameter.SearchTerm, FilterEntity, FilterValue);
            }
            else if (RequestType >= 0)
            {
                items = isNext
                    ? await _requestRepository.GetNextRequestListForRequestType(RequestType, Involvement, FilterEntity, FilterValue)
                    : await _requestRepository.GetRequestListForRequestType(RequestType, Involvement, FilterEntity, FilterValue);
            }
            else
            {
                items = isNext
                    ? await _requestRepository.GetNextRequestListForEntity(Sorting, FilterEntity, FilterValue, Involvement)
                    : await _requestRepository.GetRequestListForEntity(Sorting, FilterEntity, FilterValue, Involvement);
            }

            // Pages hold twenty items. A page of 19 marks the end. A last page of exactly 20
            // leaves the flag clear, so one more call returns a short or empty page and sets it.
            IsEndOfList = items.Count < 20;
            return items;
        }

        private async Task LoadSummary()
        {
            var summary = await _requestRepository.GetRequestSummaryList(false, Involvement, FilterEntity, FilterValue);
            var groups = new ObservableCollection<GroupingCollection<SummaryCellModel>>();
            foreach (var category in summary)
            {
                // Each category becomes one group headed by its description, even when it has no
                // types.
                var group = new GroupingCollection<SummaryCellModel>(category.CategoryDescription);
                foreach (var type in category.RequestTypes)
                {
                    var cell = new SummaryCellModel(type);
                    // The cell is a fresh local on each pass, so every command opens its own
                    // summary row.
                    cell.TapCommand = new Command(async () => await OpenSummary(cell));
                    group.Add(cell);
                }
                groups.Add(group);
            }
            SummaryList = groups;
            // The no-data check counts cells across all groups, so categories that only produce
            // empty groups still count as no data.
            CheckNoDataFound(groups.Sum(g => g.Count), false);
        }

        /// <summary>
        /// Opens another instance of this list for the tapped type. SummaryDetail makes it start in
        /// list mode.
        /// </summary>
        private async Task OpenSummary(SummaryCellModel cell)
        {
            var item = new RequestMonitorItem
            {
                ScreenName = "RequestListFromSummary",
                Caption = cell.Description,
                RequestType = cell.RequestType,
                SummaryDetail = true
            };
            // The entity narrowing is carried over. A list narrowed by ResourceId passes it on as
            // entity "Resource" with the id as its value.
            if (!string.IsNullOrEmpty(FilterEntity))
            {
                item.EntityName = FilterEntity;
                item.EntityValue = FilterValue;
            }
            await _navigationService.NavigateTo<IRequestListViewModel>(item);
        }

        /// <summary>
        /// A search for a request number shows that request above the other results.
        /// </summary>
        private async void HandleSearchStarted(object sender, SearchParameter searchParameter)
        {
            // When no search is active and the overlay is cleared again, nothing reloads.
            if (_searchParameter == null && searchParameter == null)
            {
                return;
            }

            // A blank or whitespace term clears the search, so the list falls back to the type or
            // entity calls.
            _searchParameter = string.IsNullOrWhiteSpace(searchParameter?.SearchTerm) ? null : searchParameter;
            IsModePanelVisible = false;
            RequestNumberSearchCell = null;
            if (_searchParameter != null)
            {
                try
                {
                    // The term is also tried as a request number. Any failure here only means no
                    // extra row appears above the results.
                    var byNumber = await _requestRepository.GetRequestByNumberString(_searchParameter.SearchTerm);
                    RequestNumberSearchCell = byNumber == null ? null : new RequestListCellModel(byNumber, OnCellTapped);
                }
                catch (Exception)
                {
                    RequestNumberSearchCell = null;
                }
            }
            // IsRequestNumberSearchResultVisible is computed from the cell, so its change is
            // raised by hand.
            OnPropertyChanged(nameof(IsRequestNumberSearchResultVisible));

            // Search results exist only in list mode. Unlike SetViewMode, this switch is not saved
            // to the settings.
            if (SelectedViewMode != RequestViewMode.List)
            {
                SelectedViewMode = RequestViewMode.List;
                RaiseModeChanged();
            }
            GetData(false);
        }

        private IEnumerable<RequestListCellModel> ToCells(IEnumerable<RequestListItem> items)
        {
            return items.Select(item => new RequestListCellModel(item, OnCellTapped));
        }

        private async void OnCellTapped(RequestListCellModel cell)
        {
            // A tap that arrives while another request is opening is dropped.
            if (_itemTapped)
            {
                return;
            }

            _itemTapped = true;
            cell.IsDoingAction = true;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
            try
            {
                await _navigationService.NavigateToEntity("Request", cell.RequestId);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
            // The flag and the busy state are cleared even when the navigation failed, because its
            // exception is caught above.
            cell.IsDoingAction = false;
            _itemTapped = false;
        }

        /// <summary>
        /// A new request of a list for one entity starts linked to that entity.
        /// </summary>
        private async void HandleAddCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AddTapped");
            var prefill = new List<object>();
            // The entity is prefilled only when both its name and its value are present, so a list
            // narrowed only by ResourceId starts an unlinked request.
            if (!string.IsNullOrEmpty(Parameter?.EntityName) && !string.IsNullOrEmpty(Parameter.EntityValue))
            {
                prefill.Add(new RequestProperty<string>
                {
                    Name = Parameter.EntityName,
                    Value = Parameter.EntityValue,
                    BrowserDisplayValue = Parameter.EntityDisplayValue,
                    IsBrowseable = true
                });
            }
            // BackTo hands this list to the type list, which passes it on to the new request card.
            await _navigationService.NavigateTo<IRequestTypeListViewModel>(new RequestTypeListParameter { Mode = RequestTypeListMode.Normal, PrefillData = prefill, BackTo = this });
        }

        private void SetViewMode(RequestViewMode mode)
        {
            IsModePanelVisible = false;
            SelectedViewMode = mode;
            // The chosen mode is stored so the next unfiltered list opens in it.
            _settingsDataSource.AccountRequestViewMode = mode;
            // The summary does not use the search term. Switching to it therefore drops the
            // search, empties the overlay text and hides the overlay at once.
            if (mode == RequestViewMode.Summary && _searchParameter != null)
            {
                _searchParameter = null;
                SearchOverlay.SearchText = string.Empty;
                SearchOverlay.Hide(animate: false, forceHide: true);
            }
            RaiseModeChanged();
            GetData(false);
        }

        private void RaiseModeChanged()
        {
            OnPropertyChanged(nameof(RequestListVisible));
            OnPropertyChanged(nameof(RequestSummaryVisible));
            OnPropertyChanged(nameof(ListModeColor));
            OnPropertyChanged(nameof(SummaryModeColor));
            // The switch button shows the icon of the current mode.
            ViewSwitchButton.Icon = RequestListVisible ? ListIcon : SummaryIcon;
        }

        private static Color ModeColor(bool selected)
        {
            var key = selected ? "AccentColor" : "NeutralMedium";
            // Returns Color.Default when there is no application, when the key is missing or when
            // the resource is not a Color.
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var color) && color is Color c ? c : Color.Default;
        }
    }
}
