/*
 * Loads and shows the opportunities of an account or a person, narrowed by one status choice. The
 * constructor builds the status filter into _filterData and hands ApplyFilter to the filter
 * control as its callback. OnInitialized decides whether the title bar takes space and then starts
 * the first load. GetData is the single loader; it is called on start, on a filter change, on pull
 * to refresh and on the two messages subscribed in the constructor, and every call reads the
 * current status from _filterData. OnViewDestroyed removes both message subscriptions again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using Calvetro.Synergy.Cells.CellModels;
using Calvetro.Synergy.Constants;
using Calvetro.Synergy.Models;
using Calvetro.Synergy.Repositories;
using Xamarin.Forms;
using OpportunityStatus = Calvetro.Synergy.Helpers.Enums.OpportunityStatus;

namespace Calvetro.Synergy.ViewModels
{
    /// <summary>
    /// Lists the opportunities of one account or one person, filtered by status through a single
    /// filter that starts on Open.
    /// </summary>
    public class OpportunityWonLostViewModel : BaseViewModel, IOpportunityWonLostViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IOpportunityRepository _opportunityRepository;

        /// <summary>
        /// The current filter state, replaced by whatever the filter control passes to ApplyFilter;
        /// GetData reads its first filter as the status to load.
        /// </summary>
        private FilterData _filterData;

        /// <summary>
        /// Set to true only after OnInitialized has started the first load.
        /// </summary>
        private bool _initialized;

        #region Properties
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
                OnPropertyChanged();
            }
        }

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
                OnPropertyChanged();
            }
        }

        private bool _reserveSpaceForTitleBar;
        public bool ReserveSpaceForTitleBar
        {
            get
            {
                return _reserveSpaceForTitleBar;
            }

            set
            {
                if (_reserveSpaceForTitleBar == value)
                {
                    return;
                }

                _reserveSpaceForTitleBar = value;
                // Raised with a cached event-args instance from ObservedPropertyArgsCache instead
                // of the caller's name; IsRefreshing does the same.
                OnPropertyChanged(ObservedPropertyArgsCache.ReserveSpaceForTitleBar);
            }
        }

        private OpportunitiesMonitorItem _parameter;
        public OpportunitiesMonitorItem Parameter
        {
            get
            {
                return _parameter;
            }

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

        private ObservableCollection<OpportunityCellModel> _list;
        public ObservableCollection<OpportunityCellModel> List
        {
            get
            {
                return _list;
            }

            set
            {
                if (Equals(List, value))
                {
                    return;
                }

                _list = value;
                OnPropertyChanged();
            }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }

            set
            {
                if (_isRefreshing == value)
                {
                    return;
                }

                _isRefreshing = value;
                OnPropertyChanged(ObservedPropertyArgsCache.IsRefreshing);
            }
        }
        #endregion

        #region Constructor
        public OpportunityWonLostViewModel(INavigationService navigationService, IOpportunityRepository opportunityRepository)
        {
            _navigationService = navigationService;
            _opportunityRepository = opportunityRepository;

            Titlebar = new TitlebarViewModel(Translator.Translate("34680", "Opportunities"), true);

            AnalyticsScreenName = "OtherOpportunityList";

            RefreshCommand = new Command(HandleRefreshCommand);
            TapCommand = new Command<OpportunityCellModel>(HandleTapCommand);
            List = new ObservableCollection<OpportunityCellModel>();
            // Edits and failed opportunities trigger an immediate refresh, unlike the request
            // list, which waits until it appears again.
            MessagingCenter.Subscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh", sender =>
            {
                // Passing true makes GetData show the pull indicator while the list is reloaded.
                GetData(true);
            });

            MessagingCenter.Subscribe<IOpportunityCardViewModel>(this, "OpportunityFailed", sender =>
            {
                GetData(true);
            });

            // The control is only usable after Init below, which needs _filterData to be fully
            // built first.
            Filter = new FilterControlViewModel(_navigationService);
            _filterData = new FilterData();
            // With sorting and summary off, the status choice is the only setting the filter
            // control offers.
            _filterData.HasSorting = false;
            _filterData.HasSummary = false;
            // GetData and ApplyFilter read Filters.First(), so this status filter must stay the
            // first entry in the list.
            _filterData.Filters.Add(new Filter()
            {
                Identifier = "Status",
                Icon = SvgIconLoader.GetStream(typeof(SynergyIcons), SynergyIcons.Opportunity),
                Caption = Translator.Translate("4332", "Status"),
                SelectedOption = (int)OpportunityStatus.Open,
                Options = new System.Collections.Generic.Dictionary<int, string>()
                {
                    { (int)OpportunityStatus.Open, Translator.Translate("21257", "Open") },
                    { (int)OpportunityStatus.Won, Translator.Translate("34947", "Won") },
                    { (int)OpportunityStatus.Lost, Translator.Translate("34948", "Lost") }
                }
            });

            // ApplyFilter is called back each time the user confirms a filter choice.
            Filter.Init(_filterData, ApplyFilter);
        }
        #endregion

        #region Event handlers
        public ICommand TapCommand { get; }
        /// <summary>
        /// cell.RequestId.Value is read when the cell is not an opportunity, so such cells need a
        /// request id.
        /// </summary>
        private async void HandleTapCommand(OpportunityCellModel cell)
        {
            Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");

            if (cell.IsOpportunity)
            {
                // Opportunities are opened by their nullable int id, while requests below are
                // opened by Guid.
                await _navigationService.NavigateToEntity<int?>("Opportunity", cell.Id);
            }
            else
            {
                await _navigationService.NavigateToEntity<System.Guid>("Request", cell.RequestId.Value);
            }
        }

        public ICommand RefreshCommand { get; }
        private void HandleRefreshCommand()
        {
            // Pull to refresh reloads with the current status; it does not reset the filter.
            GetData(true);
        }

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();
            // Both subscriptions from the constructor are removed here, so a destroyed view no
            // longer reloads.
            MessagingCenter.Unsubscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh");
            MessagingCenter.Unsubscribe<IOpportunityCardViewModel>(this, "OpportunityFailed");
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            #region Objects initilization that depend on parameters

            // The list has an owner when an account id or a nonzero resource is set; on tablets
            // the title bar is hidden only when an owner is known.
            var hasOwner = Parameter != null && (!Guid.Empty.Equals(Parameter.AccountId) || Parameter.Resource != 0);
            // This reduces to phone or no owner. For example, a phone always reserves space, a
            // tablet with an AccountId set does not, and a tablet with no Parameter does.
            var reserveSpaceForTitleBar = Device.Idiom == TargetIdiom.Phone || (Device.Idiom != TargetIdiom.Phone && !hasOwner);
            ReserveSpaceForTitleBar = reserveSpaceForTitleBar;
            // The second argument is passed as true on every call made here.
            Titlebar?.ShowHide(reserveSpaceForTitleBar, true);
            #endregion
            #region Data calls
            // False keeps the pull indicator off for the first load; GetData clears IsLoading when
            // it ends.
            GetData(false);
            #endregion
            _initialized = true;
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            // Cancels the repository's pending request so a cancelled load stops waiting on the
            // server.
            _opportunityRepository.Cancel();
        }
        #endregion

        #region Business functions
        private void ApplyFilter(FilterData filterData)
        {
            // Stored before GetData is called, so the load uses the newly chosen status.
            _filterData = filterData;
            // The selected status is sent as its integer value.
            Analytics.SendEvent(AnalyticsScreenName, "SortingChanged", _filterData.Filters.First().SelectedOption.ToString());

            // GetData is async void, so this returns at its first await and the header below is
            // updated while the load is still running.
            GetData(false);
            Filter?.UpdateHeader(_filterData);
        }

        /// <summary>
        /// Failed calls are handled in place, and the loading and refresh flags are still reset
        /// afterwards.
        /// </summary>
        private async void GetData(bool refreshing)
        {
            try
            {
                if (refreshing)
                {
                    IsRefreshing = true;
                }

                // SelectedOption holds the integer key of the options dictionary, so casting it
                // back gives Open, Won or Lost.
                var status = (OpportunityStatus)_filterData.Filters.First().SelectedOption;

                // The account takes precedence: the person's list is loaded only when AccountId is
                // Guid.Empty. Without a parameter it loads as for Guid.Empty and resource 0.
                var result = Parameter != null && !Parameter.AccountId.Equals(Guid.Empty) ?
                                await _opportunityRepository.GetOpportunityListForAccount(Parameter.AccountId, status) :
                                await _opportunityRepository.GetOpportunityListForPerson(Parameter?.Resource ?? 0, status);

                // A null result leaves the current list unchanged; any other result replaces the
                // list entirely.
                if (result != null)
                {
                    List.Clear();

                    foreach (var item in result)
                    {
                        // The second argument is the same account check as the one that chose the
                        // repository call, so it is true exactly when the list was loaded for an
                        // account.
                        List.Add(new OpportunityCellModel(item, Parameter != null && !Parameter.AccountId.Equals(Guid.Empty), true));
                    }
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // Runs after a failure too; a failed load keeps the previous items, so their count
            // still decides whether the no-data state is shown.
            CheckNoDataFound(List.Count, "");
            IsLoading = false;
            // Both flags are cleared on every path, so a failed refresh does not leave the pull
            // indicator spinning.
            IsRefreshing = false;
        }
        #endregion
    }
}
