/*
 * Drives an account picker popup with three segments: the user's own accounts, recently viewed
 * accounts and a search overlay. Tab changes, search submissions, pull-to-refresh and
 * scroll-to-end all go through GetData. GetData picks a repository call from the current search
 * parameter, the active list and whether a first or next page is wanted, then fills one of two
 * observable lists. The search parameter, the more-pages flag and the last fetched page are shared
 * between these paths. Tapping a row raises ResultTapped with the account item, and leaving the
 * view or cancelling the load cancels repository work.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TorveDor.Account.Cells.CellModels;
using TorveDor.Account.Models.Accounts;
using TorveDor.Account.Repositories;
using Xamarin.Forms;
using CyveTix.Exceptions;
using CyveTix;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;

namespace TorveDor.Account.ViewModels
{
	public class AccountBrowserViewModel : BasePopupViewModel, IAccountBrowserViewModel
	{
		private readonly IAccountRepository _accountRepository;

		/// <summary>
		/// Last page returned by the repository; it is overwritten on each fetch and read only
		/// within the same GetData call.
		/// </summary>
		private List<AccountListItem> _data;
		/// <summary>
		/// True when the last fetched page held exactly 20 rows; it is reset to false as each fetch
		/// starts, so a next-page request arriving mid-fetch is not served.
		/// </summary>
		private bool _hasMore;
		/// <summary>
		/// Current search from the overlay; null means the unfiltered list of the active tab, and
		/// each tab switch clears it.
		/// </summary>
		private SearchParameter _searchParameter;

		private bool _isRecentListVisible;
		private bool _isMyListVisible;
		private bool _isSearchVisible;
		private SegmentedBarViewModel _segments;
		private bool _isRetrievingNextPage;
		private SearchOverlayViewModel _searchOverlay;
		private bool _isRefreshing;
		private ObservableCollection<AccountListCellModel> _myAccountsList;
		private ObservableCollection<AccountListCellModel> _recentAccountsList;

		/// <summary>
		/// Raised with the tapped row's account item; the handler below only forwards it and stores
		/// nothing.
		/// </summary>
		public event EventHandler<AccountListItem> ResultTapped;

		public AccountBrowserViewModel(IAccountRepository accountRepository)
		{
			_accountRepository = accountRepository;
			AnalyticsScreenName = "AccountBrowser";

			MyAccountsList = new ObservableCollection<AccountListCellModel>();
			RecentAccountsList = new ObservableCollection<AccountListCellModel>();

			TapCommand = new Command<AccountListCellModel>(HandleTapCommand);
			NextPageCommand = new Command(HandleNextPageCommand);
			RefreshCommand = new Command(HandleRefreshCommand);

			SearchOverlay = new SearchOverlayViewModel(Translator.Translate("41545", "Search Accounts"), false, AnalyticsScreenName, false);
			// Search submissions from the overlay go to HandleSearchOverlaySearchStarted, which
			// stores the parameter and reloads.
			SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
			SearchOverlay?.SetInMonitorTab(true);
			SearchOverlay?.SetBusy(false);

			TitlebarHasShadow = false;

			Segments = new SegmentedBarViewModel();
			// Segment ids are the Tabs values cast to int (My 0, Recent 1, Search 2), and
			// Segments_SelectionChanged compares against the same casts, so both sides follow the
			// enum order.
			Segments.AddSegment((int)Tabs.My, Translator.Translate("35332", "My Accounts"));
			Segments.AddSegment((int)Tabs.Recent, Translator.Translate("37590", "Recently viewed"));
			// The search segment shows an icon and no text.
			Segments.AddSegment((int)Tabs.Search, "", SvgIconLoader.GetStream(CoreIcons.Search));

			Segments.SelectionChanged += Segments_SelectionChanged;
		}

		/// <summary>
		/// Dispatches on segment id; an id outside the three Tabs values does nothing.
		/// </summary>
		private void Segments_SelectionChanged(object sender, int identifier)
		{
			if (identifier == (int)Tabs.My)
			{
				HandleMyTab();
			}
			else if (identifier == (int)Tabs.Recent)
			{
				HandleRecentTab();
			}
			else if (identifier == (int)Tabs.Search)
			{
				HandleSearchTab();
			}
		}

		private void HandleSearchTab()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "SearchTabTapped");
			// Only flips the flag and shows the overlay; the lists and the search parameter stay
			// as they are until a search is started.
			IsSearchVisible = !IsSearchVisible;
			SearchOverlay.Show(false);
		}

		private void HandleRecentTab()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "RecentTabTapped");
			// Clearing the search first makes GetData load the plain recent list instead of
			// re-running the previous search on this tab.
			_searchParameter = null;
			IsMyListVisible = false;
			IsRecentListVisible = true;
			// IsMyListVisible is false by now, so the fetch and the refill target
			// RecentAccountsList.
			GetData(false, false, IsMyListVisible);
			SearchOverlay.Hide(false, false);
		}

		private void HandleMyTab()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "MyTabTapped");
			_searchParameter = null;
			IsMyListVisible = true;
			IsRecentListVisible = false;
			// Visibility is set before the call because GetData's target list and query follow the
			// isMy argument taken from IsMyListVisible.
			GetData(false, false, IsMyListVisible);
			SearchOverlay.Hide(false, false);
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			SetTitle(Translator.Translate("41542", "Select Account"));

			SearchOverlay.Hide(false, false);

			// The flags are set before the fetch below so that the first page lands in
			// MyAccountsList.
			IsMyListVisible = true;
			IsSearchVisible = false;
			IsRecentListVisible = false;
			Segments.SelectSegment((int)Tabs.My);

			GetData(false, false, IsMyListVisible);
		}

		protected override void OnViewIsDisappearing(object sender, EventArgs e)
		{
			base.OnViewIsDisappearing(sender, e);

			// Cancels repository work still in flight when the view goes away.
			_accountRepository.Cancel();
		}

		public override void OnLoadingCancelled()
		{
			base.OnLoadingCancelled();

			_accountRepository.Cancel();
		}

		public bool IsRecentListVisible
		{
			get { return _isRecentListVisible; }
			set
			{
				if (_isRecentListVisible == value) { return; }
				_isRecentListVisible = value;
				RaisePropertyChanged(() => IsRecentListVisible);
			}
		}

		public bool IsMyListVisible
		{
			get { return _isMyListVisible; }
			set
			{
				if (_isMyListVisible == value) { return; }
				_isMyListVisible = value;
				RaisePropertyChanged(() => IsMyListVisible);
			}
		}

		public bool IsSearchVisible
		{
			get { return _isSearchVisible; }
			set
			{
				if (_isSearchVisible == value) { return; }
				_isSearchVisible = value;
				RaisePropertyChanged(() => IsSearchVisible);
			}
		}

		public SegmentedBarViewModel Segments
		{
			get { return _segments; }
			set
			{
				if (Equals(_segments, value)) { return; }
				_segments = value;
				RaisePropertyChanged(() => Segments);
			}
		}

		public ICommand NextPageCommand { get; }

		public bool IsRetrievingNextPage
		{
			get { return _isRetrievingNextPage; }
			set
			{
				if (_isRetrievingNextPage == value) { return; }
				_isRetrievingNextPage = value;
				RaisePropertyChanged(() => IsRetrievingNextPage);
			}
		}

		#region SearchOverlay

		public SearchOverlayViewModel SearchOverlay
		{
			get { return _searchOverlay; }
			set
			{
				if (Equals(_searchOverlay, value)) { return; }
				_searchOverlay = value;
				RaisePropertyChanged(() => SearchOverlay);
			}
		}

		private void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
		{
			// Only a change from no search to no search is skipped. For example, clearing an empty
			// box does nothing, while clearing an active search (old non-null, new null) reloads
			// the current tab's unfiltered list.
			var noSearchParameter =
				_searchParameter == null && newSearchParameter == null;

			_searchParameter = newSearchParameter;

			if (!noSearchParameter)
			{
				// Uses the refresh indicator instead of the full loading state and starts from the
				// first page, so the target list is cleared and refilled.
				GetData(true, false, IsMyListVisible);
			}
		}

		#endregion SearchOverlay

		#region PullToRefresh

		public bool IsRefreshing
		{
			get { return _isRefreshing; }
			set
			{
				if (_isRefreshing == value) { return; }
				_isRefreshing = value;
				RaisePropertyChanged(() => IsRefreshing);
			}
		}

		public ICommand RefreshCommand { get; }

		private void HandleRefreshCommand()
		{
			// Reloads the first page of the visible list and keeps any active search term.
			GetData(true, false, IsMyListVisible);
		}

		#endregion PullToRefresh

		#region Commands

		public ICommand TapCommand { get; }

		private void HandleTapCommand(AccountListCellModel cell)
		{
			if (cell == null) { return; }

			ResultTapped?.Invoke(this, cell.Item);
		}

		private void HandleNextPageCommand()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "GetNextPage");

			// Without a full last page there is nothing more to fetch, so only the next-page
			// indicator is cleared.
			if (_hasMore)
			{
				GetData(false, true, IsMyListVisible);
			}
			else
			{
				IsRetrievingNextPage = false;
			}
		}

		#endregion Commands

		#region Data

		public ObservableCollection<AccountListCellModel> MyAccountsList
		{
			get { return _myAccountsList; }
			set
			{
				if (Equals(_myAccountsList, value)) { return; }
				_myAccountsList = value;
				RaisePropertyChanged(() => MyAccountsList);
			}
		}

		public ObservableCollection<AccountListCellModel> RecentAccountsList
		{
			get { return _recentAccountsList; }
			set
			{
				if (Equals(_recentAccountsList, value)) { return; }
				_recentAccountsList = value;
				RaisePropertyChanged(() => RecentAccountsList);
			}
		}

		/// <summary>
		/// async void so it can be started from commands and event handlers; callers cannot await
		/// it, so every failure is handled inside. refreshing picks the pull indicator, isNext
		/// appends a page instead of replacing the list, and isMy picks both the query and the
		/// target list.
		/// </summary>
		private async void GetData(bool refreshing, bool isNext, bool isMy)
		{
			// Reset before the request so that a next-page command during this fetch sees no more
			// data.
			_hasMore = false;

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

				if (isNext)
				{
					AnalyticsCore.SendEvent(AnalyticsScreenName, "GetNextPage");

					IsRetrievingNextPage = true;

					// An active search pages through SearchNextAccounts with its term and the
					// tab's isMy flag, even on the Recent tab. Without a search, My pages an
					// empty-term search and Recent pages the recent list.
					if (_searchParameter != null)
					{
						_data = await _accountRepository.SearchNextAccounts(_searchParameter.SearchTerm, isMy, true);
					}
					else if (isMy)
					{
						_data = await _accountRepository.SearchNextAccounts("", true, true);
					}
					else
					{
						_data = await _accountRepository.GetNextRecentAccounts();
					}

					IsRetrievingNextPage = false;
				}
				else
				{
					if (_searchParameter != null)
					{
						_data = await _accountRepository.SearchAccounts(_searchParameter.SearchTerm, isMy, true);
					}
					else if (isMy)
					{
						_data = await _accountRepository.SearchAccounts("", true, true);
					}
					else
					{
						_data = await _accountRepository.GetRecentAccounts();
					}

					// The list is cleared only after the await has succeeded, so a failed
					// first-page fetch leaves the previous rows on screen.
					if (isMy)
					{
						MyAccountsList.Clear();
					}
					else
					{
						RecentAccountsList.Clear();
					}
				}

				if (_data != null)
				{
					// The page size is fixed at 20. For example, 20 rows means more may follow and
					// 19 means the end; a total that is an calvetro multiple of 20 costs one extra
					// empty request.
					_hasMore = _data.Count == 20;

					// Rows are appended, so a next page extends the list while a first page
					// refills it after the clear above.
					foreach (var item in _data)
					{
						if (isMy)
						{
							MyAccountsList.Add(new AccountListCellModel(item));
						}
						else
						{
							RecentAccountsList.Add(new AccountListCellModel(item));
						}
					}
				}
			}
			catch (CalvetroAuthenticationException ex)
			{
				// Authentication failures get their own handler and everything else goes to the
				// generic one; both are swallowed, so the steps below always run.
				await Utilities.HandleAuthenticationException(ex);
			}
			catch (Exception ex)
			{
				await Utilities.HandleException(ex);
			}

			// The empty-state check gets the target list's count and whether a search is active,
			// after success or after a handled failure.
			if (isMy)
			{
				CheckNoDataFound(MyAccountsList.Count, _searchParameter != null);
			}
			else
			{
				CheckNoDataFound(RecentAccountsList.Count, _searchParameter != null);
			}

			// Clears every busy indicator, whichever one was set, including the overlay's.
			IsLoading = false;
			IsRefreshing = false;
			IsRetrievingNextPage = false;
			SearchOverlay?.SetBusy(false);
		}

		#endregion Data

		/// <summary>
		/// These values double as the segment ids of the segmented bar.
		/// </summary>
		private enum Tabs
		{
			My,
			Recent,
			Search
		}
	}
}
