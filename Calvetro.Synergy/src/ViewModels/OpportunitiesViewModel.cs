/*
 * Backs a paged list of opportunities for a Xamarin.Forms page, grouped by month. The constructor
 * builds the filter state: a sort choice between close date and follow-up date, and a "view by"
 * choice between active and older items. It passes ApplyFilter to the filter control as its
 * callback. OnInitialized restores the saved sort and loads the first page. GetData is the one
 * loader behind refresh, next-page, filter changes and messaging-center notifications. The
 * messaging subscriptions made in the constructor are removed in OnViewDestroyed.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using Calvetro.Synergy.Repositories;

using Calvetro.Synergy.Cells.CellModels;
using Calvetro.Synergy.Constants;
using Calvetro.Synergy.Models;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Helpers.Collections;
using CyveTix.Helpers;
using ObvoDex.DataSources;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;

namespace Calvetro.Synergy.ViewModels
{
	public class OpportunitiesViewModel : BaseViewModel, IOpportunitiesViewModel
	{
		bool _initialized;

		#region Private members

		private readonly IOpportunityRepository _opportunityRepository;
		private readonly INavigationService _navigationService;
		private readonly ISynergySettingsDataSource _synergySettingsDataSource;
		private FilterData _filterData;

		#endregion

		#region Public members

		/// <summary>
		/// The members are cast to int and used both as option keys in the "view by" filter and in
		/// comparisons against SelectedOption, so Older is 0 and Active is 1.
		/// </summary>
		private enum FilterView
		{
			Older,
			Active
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

		public string OlderText
		{
			get
			{
				return Translator.Translate("41767", "Older or without date");
			}
		}

		/// <summary>
		/// Holds one group per month header string; GetData adds each item to the group whose
		/// header matches, so groups appear in the order their first item arrived.
		/// </summary>
		private ObservableCollection<GroupingCollection<OpportunityCellModel>> _List;

		public ObservableCollection<GroupingCollection<OpportunityCellModel>> List
		{
			get {return _List; }
			set
			{
				if (Equals(List, value))
					return;

				_List = value;
				OnPropertyChanged();
			}
		}

		private bool _isEndOfList;
		public bool IsEndOfList 
		{
			get { return _isEndOfList; }
			set
			{
				if (_isEndOfList == value)
					return;

				_isEndOfList = value;
				OnPropertyChanged();
			}
		}

		private bool _isRefreshing;
		public bool IsRefreshing
		{
			get { return _isRefreshing; }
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
			get { return _isRetrievingNextPage; }
			set
			{
				if (_isRetrievingNextPage == value)
					return;

				_isRetrievingNextPage = value;
				OnPropertyChanged();
			}
		}

		private FilterControlViewModel _filter;
		public FilterControlViewModel Filter
		{
			get { return _filter; }
			set
			{
				if (Equals(_filter, value))
					return;

				_filter = value;
				OnPropertyChanged();
			}
		}

		#region Commands
		public ICommand TapCommand { get; }
		/// <summary>
		/// A cell that is an opportunity navigates by its Id; any other cell is opened as a sales
		/// forecast and needs RequestId to have a value, because .Value throws
		/// InvalidOperationException on null.
		/// </summary>
		private async void HandleTapCommand(OpportunityCellModel cell)
		{
            Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");
			if (cell.IsOpportunity)
			{
				await _navigationService.NavigateToEntity<int?>("Opportunity", cell.Id);
				return;
			}

			await _navigationService.NavigateToEntity<Guid>("SalesForecast", cell.RequestId.Value);
		}

		public ICommand NextPageCommand { get; }
		/// <summary>
		/// The IsEndOfList check stops paging after a short page or a failed load, until the next
		/// non-paged load resets the flag.
		/// </summary>
		private void HandleNextPageCommand()
		{
			Analytics.SendEvent(AnalyticsScreenName, "GetNextPage");
			if (!IsEndOfList)
				GetData(false, true);
		}

		public ICommand RefreshCommand { get; }
		private void HandleRefreshCommand()
		{
			GetData(true);
		}

		#endregion

		#endregion

		#region Constructor

		public OpportunitiesViewModel(IOpportunityRepository opportunityRepository, INavigationService navigationService, ISynergySettingsDataSource synergySettingsDataSource)
		{
			_opportunityRepository = opportunityRepository;
			_navigationService = navigationService;
			_synergySettingsDataSource = synergySettingsDataSource;

			Titlebar = new TitlebarViewModel(Translator.Translate("34680", "Opportunities"), false, true);

			NextPageCommand = new Command(HandleNextPageCommand);
			RefreshCommand = new Command(HandleRefreshCommand);
			TapCommand = new Command<OpportunityCellModel>(HandleTapCommand);

			List = new ObservableCollection<GroupingCollection<OpportunityCellModel>>();

			// Both messages trigger a full reload; the sender is not used.
			MessagingCenter.Subscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh", (sender) =>
			{
				GetData(true);
			});

			MessagingCenter.Subscribe<IOpportunityCardViewModel>(this, "OpportunityFailed", (sender) =>
			{
				GetData(true);
			});	

			Filter = new FilterControlViewModel(_navigationService);
			_filterData = new FilterData();
			// These two keys are the only sort columns offered; GetData maps FollowUpDate to its
			// own order-by column and treats anything else as close date.
			_filterData.Sorting.SortingColumns = new Dictionary<SortingOption, string>
			{
				{ SortingOption.CloseDate, Translator.Translate ("50914","Close Date")},
				{ SortingOption.FollowUpDate, Translator.Translate ("13098","Follow Up Date")}
			};
			_filterData.Sorting.SelectedColumn = SortingOption.CloseDate;
			// Hides the ascending/descending toggle, since the repository calls take only a column
			// name.
			_filterData.HasAscendingDescending = false;
			// GetData and ApplyFilter read Filters.First(), so this must stay the first filter in
			// the list.
			_filterData.Filters.Add(new Filter
			{
				Identifier = "showOlder",
				Caption = Translator.Translate("55478", "View by"),
				Icon = SvgIconLoader.GetStream(typeof(SynergyIcons), SynergyIcons.Overdue),
				Options = new Dictionary<int, string>()
				{
					{ (int)FilterView.Older, OlderText },
					{ (int)FilterView.Active, Translator.Translate ("2212","Active")},
				},
				SelectedOption = (int)FilterView.Active
			});

			// The control calls ApplyFilter with the edited FilterData whenever the user changes
			// sort or view.
			Filter.Init(_filterData, ApplyFilter);
			AnalyticsScreenName = "OpportunityList";
		}
		#endregion
		public override void OnViewDestroyed()
		{
			base.OnViewDestroyed();
			MessagingCenter.Unsubscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh");
			MessagingCenter.Unsubscribe<IOpportunityCardViewModel>(this, "OpportunityFailed");
		}
		protected override void OnInitialized()
		{
			base.OnInitialized();

			#region Set sorting by user preferences and select sort header

			// With no saved preference, CloseDate is stored, so the setting is never None after
			// the first initialization.
			if (_synergySettingsDataSource.OpportunitiesSortingOption == SortingOption.None)
				_synergySettingsDataSource.OpportunitiesSortingOption = SortingOption.CloseDate;
			_filterData.Sorting.SelectedColumn = _synergySettingsDataSource.OpportunitiesSortingOption;
			Filter?.UpdateHeader(_filterData);

			#endregion

			Filter.IsVisible = true;
			GetData(false);

			_initialized = true;
		}

		private void ApplyFilter(FilterData filterData)
		{
			_filterData = filterData;
            
			// Sorting
            Analytics.SendEvent(AnalyticsScreenName, "SortingChanged", _filterData.Sorting.SelectedColumn.ToString(), 0);
			_synergySettingsDataSource.OpportunitiesSortingOption = _filterData.Sorting.SelectedColumn;

			// The screen name switches to the history name only when Older is chosen; choosing
			// Active again leaves it as it was.
			if (_filterData.Filters.First().SelectedOption == (int)FilterView.Older)
				base.AnalyticsScreenName = "OpportunityHistoryList";

			GetData(false);
			if (Filter != null)
				Filter.UpdateHeader(_filterData);
			
		}

		/// <summary>
		/// Cancels any repository request in flight, so a load the user abandoned does not fill the
		/// list later.
		/// </summary>
		public override void OnLoadingCancelled()
		{
			base.OnLoadingCancelled();
			_opportunityRepository.Cancel();
		}

		/// <summary>
		/// refreshing shows the pull-to-refresh indicator and reloads from the start; isNext
		/// appends the next page with the page-retrieval indicator; otherwise it reloads from the
		/// start with the loading indicator. Being async void, it must catch its own exceptions,
		/// which the catch block does.
		/// </summary>
		async void GetData(bool refreshing, bool isNext = false)
		{
			IsEndOfList = false;
			try
			{
				if (refreshing)
					IsRefreshing = true;
				else if (!isNext)
					IsLoading = true;

				List<OpportunityListItem> results = null;

				// Maps the chosen sort option to the order-by column name passed to the
				// repository.
				String orderBy = "PlannedEndDate";
				if (_filterData.Sorting.SelectedColumn == SortingOption.FollowUpDate)
					orderBy = "FollowUpDate";

				if (isNext)
				{
					Analytics.SendEvent(AnalyticsScreenName, "GetNextPage");
					IsRetrievingNextPage = true;
					if (_filterData.Filters.First().SelectedOption == (int)FilterView.Older)
						results = await _opportunityRepository.GetNextOpportunityHistory(orderBy);
                    else
                        results = await _opportunityRepository.GetNextOpportunityList(orderBy);

                    IsRetrievingNextPage = false;
				}
				else
				{
					if (_filterData.Filters.First().SelectedOption == (int)FilterView.Older)
						results = await _opportunityRepository.GetOpportunityHistory(orderBy);
					else
						results = await _opportunityRepository.GetOpportunityList(orderBy);
					// The list is cleared only after the await returns, so the old items stay
					// visible while the new data loads.
					List.Clear();
				}

				if (results != null)
				{
					// A page of fewer than 20 items ends paging: 19 results set the flag, while
					// exactly 20 leave it clear, so one more request is made, and if it returns
					// none, the flag is set.
					IsEndOfList = results.Count < 20;

					foreach (OpportunityListItem opportunityListItem in results)
					{
						// The grouping date follows the selected sort column; a missing date
						// becomes DateTime.MinValue, which maps to the "No Date" group below.
						// Other dates use their full month name and year as the header.
						var groupingDate = (opportunityListItem.EndDate != null ? (DateTime)opportunityListItem.EndDate : DateTime.MinValue);
						if (_filterData.Sorting.SelectedColumn == SortingOption.FollowUpDate)
							groupingDate = (opportunityListItem.FollowUpDate != null ? (DateTime)opportunityListItem.FollowUpDate : DateTime.MinValue);
						string currentGroupName = (groupingDate == DateTime.MinValue ? Translator.TranslateToDo("No Date") : groupingDate.ToString("MMMM yyyy"));

						// Each item triggers a linear search of the existing groups, so items from
						// the same month join one group even across pages.
						GroupingCollection<OpportunityCellModel> dateGroup
							= List.Where(e => e.GroupHeader.Equals(currentGroupName)).FirstOrDefault();

						if (dateGroup == null)
						{
							dateGroup = new GroupingCollection<OpportunityCellModel>(currentGroupName);
							List.Add(dateGroup);
						}
						bool isSwipable = true;

						dateGroup.Add(new OpportunityCellModel(
							opportunityListItem,
							false,
							isSwipable));
					}
				}
			}
			catch (Exception ex)
			{
				// After a failure, the end-of-list flag blocks further next-page requests until a
				// non-paged load resets it.
				IsEndOfList = true;
				await Utilities.HandleException(ex);
			}

			// Runs after both success and failure. It reports an empty state from the group count
			// and clears every progress indicator.
			CheckNoDataFound(List.Count(), "");
			IsLoading = false;
			IsRefreshing = false;
			IsRetrievingNextPage = false;
		}
	}
}
