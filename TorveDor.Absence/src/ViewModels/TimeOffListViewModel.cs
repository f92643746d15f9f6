/*
 * Drives a time-off list screen: it loads time-off requests from ITimeOffRepository in pages,
 * groups them by start year for a grouped list, shows the remaining balance in the title bar, and
 * opens existing requests or creates new ones. OnInitialized performs the first load only when a
 * VacationRequestType setting exists; otherwise it shows a message and hides the add button. The
 * initial load, paging, pull-to-refresh and reloads on appearance all go through GetDataAsync,
 * whose IsEndOfList and IsRetrievingNextPage flags stop further page requests. A "WorkflowRefresh"
 * message from any BaseRequestViewModel sets _needsRefresh, so the list reloads the next time the
 * view appears; OnViewDestroyed removes that subscription.
 */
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
using TorveDor.Absence.Models;
using TorveDor.Absence.Repositories;
using TorveDor.Request.Controls.Cells;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Absence.ViewModels
{
    public class TimeOffListViewModel : BaseViewModel, ITimeOffListViewModel
    {
        readonly ITimeOffRepository _timeOffRepository;
        readonly INavigationService _navigationService;

        /// <summary>
        /// Null when the setting is absent or empty; this value both enables loading in
        /// OnInitialized and presets the type of a newly created request.
        /// </summary>
        readonly int? _vacationRequestType;

        /// <summary>
        /// Set by the WorkflowRefresh subscription and cleared in OnViewIsAppearing once the reload
        /// has finished.
        /// </summary>
        bool _needsRefresh;
        /// <summary>
        /// Makes HandleAddCommand ignore further taps while a new request card is loading.
        /// </summary>
        bool _isDoingAction;
        readonly bool _durationIsInHours;

        public TimeOffListViewModel(ITimeOffRepository timeOffRepository, INavigationService navigationService, IApplicationInfo appInfo)
        {
            _timeOffRepository = timeOffRepository;
            _navigationService = navigationService;

            TimeOffList = new ObservableRangeCollection<GroupingCollection<TimeOffListCellModel>>();

            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            TapCommand = new Command<TimeOffListCellModel>(HandleTapCommand);

            // The setting is unboxed directly, so it must hold a boolean; null or another type
            // throws here. True shows durations and the group sub-header in hours, false in days.
            _durationIsInHours = (bool)appInfo.SynergySettings["ViewHourDay"].Value;

            if (appInfo.SynergySettings["VacationRequestType"].Value != null && !string.IsNullOrEmpty(appInfo.SynergySettings["VacationRequestType"].Value.ToString()))
                _vacationRequestType = int.Parse(appInfo.SynergySettings["VacationRequestType"].Value.ToString());

            AnalyticsScreenName = "TimeOffList";

            AddCommand = new Command(HandleAddCommand);

            AddButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus), true, false)
            {
                Command = AddCommand
            };

            // Only a flag is set here; the actual reload is deferred until the view next appears.
            MessagingCenter.Subscribe<BaseRequestViewModel>(this, "WorkflowRefresh", (sender) =>
            {
                _needsRefresh = true;
            });

            Titlebar = new TitlebarViewModel(Translator.Translate("37025", "Time Off"), true, true);
        }

        private RoundButtonViewModel _addButton;
        public RoundButtonViewModel AddButton
        {
            get
            {
                return _addButton;
            }
            set
            {
                if (Equals(_addButton, value))
                    return;

                _addButton = value;
                OnPropertyChanged(nameof(AddButton));
            }
        }

        private ObservableRangeCollection<GroupingCollection<TimeOffListCellModel>> _timeOffList;
        public ObservableRangeCollection<GroupingCollection<TimeOffListCellModel>> TimeOffList
        {
            get
            {
                return _timeOffList;
            }
            set
            {
                if (Equals(TimeOffList, value))
                    return;

                _timeOffList = value;
                OnPropertyChanged(nameof(TimeOffList));
            }
        }

        private bool _isRetrievingNextPage;
        public bool IsRetrievingNextPage
        {
            get
            {
                return _isRetrievingNextPage;
            }
            set
            {
                if (_isRetrievingNextPage == value)
                    return;

                _isRetrievingNextPage = value;
                OnPropertyChanged(nameof(IsRetrievingNextPage));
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
                    return;

                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        private bool _isEndOfList;
        public bool IsEndOfList
        {
            get
            {
                return _isEndOfList;
            }
            set
            {
                if (_isEndOfList == value)
                    return;

                _isEndOfList = value;
                OnPropertyChanged(nameof(IsEndOfList));
            }
        }

        private bool _messageVisible;
        public bool MessageVisible
        {
            get
            {
                return _messageVisible;
            }
            set
            {
                if (_messageVisible == value)
                    return;

                _messageVisible = value;
                OnPropertyChanged(nameof(MessageVisible));
            }
        }

        private string _message;
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (string.Equals(_message, value))
                    return;

                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        private bool _listVisible;
        public bool ListVisible
        {
            get
            {
                return _listVisible;
            }
            set
            {
                if (_listVisible == value)
                    return;

                _listVisible = value;
                OnPropertyChanged(nameof(ListVisible));
            }
        }

        private string _balanceText;
        public string BalanceText
        {
            get
            {
                return _balanceText;
            }
            set
            {
                if (string.Equals(_balanceText, value))
                    return;

                _balanceText = value;
                OnPropertyChanged(nameof(BalanceText));
            }
        }

        private Color _statusColor;
        public Color StatusColor
        {
            get
            {
                return _statusColor;
            }
            set
            {
                if (_statusColor == value)
                    return;

                _statusColor = value;
                OnPropertyChanged(nameof(StatusColor));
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
                    return;

                _titlebar = value;
                OnPropertyChanged(nameof(Titlebar));
            }
        }

        private ICommand _addCommand;
        public ICommand AddCommand
        {
            get
            {
                return _addCommand;
            }
            set
            {
                if (Equals(AddCommand, value))
                    return;

                _addCommand = value;
                OnPropertyChanged(nameof(AddCommand));
            }
        }

        private ICommand _nextPageCommand;
        public ICommand NextPageCommand
        {
            get
            {
                return _nextPageCommand;
            }
            set
            {
                if (Equals(NextPageCommand, value))
                    return;

                _nextPageCommand = value;
                OnPropertyChanged(nameof(NextPageCommand));
            }
        }

        private ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                return _refreshCommand;
            }
            set
            {
                if (Equals(RefreshCommand, value))
                    return;

                _refreshCommand = value;
                OnPropertyChanged(nameof(RefreshCommand));
            }
        }

        private ICommand _tapCommand;
        public ICommand TapCommand
        {
            get
            {
                return _tapCommand;
            }
            set
            {
                if (Equals(TapCommand, value))
                    return;

                _tapCommand = value;
                OnPropertyChanged(nameof(TapCommand));
            }
        }

        async void HandleNextPageCommand()
        {
            // IsRetrievingNextPage is set synchronously inside GetDataAsync before its first
            // await, so a second scroll-end event arriving during a page load is ignored instead
            // of requesting the same page twice.
            if (!IsEndOfList && !IsRetrievingNextPage)
                await GetDataAsync(true, false);
        }

        async void HandleRefreshCommand()
        {
            // The list reload and the balance fetch run in sequence, and list or message
            // visibility is decided only after both finish.
            await GetDataAsync(false, true);
            await GetBalance();

            ListVisible = TimeOffList.Count > 0;

            if (!ListVisible)
            {
                MessageVisible = true;
                Message = Translator.Translate("6450", "No data found.");
            }
            else
                MessageVisible = false;
        }

        async void HandleTapCommand(TimeOffListCellModel cell)
        {
            // _itemTapped blocks a second tap while navigation is in progress; the cell's busy
            // flag gives per-row feedback.
            if (cell != null && !_itemTapped)
            {
                _itemTapped = true;
                cell.IsDoingAction = true;

                Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");

                try
                {
                    await _navigationService.NavigateToEntity<Guid>("TimeOff", cell.Item.RequestId);
                }
                catch (CalvetroValidationException e)
                {
                    // Validation errors are shown to the user, while any other failure is
                    // swallowed, so both flags below are always reset after navigation ends.
                    await Utilities.ShowMessage(e.Message);
                }
                catch
                {
                }

                cell.IsDoingAction = false;
                _itemTapped = false;
            }
        }

        async void HandleAddCommand()
        {
            if (_isDoingAction)
                return;

            // Without a vacation request type there is nothing to preset, so the command does
            // nothing.
            if (_vacationRequestType != null)
            {
                _isDoingAction = true;
                AddButton.IsDoingAction = true;

                // The loader registered under the "TimeOff" key builds a new entity card with
                // RequestType preset to the vacation type. Item1 of the result is the navigation
                // target, and Item2 is passed on to open the card in Edit mode; a null result
                // navigates nowhere.
                var loader = CyveTix.App.IoC.Container.Resolve<IEntityLoader<Guid>>("TimeOff");

                var newParameters = new RequestProperty<int?>()
                {
                    Value = _vacationRequestType.Value,
                    Name = "RequestType"
                };

                try
                {
                    var result = await loader.LoadNewEntityCard(new List<object>() { newParameters }, "TimeOff");

                    if (result != null)
                    {
                        var navArgs = new RequestNavigationParameter(result.Item2, CardMode.Edit);

                        await _navigationService.NavigateTo(result.Item1, navArgs);
                    }
                }
                catch (CalvetroValidationException e)
                {
                    await Utilities.ShowMessage(e.Message);
                }
                catch (Exception e)
                {
                    await Utilities.HandleException(e);
                }

                // Reached after success and after either handled exception, so the add button
                // becomes usable again.
                _isDoingAction = false;
                AddButton.IsDoingAction = false;
            }
        }

        /// <summary>
        /// With isNext, the next page is appended; otherwise pending repository work is cancelled,
        /// the list is cleared, and the first page is loaded. isRefresh selects the pull-to-refresh
        /// indicator, and when neither flag is set the full loading indicator is used instead.
        /// </summary>
        async Task GetDataAsync(bool isNext, bool isRefresh)
        {
            IsEndOfList = false;

            try
            {
                IsRefreshing = isRefresh;
                IsLoading = (!isRefresh && !isNext);

                List<AbsenceItem> list;

                if (isNext)
                {
                    Analytics.SendEvent(AnalyticsScreenName, "GetNextPage");

                    IsRetrievingNextPage = true;
                    list = await _timeOffRepository.GetNextTimeOffList();
                }
                else
                {
                    _timeOffRepository.Cancel();
                    TimeOffList.Clear();

                    list = await _timeOffRepository.GetTimeOffList();
                }

                if (list != null)
                {
                    var newList = new List<GroupingCollection<TimeOffListCellModel>>();

                    // A page holding fewer than 20 items is treated as the last one. For example,
                    // 20 items leaves paging open, while 7 items ends it. If the final page holds
                    // exactly 20, one more next-page call returns fewer, usually 0, and that call
                    // sets the flag.
                    IsEndOfList = (list.Count < 20);

                    foreach (var item in list)
                    {
                        // Requests without a start date cannot be placed under a year and are
                        // skipped, though they still count toward the 20-item check above.
                        if (!item.StartDate.HasValue)
                            continue;

                        var year = item.StartDate.Value.Year.ToString();

                        // Groups already shown are searched first, so a year that spans two pages
                        // keeps a single header. For example, if page 1 ends in 2023 and page 2
                        // begins in 2023, the new 2023 items are added to the existing group, and
                        // only years new to this page become groups in newList.
                        var currentGroup = TimeOffList.Where(e => e.GroupHeader.Equals(year)).FirstOrDefault();

                        if (currentGroup == null)
                            currentGroup = newList.Where(e => e.GroupHeader.Equals(year)).FirstOrDefault();

                        if (currentGroup == null)
                        {
                            currentGroup = new GroupingCollection<TimeOffListCellModel>(year);
                            currentGroup.GroupSubHeader = _durationIsInHours ? Translator.Translate("1723", "Hours").ToUpperInvariant() : Translator.Translate("1722", "Days").ToUpperInvariant();

                            newList.Add(currentGroup);
                        }

                        currentGroup.Add(new TimeOffListCellModel(item, _durationIsInHours));
                    }

                    // New year groups are appended only after every item has been sorted into
                    // them, so each group arrives already filled.
                    foreach (var item in newList)
                    {
                        TimeOffList.Add(item);
                    }
                }
            }
            catch (CalvetroAuthenticationException e)
            {
                // A failed load marks the end of the list, which stops next-page requests until
                // the next refresh or initial load resets the flag at the top.
                IsEndOfList = true;

                await Utilities.HandleAuthenticationException(e);
            }
            catch (Exception e)
            {
                IsEndOfList = true;

                await Utilities.HandleException(e);
            }

            // Every busy indicator is cleared whether the load succeeded or a handled exception
            // occurred.
            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
        }

        async Task GetBalance()
        {
            try
            {
                // When a balance is returned, the title bar subtitle becomes "<Balance> <Unit>
                // left"; a null balance leaves the subtitle unchanged, and any error is handled
                // here without stopping the caller.
                var balance = await _timeOffRepository.GetTimeOffBalance();

                if (balance != null)
                    Titlebar?.SetSubTitle($"{balance.Balance} {balance.Unit} {Translator.Translate("39834", "left")}");
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }
        }

        protected override async void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);

            // The flag is cleared only after the reload completes; list and message visibility are
            // not recomputed on this path.
            if (_needsRefresh)
            {
                await GetDataAsync(false, true);
                _needsRefresh = false;
            }
        }

        protected override async void OnInitialized()
        {
            base.OnInitialized();

            // The first load runs with neither flag set, so the full loading indicator is shown
            // while the list stays hidden until the result is known.
            if (_vacationRequestType != null)
            {
                AddButton.IsVisible = true;
                ListVisible = false;

                await GetDataAsync(false, false);
                await GetBalance();

                ListVisible = TimeOffList.Count > 0;

                if (!ListVisible)
                {
                    MessageVisible = true;
                    Message = Translator.Translate("6450", "No data found.");
                }
            }
            else
            {
                // IsLoading is cleared here because GetDataAsync, which would otherwise clear it,
                // is never called on this path.
                AddButton.IsVisible = false;
                MessageVisible = true;
                ListVisible = false;
                IsLoading = false;

                Message = Translator.Translate("41644", "No default time off request type has been specified.");
            }
        }

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();

            // This removes the subscription made in the constructor so that later WorkflowRefresh
            // messages no longer reach this view model.
            MessagingCenter.Unsubscribe<BaseRequestViewModel>(this, "WorkflowRefresh");
        }
    }
}
