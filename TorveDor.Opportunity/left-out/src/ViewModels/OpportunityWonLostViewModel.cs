/*
 * Lists the opportunities of one account or one person, filtered by status, and opens the tapped
 * opportunity or request. The constructor builds the title bar, the commands, the list and a
 * single Status filter set to Open, and subscribes to two messages that reload the list;
 * OnViewDestroyed removes both subscriptions. OnInitialized needs Parameter set; it chooses the
 * title bar layout and subtitle and starts the first load. Later loads come from filter changes
 * through ApplyFilter, from pull to refresh and from the messages, and each goes through GetData,
 * which takes the status from the first filter and replaces List with the repository's result.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using TorveDor.Opportunity.Cells.CellModels;
using TorveDor.Opportunity.Constants;
using TorveDor.Opportunity.Helpers.Enums;
using TorveDor.Opportunity.Models;
using TorveDor.Opportunity.Repositories;
using Xamarin.Forms;

namespace TorveDor.Opportunity.ViewModels
{
    public class OpportunityWonLostViewModel : BaseViewModel, IOpportunityWonLostViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IOpportunityRepository _opportunityRepository;
        /// <summary>
        /// GetData and ApplyFilter read the status from the first entry of Filters, so the Status
        /// filter has to stay first.
        /// </summary>
        private FilterData _filterData;
        private bool _initialized;
        private FilterControlViewModel _filter;
        private TitlebarViewModel _titlebar;
        private bool _reserveSpaceForTitleBar;
        private OpportunitiesMonitorItem _parameter;
        private ObservableCollection<OpportunityCellModel> _list;
        private bool _isRefreshing;
        
        public FilterControlViewModel Filter { get => _filter; set { if (Equals(_filter, value)) return; _filter = value; OnPropertyChanged(); } }
        public TitlebarViewModel Titlebar { get => _titlebar; set { if (Equals(_titlebar, value)) return; _titlebar = value; OnPropertyChanged(); } }
        public bool ReserveSpaceForTitleBar { get => _reserveSpaceForTitleBar; set { if (_reserveSpaceForTitleBar == value) return; _reserveSpaceForTitleBar = value; OnPropertyChanged(); } }
        public OpportunitiesMonitorItem Parameter { get => _parameter; set { if (Equals(_parameter, value)) return; _parameter = value; OnPropertyChanged(); } }
        public ObservableCollection<OpportunityCellModel> List { get => _list; set { if (Equals(_list, value)) return; _list = value; OnPropertyChanged(); } }
        public bool IsRefreshing  { get => _isRefreshing; set { if (_isRefreshing == value) return; _isRefreshing = value; OnPropertyChanged(); } }
        
        public OpportunityWonLostViewModel(INavigationService navigationService, IOpportunityRepository opportunityRepository)
        {
            _navigationService = navigationService;
            _opportunityRepository = opportunityRepository;
            Titlebar = new TitlebarViewModel(Translator.Translate("34680","Opportunities"), true, false);
            AnalyticsScreenName = "OtherOpportunityList";
            
            RefreshCommand = new Command(HandleRefreshCommand);
            TapCommand = new Command<OpportunityCellModel>(HandleTapCommand);

            List = new ObservableCollection<OpportunityCellModel>();
            
            // A message from any sender of the subscribed type reloads the list with the refresh
            // indicator shown.
            MessagingCenter.Subscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh", sender =>
            {
                GetData(true);
            });
            
            MessagingCenter.Subscribe<IOpportunityCardViewModel>(this, "OpportunityFailed", sender =>
            {
                GetData(true);
            });

            // filter
            Filter = new FilterControlViewModel(_navigationService);
            // Sorting and summary are off, so the Status filter added below is the only one the
            // control offers.
            _filterData = new FilterData {HasSorting = false, HasSummary = false};
            // Open is preselected, so the first load in OnInitialized shows open opportunities.
            _filterData.Filters.Add(new Filter
            {
                Identifier = "Status",
                Icon = SvgIconLoader.GetStream(typeof(OpportunityIcons), OpportunityIcons.Opportunity),
                Caption = Translator.Translate("4332", "Status"),
                SelectedOption = (int)OpportunityStatus.Open,
                Options = new System.Collections.Generic.Dictionary<int, string>
                {
                    {(int)OpportunityStatus.Open, Translator.Translate("21257", "Open")},
                    {(int)OpportunityStatus.Won, Translator.Translate("34947", "Won")},
                    {(int)OpportunityStatus.Lost, Translator.Translate("34948", "Lost")}
                }
            });

            // The filter control calls ApplyFilter with the new filter data when the user changes
            // it.
            Filter.Init(_filterData, ApplyFilter);
        }

        public ICommand TapCommand { get; }

        private async void HandleTapCommand(OpportunityCellModel cell)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

            // Cells that are not opportunities open as requests; RequestId.Value throws
            // InvalidOperationException when RequestId is null.
            if (cell.IsOpportunity)
            {
                await _navigationService.NavigateToEntity("Opportunity", cell.Id);
            }
            else
            {
                await _navigationService.NavigateToEntity("Request", cell.RequestId.Value);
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

            // The type arguments and message names match the subscriptions made in the
            // constructor; a mismatch would leave those subscriptions in place.
            MessagingCenter.Unsubscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh");
            MessagingCenter.Unsubscribe<IOpportunityCardViewModel>(this, "OpportunityFailed");
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // reserveSpace is true when Parameter names an account (non-empty AccountId) or a
            // person (non-zero Resource). A phone always reserves space for the title bar. Other
            // idioms reserve it only when reserveSpace is false, so a tablet opened for an account
            // hides the title bar.
            var reserveSpace = Parameter != null && (!Parameter.AccountId.Equals(Guid.Empty) || Parameter.Resource != 0);
            ReserveSpaceForTitleBar = Device.Idiom == TargetIdiom.Phone || (Device.Idiom != TargetIdiom.Phone && !reserveSpace);

            Titlebar?.ShowHide(ReserveSpaceForTitleBar, true);

            // The account name wins over the person name; with neither key the subtitle is left as
            // it is.
            if (Parameter.Parameters.ContainsKey(MonitorParameters.AccountName))
            {
                Titlebar?.SetSubTitle(Parameter.Parameters[MonitorParameters.AccountName].ToString());
            }
            else if (Parameter.Parameters.ContainsKey(MonitorParameters.PersonName))
            {
                Titlebar?.SetSubTitle(Parameter.Parameters[MonitorParameters.PersonName].ToString());
            }
            
            GetData(false);
            _initialized = true;
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();

            _opportunityRepository.Cancel();
        }

        private void ApplyFilter(FilterData filterData)
        {
            _filterData = filterData;
            
            // The analytics event carries the selected option as its integer value.
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SortingChanged", _filterData.Filters.First().SelectedOption.ToString());
            
            GetData(false);
            Filter?.UpdateHeader(_filterData);
        }
        
        private async void GetData(bool refreshing)
        {
            try
            {
                if (refreshing) IsRefreshing = true;
                
                var opportunityStatus = (OpportunityStatus) _filterData.Filters.First().SelectedOption;
                
                // An empty AccountId means the list is for the person given by Resource; any other
                // AccountId loads that account's list.
                var opportunities = Parameter.AccountId.Equals(Guid.Empty) ? 
                    await _opportunityRepository.GetOpportunityListForPerson(Parameter.Resource, opportunityStatus) :
                    await _opportunityRepository.GetOpportunityListForAccount(Parameter.AccountId, opportunityStatus);  
                              
                // A null result leaves the previous rows in place, while an empty result clears
                // them.
                if (opportunities != null)
                {
                    List.Clear();
                    foreach (var item in opportunities)
                    {
                        // The second argument is true when the list belongs to an account.
                        List.Add(new OpportunityCellModel(item, !Parameter.AccountId.Equals(Guid.Empty), true));
                    }
                }
            }
            catch (Exception exception)
            {
                // After an error List keeps its previous rows, and the steps below still run.
                await Utilities.HandleException(exception);
            }
            
            // Runs after success and failure alike, so both the loading and the refresh indicators
            // are cleared either way.
            CheckNoDataFound(List.Count);
            
            IsLoading = false;
            IsRefreshing = false;
        }
    }
}
