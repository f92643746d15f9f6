/*
 * Lists the opportunities of one account or one person, filtered by status through a sorting list
 * control, and opens the tapped opportunity or request. As ISortingListViewDelegate it receives
 * SortingChanged from the control, which sets the subtitles and reloads. OnInitialized chooses
 * between the main and the alternate title bar, creates the matching sorting control with three
 * status options, makes it CurrentSortingControl and selects Open; it does not load data itself.
 * GetData reads the status from CurrentSortingControl, so it needs OnInitialized to have run. The
 * constructor subscribes to two messages that reload the list, and OnViewDestroyed removes them.
 */
using System;
using System.Linq;
using System.Windows.Input;
using CyveTix.Exceptions;
using System.Collections.ObjectModel;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.Helpers;
using CyveTix.App.Controls.ViewModels;
using TorveDor.Opportunity.Helpers;
using TorveDor.Opportunity.Models;
using TorveDor.Opportunity.Cells.CellModels;
using System.Collections.Generic;
using Xamarin.Forms;
using TorveDor.Opportunity.Repositories;

namespace TorveDor.Opportunity.ViewModels
{
	public class OpportunityWonLostViewModel : BaseViewModel, IOpportunityWonLostViewModel, ISortingListViewDelegate<OpportunityStatus>
	{
		readonly INavigationService _navigationService;
		readonly IOpportunityRepository _opportunityRepository;
		/// <summary>
		/// Set at the end of OnInitialized; until then SortingChanged sends no analytics event.
		/// </summary>
		bool _initialized;

		public OpportunityWonLostViewModel(INavigationService navigationService, IOpportunityRepository opportunityRepository)
		{
			_navigationService = navigationService;
			_opportunityRepository = opportunityRepository;

			Titlebar = new TitlebarViewModel(Translator.Translate("34680", defaultValue: "Opportunities"), "");
			AnalyticsScreenName = "OtherOpportunityList";

			RefreshCommand = new Command(HandleRefreshCommand);
			TapCommand = new Command<OpportunityCellModel>(HandleTapCommand);

			List = new ObservableCollection<OpportunityCellModel>();
            // Messages from these two sender types reload the list with the refresh indicator
            // shown.
            MessagingCenter.Subscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh", sender =>
            {
                GetData(true);
            });
            MessagingCenter.Subscribe<IOpportunityCardViewModel>(this, "OpportunityFailed", sender =>
            {
                GetData(true);
            });
		}

		public ICommand TapCommand { get; }
		async void HandleTapCommand(OpportunityCellModel cell)
		{
			Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");
            if (cell.IsOpportunity)
            {
                // Opportunities navigate by their int? Id, requests by their Guid RequestId;
                // RequestId.Value throws InvalidOperationException when it is null.
                await _navigationService.NavigateToEntity<int?>("Opportunity", cell.Id);
            }
            else
            {
                await _navigationService.NavigateToEntity<Guid>("Request", cell.RequestId.Value);
            }
		}
        
		public ICommand RefreshCommand { get; }
		private void HandleRefreshCommand()
		{
            GetData(true);
		}

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();
            MessagingCenter.Unsubscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh");
            MessagingCenter.Unsubscribe<IOpportunityCardViewModel>(this, "OpportunityFailed");
        }

        protected override void OnInitialized()
		{
			base.OnInitialized();

            // True on a phone. Elsewhere it is true only without an account or person, that is
            // with no Parameter, or with an empty AccountId and a Resource of 0. For example, a
            // tablet opened for an account gives false, so the alternate title bar is shown
            // instead.
            var reserveSpaceForTitleBar = Device.Idiom == TargetIdiom.Phone || (Device.Idiom != TargetIdiom.Phone && (Parameter == null || (Guid.Empty.Equals(Parameter.AccountId) && Parameter.Resource == 0)));
			ReserveSpaceForTitleBar = reserveSpaceForTitleBar;
			// Set to the opposite of ReserveSpaceForTitleBar; it decides which sorting control is
			// created below.
			AlternateTitleBarVisible = !reserveSpaceForTitleBar;

			// The same option set goes to whichever control is created.
			var options = new ObservableCollection<SortingListViewItem<OpportunityStatus>>();
			options.Add(new SortingListViewItem<OpportunityStatus> { Key = OpportunityStatus.Open, Description = Translator.Translate("21257", defaultValue: "Open") });
			options.Add(new SortingListViewItem<OpportunityStatus> { Key = OpportunityStatus.Won, Description = Translator.Translate("34947", defaultValue: "Won") });
			options.Add(new SortingListViewItem<OpportunityStatus> { Key = OpportunityStatus.Lost, Description = Translator.Translate("34948", defaultValue: "Lost") });

			// Only one of the two sorting controls is created; the other stays null, and
			// CurrentSortingControl points at the one in use.
			if (AlternateTitleBarVisible)
			{
				AlternateSortingControl = new SortingListViewModel<OpportunityStatus>(this, Translator.Translate("1378", defaultValue: "Filter"));
				AlternateSortingControl.SortingOptions = options;
				AlternateSortingControl.Show();
				CurrentSortingControl = AlternateSortingControl;
			}
			else
			{
				SortingControl = new SortingListViewModel<OpportunityStatus>(this, Translator.Translate("1378", defaultValue: "Filter"));
				SortingControl.SortingOptions = options;
				SortingControl.Show();
				CurrentSortingControl = SortingControl;
			}

			// Open is among the options added above, so this selects it and does not give null.
			CurrentSortingControl.SelectedSortingOption = CurrentSortingControl.SortingOptions.FirstOrDefault(f => f.Key == OpportunityStatus.Open);
			_initialized = true;
		}

		public override void OnLoadingCancelled()
		{
			base.OnLoadingCancelled();
            // Cancels the repository's pending requests when loading is cancelled.
            _opportunityRepository.Cancel();
		}

		/// <summary>
		/// Both subtitles get the description, so whichever title bar is visible shows the chosen
		/// status; the reload runs without the refresh indicator.
		/// </summary>
		public void SortingChanged(SortingListViewItem<OpportunityStatus> option)
        {
            if (_initialized)
                Analytics.SendEvent(AnalyticsScreenName, "SortingChanged", option.Key.ToString());
			Titlebar?.SetSubTitle(option.Description);
			AlternateSubTitle = option.Description;
			GetData(false);
		}

		async void GetData(bool refreshing)
        {
        	try
        	{
        		if (refreshing)
        			IsRefreshing = true;
                
        		List<OpportunityListItem> result;
				// A non-empty account id takes precedence, and the resource is then ignored.
				// Without a parameter the list loads as for an empty account id and resource 0.
				if (Parameter != null && !Guid.Empty.Equals(Parameter.AccountId))
					result = await _opportunityRepository.GetOpportunityListForAccount(Parameter.AccountId, CurrentSortingControl.SelectedSortingOption.Key);
				else
					result = await _opportunityRepository.GetOpportunityListForPerson(Parameter?.Resource ?? 0, CurrentSortingControl.SelectedSortingOption.Key);

				// A null result keeps the previous rows, while an empty one clears them.
				if (result != null)
				{
					List.Clear();
					foreach (var opportunity in result)
					{
						// The second argument is true when the list belongs to an account.
						List.Add(new OpportunityCellModel(opportunity, Parameter != null && !Guid.Empty.Equals(Parameter.AccountId), true));
					}
				}
        	}
            catch (CalvetroAuthenticationException ex)
            {
                // Authentication errors go to their own handler; any other error shows its
                // message, and the rows stay as they were.
                await Utilities.HandleAuthenticationException(ex);
            }
        	catch (Exception e)
        	{
        		await Utilities.ShowErrorMessage(e.Message);
        	}

			// Runs after success and failure alike, so the loading and refresh indicators are
			// cleared either way.
			CheckNoDataFound(List.Count, "");
			IsLoading = false;
			IsRefreshing = false;
		}

		TitlebarViewModel _titlebar;
		public TitlebarViewModel Titlebar
		{
			get { return _titlebar; }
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

		bool _reserveSpaceForTitleBar;
		public bool ReserveSpaceForTitleBar
		{
			get { return _reserveSpaceForTitleBar; }
			set
			{
				if (_reserveSpaceForTitleBar == value)
				{
					return;
				}
				_reserveSpaceForTitleBar = value;
				OnPropertyChanged();
			}
		}

		SortingListViewModel<OpportunityStatus> _sortingControl;
		public SortingListViewModel<OpportunityStatus> SortingControl
		{
			get { return _sortingControl; }
			// Only this class can replace the sorting controls.
			private set
			{
				if (Equals(SortingControl, value))
				{
					return;
				}
				_sortingControl = value;
				OnPropertyChanged();
			}
		}

		SortingListViewModel<OpportunityStatus> _alternateSortingControl;
		public SortingListViewModel<OpportunityStatus> AlternateSortingControl
		{
			get { return _alternateSortingControl; }
			private set
			{
				if (Equals(AlternateSortingControl, value))
				{
					return;
				}
				_alternateSortingControl = value;
				OnPropertyChanged();
			}
		}

		SortingListViewModel<OpportunityStatus> _currentSortingControl;
		public SortingListViewModel<OpportunityStatus> CurrentSortingControl
		{
			get { return _currentSortingControl; }
			private set
			{
				if (Equals(CurrentSortingControl, value))
				{
					return;
				}
				_currentSortingControl = value;
				OnPropertyChanged();
			}
		}

		OpportunitiesMonitorItem _parameter;
        public OpportunitiesMonitorItem Parameter
		{
			get { return _parameter; }
			set
			{
				if (Equals(_parameter, value))
				{
					return;
				}
				_parameter = value;
				OnPropertyChanged();
			}
		}

		ObservableCollection<OpportunityCellModel> _list;
		public ObservableCollection<OpportunityCellModel> List
		{
			get { return _list; }
			set
			{
				if (Equals(_list, value))
				{
					return;
				}
				_list = value;
				OnPropertyChanged();
			}
		}

		bool _isRefreshing;
		public bool IsRefreshing
		{
			get { return _isRefreshing; }
			set
			{
				if (_isRefreshing == value)
				{
					return;
				}
				_isRefreshing = value;
				OnPropertyChanged();
			}
		}

		bool _alternateTitleBarVisible;
		public bool AlternateTitleBarVisible
		{
			get { return _alternateTitleBarVisible; }
			set
			{
				if (_alternateTitleBarVisible == value)
				{
					return;
				}
				_alternateTitleBarVisible = value;
				OnPropertyChanged();
			}
		}

		string _alternateSubTitle;
		public string AlternateSubTitle
		{
			get { return _alternateSubTitle; }
			set
			{
				// Ordinal comparison; setting the same text, or null twice, raises no change
				// notification.
				if (string.Equals(_alternateSubTitle, value, StringComparison.Ordinal))
				{
					return;
				}
				_alternateSubTitle = value;
				OnPropertyChanged();
			}
		}
	}
}
