/*
 * Loads the user's workflow requests from the request repository, either as a flat list or as
 * groups of request types per category, depending on the view mode. The mode and the filter and
 * sort choices come from the settings data source, unless Parameter is set; then the list is
 * forced to one request type and the mode is not saved. OnInitialized must run after Parameter is
 * assigned, because it builds the filter data and makes the first load. Filter changes, refresh,
 * mode switches and the "WorkflowRefresh" message all reload through GetData, which replaces the
 * shown collection. The "SetRead" message only updates cells that are already loaded.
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
using TorveDor.Request.Repositories;
using TorveDor.Request.Views;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.ViewModels
{
    /// <summary>
    /// The workflow inbox: the requests waiting for the user, as a list (filtered on unread and
    /// sorted as the user chose, both kept in the settings) or as a summary per request type.
    /// A summary row opens the inbox of that type.
    /// </summary>
    public class InboxViewModel : BaseViewModel, IInboxViewModel
    {
        /// <summary>
        /// The identifier also serves as the key in the saved SelectedFilters dictionary; the two
        /// options are that filter's option keys.
        /// </summary>
        private const string UnreadFilter = "Unread";
        private const int AllOption = 0;
        private const int UnreadOption = 1;

        private readonly INavigationService _navigationService;
        private readonly IRequestRepository _requestRepository;
        private readonly IRequestSettingsDataSource _settingsDataSource;
        /// <summary>
        /// Stays null until OnInitialized runs, so the loaders fall back to modified date,
        /// descending, all requests.
        /// </summary>
        private FilterData _filterData;
        /// <summary>
        /// Blocks a second tap while a navigation from an earlier tap is still running.
        /// </summary>
        private bool _itemTapped;

        public InboxViewModel(INavigationService navigationService, IRequestRepository requestRepository, IRequestSettingsDataSource settingsDataSource)
        {
            _navigationService = navigationService;
            _requestRepository = requestRepository;
            _settingsDataSource = settingsDataSource;
            AnalyticsScreenName = "Inbox";

            InboxList = new ObservableCollection<RequestListCellModel>();
            SummaryList = new ObservableCollection<GroupingCollection<SummaryCellModel>>();
            Titlebar = new TitlebarViewModel(Translator.Translate("224", "Workflow"), false, true);
            Titlebar.AddRightButton(new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.VerticalDots)) { Command = new Command(ToggleModePanel) });
            Filter = new FilterControlViewModel(navigationService);
            AddButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus)) { Command = new Command(HandleAddCommand) };

            RefreshCommand = new Command(() => GetData());
            CloseModePanelCommand = new Command(() => IsModePanelVisible = false);
            ListModeCommand = new Command(() => SetViewMode(InboxViewMode.List));
            SummaryModeCommand = new Command(() => SetViewMode(InboxViewMode.Summary));

            MessagingCenter.Subscribe<BaseRequestViewModel>(this, "WorkflowRefresh", sender => GetData());
            // The sender must pass the request id in args[0], compared as a string, and a bool in
            // args[1]; any other type there makes the cast throw.
            MessagingCenter.Subscribe<BaseRequestViewModel, object[]>(this, "SetRead", (sender, args) => SetRead(args[0]?.ToString(), (bool)args[1]));
        }

        /// <summary>
        /// Set when a summary row opened this inbox: it then lists that request type only.
        /// </summary>
        public InboxSummaryParameter Parameter { get; set; }

        public InboxView View { get; set; }

        public TitlebarViewModel Titlebar { get; }
        public FilterControlViewModel Filter { get; }
        public RoundButtonViewModel AddButton { get; }

        /// <summary>
        /// Each load assigns a new collection instead of clearing the old one, while removal and
        /// SetRead change the current collection in place.
        /// </summary>
        public ObservableCollection<RequestListCellModel> InboxList { get; set; }
        public ObservableCollection<GroupingCollection<SummaryCellModel>> SummaryList { get; set; }
        public InboxViewMode SelectedViewMode { get; private set; }
        public bool InboxListVisible => SelectedViewMode == InboxViewMode.List;
        public bool InboxSummaryVisible => SelectedViewMode == InboxViewMode.Summary;
        public bool IsRefreshing { get; set; }
        public bool IsModePanelVisible { get; set; }

        public Stream ListIcon => SvgIconLoader.GetStream(GetType(), RequestIcons.Inbox);
        public Stream SummaryIcon => SvgIconLoader.GetStream(GetType(), RequestIcons.Request);
        public string ListLabel => Translator.Translate("24737", "List");
        public string SummaryLabel => Translator.Translate("25", "Summary");
        public Color ListModeColor => ModeColor(InboxListVisible);
        public Color SummaryModeColor => ModeColor(InboxSummaryVisible);

        public ICommand RefreshCommand { get; }
        public ICommand CloseModePanelCommand { get; }
        public ICommand ListModeCommand { get; }
        public ICommand SummaryModeCommand { get; }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Opened from a summary row: the saved mode is ignored and the list shows that type,
            // with its description as the subtitle.
            if (Parameter != null)
            {
                Titlebar.SetSubTitle(Parameter.RequestTypeDescription);
                SelectedViewMode = InboxViewMode.List;
            }
            else
            {
                SelectedViewMode = _settingsDataSource.InboxViewMode;
            }

            var saved = _settingsDataSource.WorkflowListFilters;
            _filterData = new FilterData();
            _filterData.Filters.Add(new Filter
            {
                Identifier = UnreadFilter,
                Caption = Translator.Translate("1554", "Unread"),
                SelectedOption = saved != null && saved.SelectedFilters.ContainsKey(UnreadFilter) ? saved.SelectedFilters[UnreadFilter] : AllOption,
                Icon = SvgIconLoader.GetStream(CoreIcons.Eye),
                Options = new Dictionary<int, string>
                {
                    { AllOption, Translator.Translate("1089", "All") },
                    { UnreadOption, Translator.Translate("1554", "Unread") }
                }
            });
            _filterData.HasSorting = true;
            // With nothing saved, the list defaults to modified date, newest first.
            _filterData.Sorting.IsDescending = saved?.SortingDescending ?? true;
            _filterData.Sorting.SelectedColumn = saved?.SelectedSorting ?? (int)SortingOption.ModifiedDate;
            _filterData.Sorting.SortingColumns = new Dictionary<int, string>
            {
                { (int)SortingOption.ModifiedDate, Translator.Translate("31394", "Modified") },
                { (int)SortingOption.StartDate, Translator.Translate("3392", "Start date") },
                { (int)SortingOption.EndDate, Translator.Translate("22526", "End date") }
            };
            // ApplyFilter is the callback the filter control calls with the user's new choices.
            Filter.Init(_filterData, ApplyFilter);

            // The visibility and color properties are computed from SelectedViewMode, so their
            // change has to be raised after the mode is set.
            RaiseModeChanged();
            GetData();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            // Also cancels the repository call, so a running load is stopped along with the
            // loading state.
            _requestRepository.Cancel();
        }

        private void ApplyFilter(FilterData filter)
        {
            _filterData = filter;
            // Every filter is saved under its identifier, so the next OnInitialized restores the
            // same choices; ToDictionary would throw if two filters shared an identifier.
            _settingsDataSource.WorkflowListFilters = new FilterSettings
            {
                SelectedFilters = filter.Filters.ToDictionary(f => f.Identifier, f => f.SelectedOption),
                SelectedSorting = filter.Sorting.SelectedColumn,
                SortingDescending = filter.Sorting.IsDescending
            };
            Filter.UpdateHeader(filter);
            GetData();
        }

        /// <summary>
        /// Reloads the list, and the summary when it is shown.
        /// </summary>
        private async void GetData()
        {
            // During a pull to refresh, IsRefreshing already shows progress, so the loading state
            // stays off; both flags are cleared after success or a handled exception.
            IsLoading = !IsRefreshing;
            try
            {
                if (SelectedViewMode == InboxViewMode.Summary)
                {
                    await LoadSummary();
                }
                else
                {
                    await LoadList();
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            IsLoading = false;
            IsRefreshing = false;
        }

        private async Task LoadList()
        {
            // Falls back to the same defaults as OnInitialized when no filter data exists yet.
            var sorting = (SortingOption)(_filterData?.Sorting.SelectedColumn ?? (int)SortingOption.ModifiedDate);
            // True only when the Unread filter exists and option 1 is chosen; missing filter data
            // or All gives false.
            var onlyUnread = _filterData?.Filters.FirstOrDefault(f => f.Identifier == UnreadFilter)?.SelectedOption == UnreadOption;
            // Null asks for every request type; with a Parameter only that type's id is sent.
            var types = Parameter != null ? new List<int> { Parameter.RequestTypeId } : null;

            var items = await _requestRepository.GetInbox(sorting, _filterData?.Sorting.IsDescending ?? true, types, onlyUnread);
            InboxList = new ObservableCollection<RequestListCellModel>(items.Select(item => new RequestListCellModel(item, OnCellTapped, OnRemoveTapped)));
            CheckNoDataFound(InboxList.Count, false);
        }

        private async Task LoadSummary()
        {
            // Each category becomes a group headed by its description, and each request type in it
            // becomes a cell in that group.
            var summary = await _requestRepository.GetRequestSummaryList(false, Involvement.Workflow);
            var groups = new ObservableCollection<GroupingCollection<SummaryCellModel>>();
            foreach (var category in summary)
            {
                var group = new GroupingCollection<SummaryCellModel>(category.CategoryDescription);
                foreach (var type in category.RequestTypes)
                {
                    var cell = new SummaryCellModel(type);
                    // The lambda captures this iteration's cell, so each tap opens a new inbox
                    // filtered to that cell's type and titled with its description.
                    cell.TapCommand = new Command(async () => await _navigationService.NavigateTo<IInboxViewModel>(
                        new InboxSummaryParameter { RequestTypeId = cell.RequestType, RequestTypeDescription = cell.Description }));
                    group.Add(cell);
                }
                groups.Add(group);
            }
            SummaryList = groups;
            CheckNoDataFound(groups.Sum(g => g.Count), false);
        }

        private async void OnCellTapped(RequestListCellModel cell)
        {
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
                // The cell is marked read only when navigation finishes without throwing.
                cell.IsRead = true;
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
            // Both flags are reset after success or a handled failure, so the next tap works
            // again.
            cell.IsDoingAction = false;
            _itemTapped = false;
        }

        private async void OnRemoveTapped(RequestListCellModel cell)
        {
            // Only a YES in the confirmation dialog goes on to the removal.
            if (!await Utilities.ShowDialog(Translator.Translate("224", "Workflow"),
                    Translator.Translate("34837", "Are you sure that you want to remove this request from your workflow?"),
                    Translator.Translate("1014", "YES"), Translator.Translate("1015", "No")))
            {
                return;
            }

            try
            {
                // The cell leaves the list only when the repository returns true; on false or an
                // exception the list stays as it was.
                if (await _requestRepository.RemoveFromWorkflow(cell.RequestId, cell.Item.TaskID))
                {
                    InboxList.Remove(cell);
                    CheckNoDataFound(InboxList.Count, false);
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
        }

        private void SetRead(string requestId, bool isRead)
        {
            // Only cells already in InboxList are updated; an id with no match changes nothing,
            // and the summary groups are not touched.
            foreach (var cell in InboxList.Where(c => c.RequestId.ToString() == requestId))
            {
                cell.IsRead = isRead;
            }
        }

        protected virtual async void HandleAddCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AddTapped");
            // Passes this view model as BackTo, along with the normal list mode.
            await _navigationService.NavigateTo<IRequestTypeListViewModel>(new RequestTypeListParameter { Mode = RequestTypeListMode.Normal, BackTo = this });
        }

        private void ToggleModePanel()
        {
            IsModePanelVisible = !IsModePanelVisible;
        }

        private void SetViewMode(InboxViewMode mode)
        {
            IsModePanelVisible = false;
            SelectedViewMode = mode;
            // Only the main inbox saves the mode, so an inbox opened for one type never overwrites
            // the user's saved choice.
            if (Parameter == null)
            {
                _settingsDataSource.InboxViewMode = mode;
            }
            RaiseModeChanged();
            // List and summary come from different repository calls, so switching mode always
            // reloads.
            GetData();
        }

        private void RaiseModeChanged()
        {
            OnPropertyChanged(nameof(InboxListVisible));
            OnPropertyChanged(nameof(InboxSummaryVisible));
            OnPropertyChanged(nameof(ListModeColor));
            OnPropertyChanged(nameof(SummaryModeColor));
        }

        private static Color ModeColor(bool selected)
        {
            var key = selected ? "AccentColor" : "NeutralMedium";
            // Takes the color from the application resources; with no current application, a
            // missing key, or a value that is not a Color, it returns Color.Default.
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var color) && color is Color c ? c : Color.Default;
        }
    }
}
