/*
 * Shows sick leave absence items as a paged list grouped by the year of each item's start date,
 * with pull-to-refresh, load-on-scroll, tap to open an item and a button to start a new request.
 * The constructor reads the SickRequestType and ViewHourDay settings: the first decides whether
 * data is loaded and adding is possible, the second whether durations show as hours or days. The
 * initial load, a refresh and a next-page fetch all go through GetDataAsync, which sets the busy
 * flags and chooses whether the list or a message is visible. A WorkflowRefresh message marks the
 * list as stale, and it is reloaded the next time the view appears; the subscription is removed
 * when the view is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers.Collections;
using CyveTix.Synergy.Interfaces;
using TorveDor.Absence.Cells.CellModels;
using TorveDor.Absence.Constants;
using TorveDor.Absence.Models;
using TorveDor.Absence.Repositories;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;

namespace TorveDor.Absence.ViewModels
{
    public class SickLeaveListViewModel : BaseViewModel, ISickLeaveListViewModel
    {
        #region Fields

        /// <summary>
        /// Stops HandleAddCommand from running again while a new card is being loaded or opened.
        /// </summary>
        private bool _isDoingAction;
        private readonly ISickLeaveRepository _sickLeaveRepository;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Stays null when the SickRequestType setting is missing or empty; then no data is loaded
        /// and the add command does nothing.
        /// </summary>
        private int? _sickLeaveRequestType;
        /// <summary>
        /// Taken from the ViewHourDay setting; chooses the Hours or Days group subheader and is
        /// passed to every cell model.
        /// </summary>
        private bool _durationIsInHours;
        /// <summary>
        /// Set by the WorkflowRefresh message and read and cleared in OnViewIsAppearing.
        /// </summary>
        private bool _needsRefresh;

        #endregion

        #region Public properties

        public RoundButtonViewModel AddButton
        {
            get => _addButton;
            set
            {
                if (Equals(_addButton, value)) return;

                _addButton = value;

                OnPropertyChanged(nameof(AddButton));
            }
        }

        #region List Items

        /// <summary>
        /// A public field set once in the constructor, so changing it raises no property change
        /// notification.
        /// </summary>
        public Stream SickLeaveIcon;

        /// <summary>
        /// Each group is headed by a year string, and groups are added in the order their years
        /// first appear in the repository results.
        /// </summary>
        public ObservableCollection<GroupingCollection<SickLeaveListCellModel>> SickLeaveList
        {
            get => _sickLeaveListCollection;
            set
            {
                if (Equals(SickLeaveList, value)) return;
                _sickLeaveListCollection = value;

                OnPropertyChanged(nameof(SickLeaveList));
            }
        }

        public bool IsRetrievingNextPage
        {
            get => _isRetrievingNextPage;
            set
            {
                if (_isRetrievingNextPage == value) return;
                _isRetrievingNextPage = value;
                OnPropertyChanged(nameof(IsRetrievingNextPage));
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value) return;
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public bool IsEndOfList
        {
            get => _isEndOfList;
            set
            {
                if (_isEndOfList == value) return;
                _isEndOfList = value;
                OnPropertyChanged(nameof(IsEndOfList));
            }
        }

        public bool MessageVisible
        {
            get => _messageVisible;
            set
            {
                if (_messageVisible == value) return;
                _messageVisible = value;
                OnPropertyChanged(nameof(MessageVisible));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal)) return;
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public bool ListVisible
        {
            get => _listVisible;
            set
            {
                if (_listVisible == value) return;
                _listVisible = value;
                OnPropertyChanged(nameof(ListVisible));
            }
        }

        public string BalanceText
        {
            get => _balanceText;
            set
            {
                if (string.Equals(_balanceText, value, StringComparison.Ordinal)) return;
                _balanceText = value;
                OnPropertyChanged(nameof(BalanceText));
            }
        }

        public Color StatusColor
        {
            get => _statusColor;
            set
            {
                if (_statusColor == value) return;
                _statusColor = value;
                OnPropertyChanged(nameof(StatusColor));
            }
        }

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value)) return;

                _titlebar = value;

                OnPropertyChanged(nameof(Titlebar));
            }
        }

        #region Commands

        public ICommand NextPageCommand
        {
            get => _nextPageCommand;
            set
            {
                if (Equals(_nextPageCommand, value)) return;
                
                _nextPageCommand = value;
                
                OnPropertyChanged(nameof(NextPageCommand));
            }
        }

        /// <summary>
        /// Skips the call while a page is being fetched or after a short page ended the list, so
        /// repeated scroll triggers do not start overlapping fetches.
        /// </summary>
        async void HandleNextPageCommand()
        {
            if (IsEndOfList || IsRetrievingNextPage) return;
            await GetDataAsync(true, false);
        }

        public ICommand RefreshCommand
        {
            get => _refreshCommand;
            set
            {
                if (Equals(_refreshCommand, value)) return;
                
                _refreshCommand = value;
                
                OnPropertyChanged(nameof(RefreshCommand));
            }
        }

        async void HandleRefreshCommand()
        {
            // Clears the list and reloads the first page, showing the refresh indicator instead of
            // the full loading indicator.
            await GetDataAsync(false, true);
        }

        public ICommand TapCommand
        {
            get => _tapCommand;
            set
            {
                if (Equals(_tapCommand, value)) return;
                
                _tapCommand = value;
                
                OnPropertyChanged(nameof(TapCommand));
            }
        }

        async void HandleTapCommand(SickLeaveListCellModel cell)
        {
            // The tapped flag lets only one tap navigate at a time; later taps are dropped until
            // the navigation finishes.
            if (cell == null || _itemTapped) return;
            _itemTapped = true;

            cell.IsDoingAction = true;
            Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");
            
            try
            {
                // Any navigation error is swallowed so that the busy state below is always reset.
                await _navigationService.NavigateToEntity("SickLeave", cell.RequestId);
            }
            catch
            {
                // ignored
            }

            cell.IsDoingAction = false;
            _itemTapped = false;
        }
        
        public ICommand AddCommand
        {
            get => _addCommand;
            set
            {
                if (Equals(_addCommand, value)) return;
                
                _addCommand = value;
                
                OnPropertyChanged(nameof(AddCommand));
            }
        }

        async void HandleAddCommand()
        {
            if (_isDoingAction) return;
            // Without a configured request type there is nothing to pre-fill, so the command does
            // nothing; OnInitialized also hides the button in that case.
            if (!_sickLeaveRequestType.HasValue) return;
            
            _isDoingAction = true;
            AddButton.IsDoingAction = true;

            var requestLoader = IoC.Container.Resolve<IEntityLoader<Guid>>("SickLeave");
            
            // The new request card is pre-filled with a RequestType property holding the
            // configured type.
            var reqType = new Request.Models.RequestProperty<int?>
            {
                Value = _sickLeaveRequestType.Value,
                Name = "RequestType"
            };
            
            try
            {
                var reqTypes = new List<object> { reqType };
                // The result is a pair: Item1 is the navigation target and Item2 is wrapped with
                // CardMode.Edit as the navigation parameter. A null result means no navigation
                // takes place.
                var request = await requestLoader.LoadNewEntityCard(reqTypes, "SickLeave");

                if (request != null)
                {
                    var navAddData = new RequestNavigationParameter(request.Item2, CardMode.Edit);
                    await _navigationService.NavigateTo(request.Item1, navAddData);
                }
            }
            catch (CalvetroAuthenticationException authEx)
            {
                // Authentication failures get their own handler; every other exception goes to the
                // general handler below.
                await Utilities.HandleAuthenticationException(authEx);
            }
            catch (Exception exception)
            {
                await Utilities.HandleException(exception);
            }

            // Runs after success or after a handled exception, so the add button is always enabled
            // again.
            _isDoingAction = false;
            AddButton.IsDoingAction = false;
        }

        #endregion

        #endregion

        #endregion

        #region Constructors

        public SickLeaveListViewModel(ISickLeaveRepository sickLeaveRepository, INavigationService navigationService, 
            IApplicationInfo applicationInfo)
        {
            SickLeaveIcon = SvgIconLoader.GetStream(typeof(AbsenceIcons), AbsenceIcons.SickLeave);
            _sickLeaveRepository = sickLeaveRepository;
            _navigationService = navigationService;
            SickLeaveList = new ObservableCollection<GroupingCollection<SickLeaveListCellModel>>();
            
            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            TapCommand = new Command<SickLeaveListCellModel>(HandleTapCommand);

            var srtSetting = applicationInfo.SynergySettings["SickRequestType"];
            // A null or empty setting value leaves the type null; otherwise its text is parsed as
            // an int, so "12" gives 12.
            if (!string.IsNullOrEmpty(srtSetting?.Value?.ToString())) _sickLeaveRequestType = int.Parse(applicationInfo.SynergySettings["SickRequestType"].Value.ToString());

            // Applied only when the setting exists; its Value is cast straight to bool.
            if (applicationInfo.SynergySettings["ViewHourDay"] != null) _durationIsInHours = (bool)applicationInfo.SynergySettings["ViewHourDay"].Value;
            AnalyticsScreenName = "SickLeaveList";

            AddCommand = new Command(HandleAddCommand);
            AddButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus), true, false, -1)
            {
                Command = AddCommand,
            };
            
            // When any request view model sends WorkflowRefresh, the list is only marked stale,
            // and the reload waits until the view appears again.
            MessagingCenter.Subscribe<BaseRequestViewModel>(this, "WorkflowRefresh", sender => _needsRefresh = true);
            Titlebar = new TitlebarViewModel(Translator.Translate("37718", "Sick Leave"), false, true);

        }
        
        #endregion

        #region Life cycle handlers

        protected override async void OnInitialized()
        {
            base.OnInitialized();
            // With a request type, the add button is shown and the list stays hidden until the
            // first load decides visibility. Without one, the loading state ends and an
            // explanatory message is shown, and no data is requested.
            if (_sickLeaveRequestType.HasValue)
            {
                AddButton.IsVisible = true;
                ListVisible = false;
                await GetDataAsync(false, false);
            }
            else
            {
                AddButton.IsVisible = false;
                MessageVisible = true;
                ListVisible = false;
                IsLoading = false;
                Message = Translator.Translate("41644", "No default time off request type has been specified.");
            }
        }

        protected override async void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            // A normal reappearance keeps the current list and paging position; a reload happens
            // only after a WorkflowRefresh.
            if (!_needsRefresh) return;

            await GetDataAsync(false, true);
            // The flag is cleared only after the awaited reload has finished.
            _needsRefresh = false;
        }

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();
            
            // Matches the constructor's subscription, so the messaging center no longer calls back
            // into this instance.
            MessagingCenter.Unsubscribe<BaseRequestViewModel>(this, "WorkflowRefresh");
        }
        
        #endregion

        #region Fields

        RoundButtonViewModel _addButton;
        
        ObservableCollection<GroupingCollection<SickLeaveListCellModel>> _sickLeaveListCollection;
        bool _isRetrievingNextPage;
        bool _isRefreshing;
        bool _isEndOfList;
        bool _messageVisible;
        string _message;
        bool _listVisible;
        string _balanceText;
        Color _statusColor;
        
        TitlebarViewModel _titlebar;
        
        ICommand _nextPageCommand;
        ICommand _refreshCommand;
        ICommand _tapCommand;
        ICommand _addCommand;
        #endregion
        
        #region Private methods
        
        /// <summary>
        /// isNext fetches the repository's next page and appends it; otherwise the list is cleared
        /// and the first page is fetched. The calls used are (false,false) for the initial load,
        /// (false,true) for a refresh and (true,false) for the next page.
        /// </summary>
        async Task GetDataAsync(bool isNext, bool isRefresh)
        {
            // Reset at the start so that the page size or an error sets it again for this fetch.
            IsEndOfList = false;

            try
            {
                IsRefreshing = isRefresh;
                // The full loading indicator is on only for the initial load; for example,
                // (true,false) gives false here.
                IsLoading = !isRefresh && !isNext;

                List<AbsenceItem> requestList;
                if (isNext)
                {
                    Analytics.SendEvent(AnalyticsScreenName, "GetNextPage");
                    
                    IsRetrievingNextPage = true;
                    requestList = await _sickLeaveRepository.GetNextSickLeaveList();
                }
                else
                {
                    // Cleared before the await, so the list is empty while the first page is being
                    // fetched.
                    SickLeaveList.Clear();
                    requestList = await _sickLeaveRepository.GetSickLeaveList();
                }

                if (requestList != null)
                {
                    // A page with fewer than 20 items ends the list. A full page of 20 leaves it
                    // open, so the next scroll fetches again, and an empty page then gives 0 < 20
                    // and ends it.
                    IsEndOfList = requestList.Count < 20;
                    foreach (var requestItem in requestList)
                    {
                        // Items without a start date have no year to group by and are left out.
                        if (!requestItem.StartDate.HasValue) continue;
                        
                        var year = requestItem.StartDate.Value.Year.ToString();
                        // Linear search through the existing groups for a header equal to this
                        // item's start year.
                        var groupItem = SickLeaveList
                            .Where(e => e.GroupHeader.Equals(year))
                            .FirstOrDefault();

                        if (groupItem == null)
                        {
                            groupItem = new GroupingCollection<SickLeaveListCellModel>(year);
                            // Every group gets the same uppercased subheader, chosen by the
                            // hours-or-days setting.
                            groupItem.GroupSubHeader = (_durationIsInHours) ? Translator.Translate("1723", "Hours").ToUpperInvariant() : Translator.Translate("1722", "Days").ToUpperInvariant();
                            SickLeaveList.Add(groupItem);
                        }

                        groupItem.Add(new SickLeaveListCellModel(requestItem, _durationIsInHours));
                    }
                }
            }
            catch (CalvetroAuthenticationException authEx)
            {
                // After a failure, further next-page requests are blocked until a refresh or the
                // initial load resets the flag.
                IsEndOfList = true;
                await Utilities.HandleAuthenticationException(authEx);
            }
            catch (Exception exception)
            {
                IsEndOfList = true;
                
                await Utilities.HandleException(exception);
            }

            // Visibility depends only on whether any group exists after this pass, errors
            // included, so a failed first load shows "No data found".
            ListVisible = SickLeaveList.Any();
            MessageVisible = !ListVisible;
            
            if (!ListVisible)
            {
                MessageVisible = true;
                Message = Translator.Translate("6450", "No data found.");
            }
            
            // All three busy indicators are cleared at the end, whichever path ran.
            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
        }
        #endregion
    }
}
