/*
 * Drives a paged list of opportunity and sales-forecast entries grouped by month, in either a
 * current mode or a history mode chosen by the OpportunityParameter the screen receives. The
 * constructor builds the commands, a sorting control with two date options that uses this class as
 * its delegate, and two MessagingCenter subscriptions. OnInitialized needs Parameter set; it picks
 * the title, the analytics name and the Older link visibility, then selects the stored sort
 * option, and it does not start a load itself. SortingChanged, the refresh and next-page commands
 * and both messages call GetData, which reads SortingControl.SelectedSortingOption and
 * Parameter.IsHistory.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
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
using System.IO;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Implementing the sorting delegate lets SortingControl report a choice back through
    /// SortingChanged.
    /// </summary>
    public class OpportunitiesViewModel :
        BaseViewModel,
        IOpportunitiesViewModel,
        ISortingListViewDelegate<SortingOption>
    {
        /// <summary>
        /// False until OnInitialized finishes; SortingChanged uses it to skip analytics and
        /// persistence for calls that come in earlier.
        /// </summary>
        private bool _initialized;
        private readonly IOpportunityRepository _opportunityRepository;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Remembers the chosen sort option; OnInitialized reads it back and SortingChanged writes
        /// it after initialization.
        /// </summary>
        private readonly IOpportunitySettingsDataSource _crmSettingsDataSource;
        
        private CyveTix.App.Controls.ViewModels.TitlebarViewModel _titlebar;
        public CyveTix.App.Controls.ViewModels.TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value))
                {
                    return;
                }

                _titlebar = value;
                OnPropertyChanged(nameof(Titlebar));
            }
        }

        /// <summary>
        /// Created in the constructor with this instance as its delegate; GetData reads its
        /// SelectedSortingOption.Key on every load, so a selection has to exist before the first
        /// load.
        /// </summary>
        public SortingListViewModel<SortingOption> SortingControl { get; }

        public string OlderText => Translator.Translate("41767", "Older or without date"); //41767 = Older or without date

        /// <summary>
        /// True in current mode to show the link to older entries, and false on the history screen,
        /// which has no further Older link.
        /// </summary>
        private bool _olderVisible;
        public bool OlderVisible
        {
            get => _olderVisible;
            set
            {
                if (_olderVisible == value)
                {
                    return;
                }

                _olderVisible = value;
                OnPropertyChanged(nameof(OlderVisible));
            }
        }

        /// <summary>
        /// Has to be assigned before OnInitialized and before any load, since both read
        /// Parameter.IsHistory.
        /// </summary>
        private OpportunityParameter _parameter;
        public OpportunityParameter Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                OnPropertyChanged(nameof(Parameter));
            }
        }

        /// <summary>
        /// Each entry is one month group keyed by its GroupHeader text; GetData matches new items
        /// to groups by that text.
        /// </summary>
        private ObservableCollection<GroupingCollection<OpportunityCellModel>> _list;
        public ObservableCollection<GroupingCollection<OpportunityCellModel>> List
        {
            get => _list;
            set
            {
                if (Equals(List, value))
                {
                    return;
                }

                _list = value;
                OnPropertyChanged(nameof(List));
            }
        }

        /// <summary>
        /// Set when a page returns fewer than 20 items or a non-authentication load error occurs;
        /// while true, NextPageCommand does nothing.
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
                OnPropertyChanged(nameof(IsEndOfList));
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
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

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
                OnPropertyChanged(nameof(IsRetrievingNextPage));
            }
        }

        /// <summary>
        /// Each read calls SvgIconLoader.GetStream again with the runtime type of this view model.
        /// </summary>
        public Stream OverdueIcon => SvgIconLoader.GetStream(GetType(), OpportunityIcons.Overdue);

        public ICommand TapCommand { get; }

        /// <summary>
        /// Opportunity cells open by Id; any other cell opens as a sales forecast using
        /// RequestId.Value.
        /// </summary>
        private async void HandleTapCommand(OpportunityCellModel cell)
        {
            Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");

            if (cell.IsOpportunity)
            {
                await _navigationService.NavigateToEntity("Opportunity", cell.Id);
            } 
            else
            {
                await _navigationService.NavigateToEntity("SalesForecast", cell.RequestId.Value);
            }
        }

        public ICommand OlderCommand { get; }

        /// <summary>
        /// Opens a new instance of this screen in history mode instead of switching this one, so
        /// the current list stays as it was.
        /// </summary>
        private void HandleOlderCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "OlderTapped");

            _navigationService.NavigateTo(typeof(IOpportunitiesViewModel),
                                          new OpportunityParameter {  IsHistory = true });
        }

        public ICommand NextPageCommand { get; }

        /// <summary>
        /// Also checks IsRetrievingNextPage, so repeated triggers while a page is still loading do
        /// not start overlapping fetches.
        /// </summary>
        private void HandleNextPageCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "GetNextPage");

            if (!IsEndOfList && !IsRetrievingNextPage)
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

        public OpportunitiesViewModel(IOpportunityRepository opportunityRepository, 
                                      INavigationService navigationService,
                                      IOpportunitySettingsDataSource crmSettingsDataSource)
        {
            _opportunityRepository = opportunityRepository;
            _navigationService = navigationService;
            _crmSettingsDataSource = crmSettingsDataSource;

            // Starts with an empty subtitle; SortingChanged later fills it with the description of
            // the selected option.
            Titlebar = new CyveTix.App.Controls.ViewModels.TitlebarViewModel(Translator.Translate("34680", "Opportunities"), ""); 

            OlderCommand = new Command(HandleOlderCommand);
            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            TapCommand = new Command<OpportunityCellModel>(HandleTapCommand);

            // Only these two keys exist, and GetData checks Key against OpportunityFollowUpDate
            // and OpportunityCloseDate.
            var fields = new ObservableCollection<SortingListViewItem<SortingOption>>();
            SortingControl = new SortingListViewModel<SortingOption>(this, Translator.Translate("40248", "Order By")); //40248 = Order By
            fields.Add(new SortingListViewItem<SortingOption>
            {
                Key = SortingOption.OpportunityCloseDate,
                Description = Translator.Translate("50914", "Close Date") //50914 = Close Date
            });

            fields.Add(new SortingListViewItem<SortingOption>
            {
                Key = SortingOption.OpportunityFollowUpDate,
                Description = Translator.Translate("13098", "Follow Up Date")  // 13098 = Follow Up Date
            });

            SortingControl.SortingOptions = fields;

            SortingControl.Show();

            List = new ObservableCollection<GroupingCollection<OpportunityCellModel>>();

            // The same message names are unsubscribed in OnViewDestroyed; each message reloads
            // from the first page.
            MessagingCenter.Subscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh", sender =>
            {
                GetData(true, false);
            });

            MessagingCenter.Subscribe<IOpportunityCardViewModel>(this, "OpportunityFailed", sender =>
            {
                GetData(true, false);
            });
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

            // History mode replaces the title with OlderText, hides the Older link and reports
            // under a separate analytics screen name.
            if (Parameter.IsHistory)
            {
                AnalyticsScreenName = "OpportunityHistoryList";
                Titlebar.Title = OlderText;
                OlderVisible = false;
            }
            else
            {
                AnalyticsScreenName = "OpportunityList";
                OlderVisible = true;
            }

            // A stored None is replaced by CloseDate and saved, so the lookup below can match one
            // of the two items.
            if (_crmSettingsDataSource.OpportunitiesSortingOption == SortingOption.None)
            {
                _crmSettingsDataSource.OpportunitiesSortingOption = SortingOption.OpportunityCloseDate;
            }

            // Matches the stored key against the two items built in the constructor;
            // FirstOrDefault gives null if neither matches.
            SortingControl.SelectedSortingOption = SortingControl.SortingOptions.FirstOrDefault
                (f => f.Key == _crmSettingsDataSource.OpportunitiesSortingOption);

            _initialized = true;
        }

        /// <summary>
        /// Every call sets the subtitle and reloads from the first page; only after initialization
        /// does it also send analytics and save the key as the new stored choice.
        /// </summary>
        public void SortingChanged(SortingListViewItem<SortingOption> option)
        {
            if (_initialized)
            {
                Analytics.SendEvent(AnalyticsScreenName, "SortingChanged", option.Key.ToString(), 0);
                _crmSettingsDataSource.OpportunitiesSortingOption = option.Key;
            }

            Titlebar?.SetSubTitle(option.Description);
            GetData(false, false);
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();

            _opportunityRepository.Cancel();
        }

        /// <summary>
        /// Raises exactly one busy flag: refreshing sets IsRefreshing, a next page sets
        /// IsRetrievingNextPage, and otherwise IsLoading. Parameter.IsHistory selects the history
        /// calls or the list calls. A next page adds to the existing groups, while a first-page
        /// load clears List only after its request returns.
        /// </summary>
        private async void GetData(bool refreshing, bool isNext)
        {
            // Cleared before each request, so a new load can page again after an earlier end or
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

                // Follow-up sorting maps to "FollowUpDate"; any other selection uses
                // "PlannedEndDate".
                var orderBy = "PlannedEndDate";
                if (SortingControl.SelectedSortingOption.Key == SortingOption.OpportunityFollowUpDate)
                {
                    orderBy = "FollowUpDate";
                }

                List<OpportunityListItem> opportunities;
                if (isNext)
                {
                    Analytics.SendEvent(AnalyticsScreenName, "GetNextPage");
                    
                    IsRetrievingNextPage = true;

                    if (Parameter.IsHistory)
                    {
                        opportunities = await _opportunityRepository.GetNextOpportunityHistory(orderBy);
                    }
                    else
                    {
                        opportunities = await _opportunityRepository.GetNextOpportunityList(orderBy);
                    }

                    // Not reached if the request throws; the flag is then cleared after the catch.
                    IsRetrievingNextPage = false;
                }
                else
                {
                    if (Parameter.IsHistory)
                    {
                        opportunities = await _opportunityRepository.GetOpportunityHistory(orderBy);
                    }
                    else
                    {
                        opportunities = await _opportunityRepository.GetOpportunityList(orderBy);
                    }

                    // Reached only after a successful request, so a failed reload keeps the
                    // previous rows.
                    List.Clear();
                }

                if (opportunities != null)
                {
                    // For example, 7 items mark the end, while a full page of 20 leaves paging
                    // open.
                    IsEndOfList = opportunities.Count < 20;

                    foreach (var item in opportunities)
                    {
                        // Groups on the same date that drives the sort; a missing date becomes
                        // DateTime.MinValue, which selects the no-date header.
                        var rawDate = item.EndDate.HasValue ? item.EndDate.Value : DateTime.MinValue;
                        if (SortingControl.SelectedSortingOption.Key == SortingOption.OpportunityFollowUpDate)
                        {
                            rawDate = item.FollowUpDate.HasValue ? item.FollowUpDate.Value : DateTime.MinValue;
                        }

                        // The "MMMM yyyy" format gives the full month name and four-digit year in
                        // the current culture, so all days of one month share a header.
                        var currentGroupName = rawDate == DateTime.MinValue ?
                                                    Translator.TranslateToDo("No Date") :
                                                    rawDate.ToString("MMMM yyyy");
                        // Scans the groups in order, so an item from a later page joins the
                        // existing group for its month, and groups keep the order in which they
                        // were first created.
                        var group = List.Where(e => e.GroupHeader.Equals(currentGroupName)).FirstOrDefault();
                        if (group is null)
                        {
                            group = new GroupingCollection<OpportunityCellModel>(currentGroupName); //does not need to be translated. We do the translations above
                            List.Add(group);
                        }

                        // The third argument is true only while the list is sorted by close date.
                        group.Add(new OpportunityCellModel
                                        (item, 
                                         false, 
                                         SortingControl.SelectedSortingOption.Key == SortingOption.OpportunityCloseDate));
                    }
                }
            }
            catch (CalvetroAuthenticationException err)
            {
                // Authentication errors go to their own handler and leave IsEndOfList as it was,
                // unlike other errors.
                await Utilities.HandleAuthenticationException(err);
            }
            catch (Exception err)
            {
                // Other errors stop paging and show their message; a new first-page load or
                // refresh clears the flag again.
                IsEndOfList = true;
                await Utilities.ShowErrorMessage(err.Message);
            }

            // Counts groups, not items, so any single item counts as data found.
            CheckNoDataFound(List.Count, "", false);
            
            // All three flags are cleared whichever one was raised, including after either catch
            // block.
            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
        }
    }
}
