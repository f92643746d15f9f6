/*
 * Drives a popup for picking a request to attach to a chat, with three segments: Inbox, Recent and
 * an icon-only Search. Selecting a segment toggles the visibility flags and loads that list the
 * first time it is needed, using the retrieved flags as a per-list cache. Searches from the
 * overlay reuse the Recent list: search results replace its contents, and clearing the search
 * reloads the recent requests. Tapping any cell raises EntityHandled with the request id, for the
 * popup's host to consume.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.Models.Chat;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Repositories;
using CyveTix.Helpers;

namespace TorveDor.Request.ViewModels
{
    public class ChatAddRequestViewModel : BasePopupViewModel, IChatAddRequestViewModel
    {
        #region Fields

        /// <summary>
        /// Values double as the segment identifiers given to Segments and compared in
        /// Segments_SelectionChanged, so both must use the same numbers.
        /// </summary>
        private enum Tabs
        {
            Search = 0,
            Inbox = 1,
            Recent = 2
        }

        /// <summary>
        /// Non-null only while a search is active; GetRecentData reads it to choose between
        /// searching and fetching recent requests.
        /// </summary>
        private SearchParameter _searchParameter;
        private bool _inboxRetrieved;
        /// <summary>
        /// True only when RecentList holds plain recent requests, not search results, so a tab
        /// switch after a search refetches them.
        /// </summary>
        private bool _recentRetrieved;

        #endregion

        #region Props

        private readonly IRequestRepository _repository;

        private ObservableCollection<RequestListCellModel> _inboxList;
        private ObservableCollection<RequestListCellModel> _recentList;
        private SearchOverlayViewModel _searchOverlay;
        private bool _isInboxVisible;
        private bool _isRecentVisible;
        private bool _isSearchVisible;
        private bool _isDataLoading;
        private string _search;
        private SegmentedBarViewModel _segments;

        /// <summary>
        /// Raised once per tapped cell, carrying the request id as a string and the Request
        /// attachment type.
        /// </summary>
        public event EventHandler<EntityResult> EntityHandled;

        #endregion

        #region Constructors

        public ChatAddRequestViewModel(IRequestRepository repository)
        {
            _repository = repository;
            InboxList = new ObservableCollection<RequestListCellModel>();
            RecentList = new ObservableCollection<RequestListCellModel>();

            SetTitle(Translator.Translate("43787", "Select Request"));
            // The overlay is subscribed before any segment exists, so a search can reach
            // HandleSearchOverlaySearchStarted independently of the selected tab.
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("42217", "Search Requests"), false, AnalyticsScreenName);
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay?.SetInMonitorTab(true);
            SearchOverlay?.SetBusy(false);
            IsDataLoading = false;
            Segments = new SegmentedBarViewModel();
            Segments.AddSegment((int)Tabs.Inbox, Translator.Translate("224", "Workflow"));
            Segments.AddSegment((int)Tabs.Recent, Translator.Translate("394", "Recent"));
            // The search segment has an empty title and shows only the icon stream.
            Segments.AddSegment((int)Tabs.Search, "", SvgIconLoader.GetStream(CoreIcons.Search));
            Segments.SelectionChanged += Segments_SelectionChanged;
        }

        private void Segments_SelectionChanged(object sender, int identifier)
        {
            if (identifier == (int)Tabs.Inbox)
            {
                //Inbox segment was selected
                HandleInboxTabCommand();
            }
            else if (identifier == (int)Tabs.Recent)
            {
                //Process selection on Recent tab
                HandleRecentTabCommand();
            }
            else if (identifier == (int)Tabs.Search)
            {
                //Show Search tab
                HandleSearchTabCommand();
            }
        }

        /// <summary>
        /// Trace: with no prior search, e holding "abc" gives bothNull false, so RecentList is
        /// refilled with search results and _recentRetrieved becomes false. Clearing (e null) then
        /// reloads recent requests and sets the flag true. Clearing again finds both null with the
        /// flag set, so only the busy state is reset.
        /// </summary>
        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter e)
        {
            // Skip the reload when the search was already cleared and recent requests are already
            // loaded, so an empty search does not refetch recent requests twice.
            bool bothNull = _searchParameter == null && e == null && _recentRetrieved;
            _searchParameter = e;
            if (!bothNull)
            {
                _recentRetrieved = false;
                GetRecentData();
            }
            else
            {
                SearchOverlay?.SetBusy(false);
            }
        }

        /// <summary>
        /// Hides the overlay and opens on Inbox, so the first fetch is the inbox list.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            SearchOverlay?.Hide(false, false);
            Segments.SelectSegment((int)Tabs.Inbox);
            HandleInboxTabCommand();
        }

        #endregion

        #region Public Properties

        public ObservableCollection<RequestListCellModel> InboxList
        {
            get => _inboxList;
            set => SetValue(ref _inboxList, value);
        }

        public ObservableCollection<RequestListCellModel> RecentList
        {
            get => _recentList;
            set => SetValue(ref _recentList, value);
        }

        public SearchOverlayViewModel SearchOverlay
        {
            get => _searchOverlay;
            set => SetValue(ref _searchOverlay, value);
        }

        public Stream SearchIcon => SvgIconLoader.GetStream(CoreIcons.Search);

        public bool IsInboxVisible
        {
            get => _isInboxVisible;
            set => SetValue(ref _isInboxVisible, value);
        }

        public bool IsRecentVisible
        {
            get => _isRecentVisible;
            set => SetValue(ref _isRecentVisible, value);
        }

        public bool IsSearchVisible
        {
            get => _isSearchVisible;
            set => SetValue(ref _isSearchVisible, value);
        }

        public bool IsDataLoading
        {
            get => _isDataLoading;
            set => SetValue(ref _isDataLoading, value);
        }

        public string Search
        {
            get => _search;
            set => SetValue(ref _search, value);
        }

        public SegmentedBarViewModel Segments
        {
            get => _segments;
            set => SetValue(ref _segments, value);
        }

        #endregion
        #region Private Commands

        /// <summary>
        /// Clears any active search; the inbox is fetched only once, unless a previous fetch
        /// returned null or failed.
        /// </summary>
        private void HandleInboxTabCommand()
        {
            _searchParameter = null;
            IsInboxVisible = true;
            IsRecentVisible = false;
            IsSearchVisible = false;

            if (!_inboxRetrieved)
                GetData();
            SearchOverlay?.Hide(false, false);
        }

        /// <summary>
        /// _searchParameter is nulled before GetRecentData runs, so this tab always requests recent
        /// requests, never search results.
        /// </summary>
        private void HandleRecentTabCommand()
        {
            _searchParameter = null;
            IsInboxVisible = false;
            IsRecentVisible = true;
            IsSearchVisible = false;
            if (!_recentRetrieved)
                GetRecentData();
            SearchOverlay?.Hide(false, false);
        }

        /// <summary>
        /// Results of a search appear in the Recent list, which is why Recent rather than a
        /// separate search view is made visible.
        /// </summary>
        private void HandleSearchTabCommand()
        {
            // Override since SearchOverlay should be Visible whenever it is selected, even if its already visible
            // Without this, Search tab would remain hidden if we navigate to other tabs while the search is visible
            SearchOverlay.Show(false);
            IsInboxVisible = false;
            IsRecentVisible = true;
        }

        /// <summary>
        /// Runs as async void, so callers do not wait; every exception is caught and passed to
        /// Utilities.HandleException, and IsDataLoading is reset afterwards in both cases.
        /// </summary>
        private async void GetData()
        {
            try
            {
                IsDataLoading = true;
                var results = await _repository.GetInbox(SortingOption.DefaultOldestFirst, true);

                // A null result leaves the existing list and _inboxRetrieved unchanged, so the
                // next Inbox selection tries again.
                if (results != null)
                {
                    // Clearing before adding keeps a refetch from appending duplicates.
                    InboxList.Clear();
                    foreach (var item in results)
                    {
                        // Each cell receives TappedAction, linking every row to the EntityHandled
                        // event.
                        InboxList.Add(new RequestListCellModel(item, tapAction: TappedAction));
                    }
                    _inboxRetrieved = true;
                }
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }
            IsDataLoading = false;
        }

        /// <summary>
        /// Serves both Recent and Search: the current _searchParameter decides which repository
        /// call fills RecentList.
        /// </summary>
        private async void GetRecentData()
        {
            try
            {
                IsDataLoading = true;
                System.Collections.Generic.List<TorveDor.Request.Models.RequestListItem> results;
                if (_searchParameter != null)
                {
                    // Only the search term is passed; the two remaining arguments are given as
                    // empty strings.
                    results = await _repository.SearchRequests(_searchParameter.SearchTerm, "", "");
                }
                else
                {
                    results = await _repository.GetRecentRequests();
                }

                // On null results the list and _recentRetrieved keep their previous values.
                if (results != null)
                {
                    RecentList.Clear();
                    foreach (var item in results)
                    {
                        RecentList.Add(new RequestListCellModel(item, tapAction: TappedAction));
                    }
                    // Search results mark the list as not holding recent requests.
                    _recentRetrieved = _searchParameter == null;
                }
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }

            // Clears the overlay's busy state whether the fetch succeeded, failed or returned
            // null, including fetches started from the Recent tab.
            SearchOverlay?.SetBusy(false);
            IsDataLoading = false;
        }

        #endregion

		#region Private Functions

		/// <summary>
		/// Builds the result from the tapped cell's RequestId and sends it to EntityHandled
		/// subscribers, if any.
		/// </summary>
		void TappedAction(RequestListCellModel item)
		{
			var entityResult = new EntityResult()
			{
				Identifier = item.RequestId.ToString(),
				Type = ChatAttachmentType.Request
			};
			EntityHandled?.Invoke(this, entityResult);
		}

		#endregion
    }

	/// <summary>
	/// Holds a request type's id with its description.
	/// </summary>
	public class InboxSummaryParameter
	{
		public int RequestTypeId { get; set; }
		public string RequestTypeDescription { get; set; }
	}
}
