/*
 * Shows rows from an entity repository for one property in a popup list, lets the user pick one,
 * and writes the picked value back into that property. GetData is the single load path: a
 * first-page load clears BrowserList and asks the repository afresh, while a next-page load sends
 * the stored session id and appends. The first answer's column info drives SetupSearchAndTabs,
 * which fixes the search fields and tab captions that later loads use. Loads start when the view
 * appears (unless Prefetch already ran), when a search starts, when a tab is selected, or on
 * NextPageCommand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Repositories;
using Xamarin.Forms;

namespace CyveTix.Synergy.Controls.ViewModels
{
    /// <summary>
    /// Popup view model behind the entity browser; it keeps paging, search and tab state between
    /// repository calls.
    /// </summary>
    public class EntityBrowserViewModel : BasePopupViewModel, IEntityBrowserViewModel
    {
        #region Fields

        private readonly IEntityRepository _repository;
        /// <summary>
        /// True only after Prefetch finishes, so OnViewIsAppearing skips its own load; the
        /// next-page, first-tab and search handlers reset it.
        /// </summary>
        private bool _prefetched;
        /// <summary>
        /// Session id from the latest repository answer, sent with GetNextBrowserData so the next
        /// page continues the same result set.
        /// </summary>
        private int _currentSessionId;
        /// <summary>
        /// Set while a tap is being handled so a second tap arriving meanwhile is ignored; cleared
        /// after Close returns.
        /// </summary>
        private bool _itemWasTapped;

        // Search and tabs
        private bool _searchControlsSet;
        /// <summary>
        /// Searchable column BaseNames in the order their captions are given to the segments, so
        /// the selected segment identifier indexes the field to search.
        /// </summary>
        private List<string> _searchFields;
        /// <summary>
        /// Passed unchanged to every repository call together with _id.
        /// </summary>
        private object _type;
        private object _id;

        #endregion
        #region Properties

        /// <summary>
        /// The property being browsed; SetBrowserValue casts it by its DataType, so its generic
        /// type must match that DataType.
        /// </summary>
        public IEntityProperty Property { get; }

        private ObservableCollection<BrowserCellModel> _browserList;

        /// <summary>
        /// Set once in the constructor; GetData clears and fills this same collection in place
        /// rather than replacing it.
        /// </summary>
        public ObservableCollection<BrowserCellModel> BrowserList
        {
            get => _browserList;
            set
            {
                if (Equals(_browserList, value))
                    return;
                _browserList = value;
                OnPropertyChanged();
            }
        }

        private SearchOverlayViewModel _searchOverlay;

        /// <summary>
        /// Its SearchText supplies the search term for GetData, and its SearchStarted event starts
        /// a fresh first-page load.
        /// </summary>
        public SearchOverlayViewModel SearchOverlay
        {
            get => _searchOverlay;
            set
            {
                if (Equals(_searchOverlay, value))
                {
                    return;
                }

                _searchOverlay = value;
                OnPropertyChanged(nameof(SearchOverlay));
            }
        }

        private bool _isRetrievingNextPage;

        /// <summary>
        /// True only while a next-page load is running; every GetData sets it back to false when it
        /// ends.
        /// </summary>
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

        private bool _isEndOfList;

        /// <summary>
        /// Set when a page brings fewer than 20 records, none at all, or the load throws; while
        /// true, NextPageCommand loads nothing.
        /// </summary>
        public bool IsEndOfList
        {
            get => _isEndOfList;
            set
            {
                if (_isEndOfList == value)
                    return;
                _isEndOfList = value;
                OnPropertyChanged();
            }
        }

        private string _searchPlaceHolder;
        /// <summary>
        /// Ordinal comparison, so a change in letter case alone still raises the notification.
        /// </summary>
        public string SearchPlaceHolder
        {
            get => _searchPlaceHolder;
            set
            {
                if (string.Equals(_searchPlaceHolder, value, StringComparison.Ordinal))
                    return;
                _searchPlaceHolder = value;
                OnPropertyChanged(nameof(SearchPlaceHolder));
            }
        }
        
        private bool _tabsVisible;

        /// <summary>
        /// Starts from whether the property has result columns; SetupSearchAndTabs overwrites it
        /// after the first answer.
        /// </summary>
        public bool TabsVisible
        {
            get => _tabsVisible;
            set
            {
                if (_tabsVisible == value)
                    return;
                _tabsVisible = value;
                OnPropertyChanged();
            }
        }

        private SegmentedBarViewModel _segments;

        /// <summary>
        /// Only created when the property has result columns; otherwise it stays null.
        /// </summary>
        public SegmentedBarViewModel Segments
        {
            get => _segments;
            set
            {
                if (Equals(_segments, value))
                    return;
                _segments = value;
                OnPropertyChanged();
            }
        }

        #endregion

        public ICommand TapCommand { get; }

        /// <summary>
        /// The value is written and OnValueChanged raised before Close(true), so listeners see the
        /// new value while the popup is still open.
        /// </summary>
        public void HandleTapCommand(BrowserCellModel cell)
        {
            if (cell == null || _itemWasTapped)
                return;
            _itemWasTapped = true;
            Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");
            SetBrowserValue(cell);
            Close(true);
            _itemWasTapped = false;
        }

        /// <summary>
        /// Makes the next first-page load run SetupSearchAndTabs again with that answer's columns.
        /// </summary>
        public void ResetSearch()
        {
            _searchControlsSet = false;
        }

        /// <summary>
        /// Copies the row's display description and value into the property first, then converts
        /// the raw value to the property's DataType; any type other than Int or Guid is stored as a
        /// string.
        /// </summary>
        public void SetBrowserValue(BrowserCellModel cell)
        {
            var args = new BrowserEventArgs { Row = cell.BrowserItem };
            Property.BrowserDisplayDescription = cell.BrowserItem.DisplayDescription;
            Property.BrowserDisplayValue = cell.BrowserItem.DisplayValue;

            if (Property.DataType == DataType.String)
            {
                ((EntityProperty<string>)Property).Value = cell.BrowserItem.Value;
            }
            else if (Property.DataType == DataType.Int)
            {
                var propTyped = (EntityProperty<int?>)Property;
                // Empty or whitespace clears the value to null; otherwise "42" becomes 42.
                if (string.IsNullOrWhiteSpace(cell.BrowserItem.Value))
                    propTyped.Value = null;
                else
                    propTyped.Value = int.Parse(cell.BrowserItem.Value);
            }
            else if (Property.DataType == DataType.Guid)
            {
                var propTyped = (EntityProperty<Guid?>)Property;
                propTyped.Value = new Guid(cell.BrowserItem.Value);
            }
            else
            {
                ((EntityProperty<string>)Property).Value = cell.BrowserItem.Value;
            }
            // Raised last, with the chosen row in the event args, after all property fields are
            // set.
            OnValueChanged?.Invoke(this, args);
        }

        public ICommand NextPageCommand { get; }

        /// <summary>
        /// Appends the next page through GetData(true) unless the list has already ended.
        /// </summary>
        private async void HandleNextPageCommand()
        {
            _prefetched = false;
            if (!IsEndOfList)
                await GetData(true);
        }

        /// <summary>
        /// Reloads the first page; the newly selected segment decides which search field GetData
        /// uses.
        /// </summary>
        private async void HandleFirstTabCommand()
        {
            _prefetched = false;
            await GetData(false);
        }


        /// <summary>
        /// Same reload for the second segment, but leaves _prefetched as it is.
        /// </summary>
        private async void HandleSecondTabCommand()
        {
            await GetData(false);
        }

        /// <summary>
        /// Loads the first page before the view appears and returns the number of rows loaded;
        /// setting _prefetched afterwards keeps OnViewIsAppearing from loading again.
        /// </summary>
        public async Task<int> Prefetch()
        {
            var count = await GetData(false);
            _prefetched = true;
            return count;
        }

        /// <summary>
        /// Loads the first page filtered by the given value and returns the first row's
        /// description, or null when there is no row or no search overlay; the list stays filtered
        /// after the search text is cleared.
        /// </summary>
        public async Task<string> PrefetchByValue(string value)
        {
            if (SearchOverlay != null)
            {
                // The search columns come with the first answer: without them the search is dropped.
                if (!_searchControlsSet)
                {
                    await GetData(false);
                }
                SearchOverlay.SearchText = value;
                await GetData(false);
                SearchOverlay.SearchText = null;
                return BrowserList.FirstOrDefault()?.BrowserDescription;
            }
            return null;
        }

        /// <summary>
        /// Returns the number of rows in BrowserList after the load, which for a next page includes
        /// the rows already shown.
        /// </summary>
        private async Task<int> GetData(bool isNext)
        {
            var hasValidSearch = false;
            try
            {
                IsRetrievingNextPage = isNext;
                var searchText="";
                // A search term is only built when text is entered, search fields are known and
                // the selected segment identifier is inside the field list; e.g. two fields with
                // segment 1 selected gives 2 >= 2.
                if (!string.IsNullOrEmpty(SearchOverlay?.SearchText) && _searchFields != null && _searchFields.Count >= Segments?.GetSelectedIdentifier() + 1)
                {
                    int identifier = 0;
                    if (Segments != null)
                    {
                        identifier = Segments.GetSelectedIdentifier();
                    }
                    // Column BaseName and user text joined by a comma, e.g. field "Name" and text
                    // "abc" give "Name,abc"; without a valid search an empty string is sent.
                    searchText = $"{_searchFields[identifier]},{SearchOverlay?.SearchText}";
                    hasValidSearch = true;
                }

				GenericBrowserResult data;
				if (isNext)
                {
                    data = await _repository.GetNextBrowserData(Property, _type, _id, _currentSessionId, searchText);
                }
                else
                {

					BrowserList.Clear();
					IsEndOfList = false;
					data = await _repository.GetBrowserData(Property, _type, _id, searchText);
					// Cleared again: the tab selection and the appearing view each start a fresh
					// load, and both awaits may finish after both clears.
					BrowserList.Clear();
                    if (!_searchControlsSet)
                    {
                        SetupSearchAndTabs(data);
                    }
				}

				// Taken from every answer, next pages included, so the following next-page request
				// uses the newest session.
				_currentSessionId = data.SessionId;
				if (data.Records.Any())
                {
                    foreach (var item in data.Records)
                    {
                        BrowserList.Add(new BrowserCellModel(item));
                    }
                    // Pages are taken as 20 rows: 20 records leave paging open, 7 records end it.
                    IsEndOfList = data.Records.Count < 20;
                }
                else
                {
					IsEndOfList = true;
                }
            }
            catch (Exception ex)
            {
                // Marks the end so a failed load does not keep triggering next-page requests
                // before the exception is handled.
                IsEndOfList = true;
                await Utilities.HandleException(ex);
            }

            // Runs after success and failure alike, with the total row count and whether a search
            // term was sent.
            CheckNoDataFound(BrowserList.Count(), hasValidSearch);
            IsRetrievingNextPage = false;
            // Clears the overlay's busy state after every load, including failed ones.
            SearchOverlay?.SetBusy(false);
            return BrowserList.Count();
        }

        /// <summary>
        /// Picks the display value and description columns from Property.ResultColumns, matches
        /// them against the searchable columns of the first answer, then fills _searchFields and
        /// the segment captions and sets search and tab visibility from them.
        /// </summary>
        private void SetupSearchAndTabs(GenericBrowserResult data)
        {
            var displayValueColumn = string.Empty;
            var displayDescriptionColumn = string.Empty;
            if (Property.ResultColumns != null && Property.ResultColumns.Count > 0)
            {
                // One column: it is the value and the description is the first visible other
                // column; two: value and description in order.
                var columns = Property.ResultColumns;
                displayValueColumn = columns[0];
                if (columns.Count > 1)
                {
                    displayDescriptionColumn = columns[1];
                }
                else
                {
                    displayDescriptionColumn = data.ColumnInfo
                        .FirstOrDefault(c => c.BaseName != displayValueColumn && c.IsVisible)?.BaseName;
                }

                // Three or more columns skip the first, e.g. ["Id","Code","Name"] gives value
                // "Code" and description "Name".
                if (columns.Count > 2)
                {
                    displayValueColumn = columns[1];
                    displayDescriptionColumn = columns[2];
                }
            }

            if (data != null && data.ColumnInfo != null)
            {
                var items = data.ColumnInfo.Where(item => item.IsSearchable).ToList();
                _searchFields = new List<string>();
                // No searchable column: _searchFields stays empty, so GetData never builds a
                // search term.
                if (!items.Any())
                {
                    SearchOverlay.Visible = false;
                    TabsVisible = false;
                }
                else if (items.Count == 1)
                {
                    TabsVisible = false;
                    // A single searchable column is always the one searched, since the segment
                    // identifier 0 indexes it.
                    _searchFields.Add(items[0].BaseName);
                }
                else
                {
                    // DisplayValue
                    var browserColumn = items.FirstOrDefault(x => x.BaseName.Equals(displayValueColumn, StringComparison.OrdinalIgnoreCase));
                    if (browserColumn == null)
                    {
                        // Fallback match on a qualified name, e.g. value column "code" matches
                        // BaseName "Item.Code".
                        browserColumn = items.FirstOrDefault(x => x.BaseName.ToLowerInvariant().Contains("." + displayValueColumn.ToLowerInvariant()));
                    }

                    if (browserColumn != null)
                    {
                        Segments?.UpdateCaption(0, browserColumn.Name);
                        _searchFields.Add(browserColumn.BaseName);
                    }

                    // DisplayDescription
                    var browserColumnDescription = items.FirstOrDefault(x => x.BaseName.Equals(displayDescriptionColumn, StringComparison.OrdinalIgnoreCase));
                    if (browserColumnDescription == null && displayDescriptionColumn != null)
                    {
                        browserColumnDescription = items.FirstOrDefault(x => x.BaseName.ToLowerInvariant().Contains("." + displayDescriptionColumn.ToLowerInvariant()));
                    }

                    if (browserColumnDescription != null)
                    {
                        // When the value column was not matched, the description takes segment 0,
                        // keeping _searchFields positions aligned with the segments.
                        if (string.IsNullOrEmpty(Segments?.Segments.First().Caption))
                            Segments?.UpdateCaption(0, browserColumnDescription.Name);
                        else
                            Segments?.UpdateCaption(1, browserColumnDescription.Name);
                        _searchFields.Add(browserColumnDescription.BaseName);
                    }

                    // No tab names, hide everything
                    if (Segments?.Segments == null || 
                        (string.IsNullOrEmpty(Segments.Segments.First().Caption)
                         && string.IsNullOrEmpty(Segments.Segments.ElementAt(1).Caption)))
                    {
                        SearchOverlay.Visible = false;
                        TabsVisible = false;
                    }
                    // two tab names, hide normal search, show tabbed search
                    else if (!string.IsNullOrEmpty(Segments.Segments.First().Caption)
                             && !string.IsNullOrEmpty(Segments.Segments.ElementAt(1).Caption))
                    {
                        SearchOverlay.Visible = true;
                        TabsVisible = true;
                    }
                    // one tab names, show normal search, hide tabbed search
                    else
                    {
                        SearchOverlay.Visible = true;
                        TabsVisible = false;
                    }
                }
            }
            else
            {
                TabsVisible = false;
            }
            // Set even when the answer had no column info, so later loads skip this until
            // ResetSearch.
            _searchControlsSet = true;
        }

        public void SetBrowserTitle(string title)
        {
            SetTitle(title);
        }

        /// <summary>
        /// Also cancels the repository request that is running.
        /// </summary>
        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _repository.Cancel();
        }

        // Constructor
        public EntityBrowserViewModel(IEntityRepository repository, IEntityProperty property, object type, object id)
        {
            _type = type;
            _id = id;
            Property = property;
            _repository = repository;
            SetTitle(Property.Caption);
            TapCommand = new Command<BrowserCellModel>(HandleTapCommand);
            BrowserList = new ObservableCollection<BrowserCellModel>();
            AnalyticsScreenName = "EntityBrowserList";
            NextPageCommand = new Command(HandleNextPageCommand);

            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), false, AnalyticsScreenName, true);
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay?.SetInMonitorTab(true);
            SearchOverlay?.SetBusy(false);

            // Both segments start with empty captions; SetupSearchAndTabs fills them from the
            // first answer.
            TabsVisible = Property.ResultColumns.Count > 0;
            if (TabsVisible)
            {
                Segments = new SegmentedBarViewModel(false, false, true);
                Segments.AddSegment(0, "", null);
                Segments.AddSegment(1, "", null);
                // Subscribed before SelectSegment(0), so any SelectionChanged raised by that
                // selection already reaches this view model.
                Segments.SelectionChanged += Segments_SelectionChanged;
                Segments.SelectSegment(0);
            }

            TitlebarHasShadow = false;
        }

        /// <summary>
        /// The event value is the selected segment index: 0 runs the first-tab reload, any other
        /// value the second.
        /// </summary>
        private void Segments_SelectionChanged(object sender, int e)
        {
            if (e == 0)
                HandleFirstTabCommand();
            else
                HandleSecondTabCommand();
        }

        /// <summary>
        /// Each search start reloads from the first page with the current search text.
        /// </summary>
        private async void HandleSearchOverlaySearchStarted(object sender, SearchParameter e)
        {
            Analytics.SendEvent(AnalyticsScreenName, "SearchTapped");
            _prefetched = false;
            await GetData(false);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Reverses the SetInMonitorTab(true) set on the overlay in the constructor.
            SearchOverlay?.SetInMonitorTab(false);
        }

        /// <summary>
        /// When Prefetch has already filled the list, this appearance does not load again.
        /// </summary>
        protected override async void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            if (!_prefetched)
            {
                await GetData(false);
                _prefetched = false;
            }
        }

        /// <summary>
        /// Raised by SetBrowserValue with this view model as sender and BrowserEventArgs carrying
        /// the chosen row.
        /// </summary>
        public EventHandler OnValueChanged;
    }

    /// <summary>
    /// Event data for OnValueChanged: the row the user picked.
    /// </summary>
    public class BrowserEventArgs : EventArgs
    {
        public BrowserRow Row { get; set; }
    }
}
