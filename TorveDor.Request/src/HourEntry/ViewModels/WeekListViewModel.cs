/*
 * Drives a screen that lists hour entries for either one week or one day. Week mode groups entries
 * under day headers; day mode groups them under a planned hours section and a planned capacity
 * section. GetData is the single path that fills WeekList: it works out the page range from a
 * start date and the saved mode, then loads the capacity summary, public holidays, schedules and
 * the hour overview from the hour entry repository. It spreads multi-day entries over days with
 * SplitHourEntries and copies the built groups into WeekList. Paging, the date picker, the today
 * button, the mode panel, messaging center events and cell taps all lead back into GetData, and
 * _currentStartofWeek and _currentEndOfWeek carry the current range between those calls. Cells
 * raise events back into this class to open cards, add entries or realize hours, and Realize
 * updates the visible cells in place instead of reloading.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.Constants;
using TorveDor.Request.HourEntry.Controls.CellModels;
using TorveDor.Request.HourEntry.Controls.ViewModels;
using TorveDor.Request.HourEntry.DataModels;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.HourEntry.Helpers.Collections;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.HourEntry.Repositories;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace TorveDor.Request.HourEntry.ViewModels
{
    /// <summary>
    /// A ViewModel used to show a grouped list of hours on a weekly base
    /// </summary>
    public class WeekListViewModel : BaseViewModel, IWeekListViewModel
    {
        private IHourEntryRepository _hourEntryRepository;
        private readonly IApplicationInfo _appInfo;
        private INavigationService _navigationService { get; }
        /// <summary>
        /// Start of the page shown, null until GetData first runs. In week mode it is the start of
        /// the week, in day mode the shown day itself; paging, refresh and adding hours all read
        /// it.
        /// </summary>
        private DateTime? _currentStartofWeek;
        /// <summary>
        /// Last moment of the shown page, set to 23:59:59 on the last day, so range checks and
        /// repository queries include that whole day.
        /// </summary>
        private DateTime _currentEndOfWeek;
        private const string SORTING_WEEK = "week";
        private const string SORTING_DAY = "day";
        /// <summary>
        /// Holds SORTING_WEEK or SORTING_DAY and is stored under the PSAWeeklistSorting setting
        /// each time the mode changes.
        /// </summary>
        private string _currentSortingOption;
        private DateTime _jumpToDate;
        /// <summary>
        /// Set after the first load in OnInitialized; until then, setting JumpToDate only stores
        /// the value and does not load a page.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Schedule rows for the current page, filled by GetData before it calls SplitHourEntries,
        /// which reads this list for each split day.
        /// </summary>
        List<ScheduleHoursListItem> _schedules;
        /// <summary>
        /// Blocks a second realize-with-duration tap for about half a second after the first one.
        /// </summary>
        bool doubleTapPreventer = false;
        /// <summary>
        /// Raised by each GetData call. A call that finds a higher value after its awaits skips
        /// filling WeekList, so an older, slower load cannot overwrite a newer page.
        /// </summary>
        private int _loadVersion;
        private readonly IRequestRepository _requestRepository;
        private readonly ISettings _settings;
        /// <summary>
        /// False when the TimesheetRequestTypeWeek setting has a value; week cells then get no
        /// realize handlers and a notice is shown when the screen starts.
        /// </summary>
        private readonly bool _allowToRealizeOrEdit;
        /// <summary>
        /// True only when the ShowWeekends setting holds the string "1".
        /// </summary>
        private readonly bool _showWeekends;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="WeekListViewModel" /> class
        /// </summary>
        /// <param name="hourEntryRepository">The repository for the hours</param>
        /// <param name="requestRepository">The repository for the request</param>
        /// <param name="applicationInfo">Info about the application</param>
        public WeekListViewModel(IHourEntryRepository hourEntryRepository, IRequestRepository requestRepository, IApplicationInfo applicationInfo, INavigationService navigationService, ISettings settings)
        {
            _settings = settings;
            _requestRepository = requestRepository;
            _navigationService = navigationService;
            _appInfo = applicationInfo;
            _hourEntryRepository = hourEntryRepository;
            AnalyticsScreenName = "WeekList";
            WeekList = new ObservableCollection<WeekListGroupingCollection<BaseCellModel>>();
            PreviousPageCommand = new Command(HandlePreviousPageCommand);
            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            CapacityCommand = new Command(HandleCapacityCommand);
            PreviousButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.ChevronLeft))
            {
                Command = PreviousPageCommand
            };
            NextButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.ChevronRight))
            {
                Command = NextPageCommand
            };
            ModePanelCommand = new Command(HandleModePanelCommand);
            DatePanelCommand = new Command(HandleDatePanelCommand);
            CloseDatePanelCommand = new Command(HandleCloseDatePanelCommand);
            DatePanelButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.GoToDate), Translator.Translate("7548", " Select Date"))
            {
                Command = DatePanelCommand
            };
            // ModePanelButton must exist before UpdateModeButtons runs at the end of the
            // constructor, because that method sets its icon.
            ModePanelButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(GetType(), HourEntryIcons.WeekView), Translator.Translate("7548", " Select Date"))
            {
                Command = ModePanelCommand
            };

            // When no mode is stored yet, week mode is chosen and written back so later reads find
            // a value.
            var psaWeeklistSorting = _settings.GetStringValue("PSAWeeklistSorting");
            if (string.IsNullOrEmpty(psaWeeklistSorting))
            {
                psaWeeklistSorting = SORTING_WEEK;
                _settings.SetStringValue("PSAWeeklistSorting", psaWeeklistSorting);
            }

            // Realizing or editing is allowed unless TimesheetRequestTypeWeek is present with a
            // non-empty value; a missing setting or a null value allows it.
            if (applicationInfo.SynergySettings["TimesheetRequestTypeWeek"] != null)
            {
                _allowToRealizeOrEdit = applicationInfo.SynergySettings["TimesheetRequestTypeWeek"].Value != null && applicationInfo.SynergySettings["TimesheetRequestTypeWeek"].Value.ToString().Length > 0 ? false : true;
            }
            else
            {
                _allowToRealizeOrEdit = true;
            }

            // Weekends are shown only when ShowWeekends exists and its value reads "1"; any other
            // value, a null value or a missing setting hides them.
            if (applicationInfo.SynergySettings["ShowWeekends"] != null)
            {
                _showWeekends = (applicationInfo.SynergySettings["ShowWeekends"].Value != null && applicationInfo.SynergySettings["ShowWeekends"].Value.ToString() == "1") ? true : false;
            }
            else
            {
                _showWeekends = false;
            }

            // Initialize global vars
            _currentSortingOption = psaWeeklistSorting;
            // Starts visible; CheckCapacityHeader and SetCapacityHeader later switch it off in day
            // mode or when no summary comes back.
            HasCapacityHeader = true;

            Titlebar = new TitlebarViewModel(Translator.Translate("27459", "Hour entries"), true, false);
            TodayCommand = new Command(HandleTodayCommand);

            AddCommand = new Command(HandleAddCommand);
            AddButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus), true)
            {
                Command = AddCommand
            };
            // Today's day number and short month name for the today button; this class sets them
            // only here.
            TodayNumberLabel = DateTime.Today.Day.ToString();
            TodayMonthLabel = DateHelper.ShortMonthName(DateTime.Today);
            // Set while _isInitialized is still false, so the setter stores the value without
            // loading a page.
            JumpToDate = DateTime.Now;
            PublicHolidays = new List<PublicHolidayData>();

            // Subscribe to messagecenter for events
            MessagingCenter.Instance.Subscribe<IProjectHourEditCardViewModel>(this, "refreshlist", (obj) =>
            {
                // Each of these messages reloads the page currently shown, keeping its range and
                // using the refresh spinner instead of the full loader.
                GetData(true, _currentStartofWeek);
            }	);

            MessagingCenter.Instance.Subscribe<IHourEntryMiniCardViewModel>(this, "refreshlist", (obj) =>
            {
                GetData(true, _currentStartofWeek);
            }
            );

            MessagingCenter.Instance.Subscribe<IAddCapacityViewModel>(this, "CapacityAdded", (obj) =>
            {
                GetData(true, _currentStartofWeek);
            });

            MessagingCenter.Instance.Subscribe<BaseRequestViewModel>(this, "WorkflowRefresh", (BaseRequestViewModel sender) =>
             {
                 GetData(true, _currentStartofWeek);
             });

            MessagingCenter.Subscribe<BaseRequestViewModel, Request.Models.Request>(this, "RequestEdited", (BaseRequestViewModel sender, Request.Models.Request request) =>
            {
                GetData(true, _currentStartofWeek);
            });

            // Colors, label and icon are set to match the mode read from settings before the view
            // binds to them.
            UpdateModeButtons();
        }


        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The first load passes no date, so GetData picks the page containing now. GetData is
            // async void and returns at its first await that does not complete at once, so
            // _isInitialized is set while that load may still be running.
            GetData(false, null);
             _isInitialized = true;

            // Week timesheets configured by the administrator disable realizing, so the user is
            // told once when the screen starts.
            if (!_allowToRealizeOrEdit)
            {
                Utilities.ShowMessage(Translator.Translate("41862", "The Week timesheet feature is enabled by your administrator. This is not supported in the App. You can view planned hours, but you cannot add, edit or submit your hours."));
            }
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            // Asks the hour entry repository to cancel its pending work when the screen goes away.
            _hourEntryRepository.Cancel();       
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            // Same cancellation when the user cancels loading.
            _hourEntryRepository.Cancel();
        }

        private string _selectedLabel;
        public string SelectedLabel
        {
            get => _selectedLabel;
            set
            {
                // Equal values return early so bindings get no redundant change notifications; the
                // other setters in this class follow the same pattern.
                if (string.Equals(_selectedLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedLabel = value;
                OnPropertyChanged();
            }
        }

        public string JumpToDateLabel => Translator.Translate("7548", " Select Date");

        public string DayLabel => Translator.Translate("5933", "Day");

        public string WeekLabel => Translator.Translate("5934", "Week");

        /// <summary>
        /// A new stream is returned on each read, so UpdateModeButtons gets a fresh icon stream on
        /// every mode switch.
        /// </summary>
        public Stream WeekIcon => SvgIconLoader.GetStream(GetType(), HourEntryIcons.WeekView);

        public Stream DayIcon => SvgIconLoader.GetStream(GetType(), HourEntryIcons.DayView);

        private Color _dayModeColor;
        public Color DayModeColor
        {
            get => _dayModeColor;
            set
            {
                if (_dayModeColor == value)
                {
                    return;
                }

                _dayModeColor = value;
                OnPropertyChanged();
            }
        }

        private Color _weekModeColor;
        public Color WeekModeColor
        {
            get => _weekModeColor;
            set
            {
                if (_weekModeColor == value)
                {
                    return;
                }

                _weekModeColor = value;
                OnPropertyChanged();
            }
        }

        private bool _hasCapacityHeader;
        public bool HasCapacityHeader
        {
            get => _hasCapacityHeader;
            set
            {
                if (_hasCapacityHeader == value)
                {
                    return;
                }

                _hasCapacityHeader = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The date picker allows one year back and one year ahead of the current moment, computed
        /// again on each read.
        /// </summary>
        public DateTime JumpToDateMin => DateTime.Now.AddYears(-1);
        public DateTime JumpToDateMax => DateTime.Now.AddYears(1);

        private string _todayNumberLabel;
        public string TodayNumberLabel
        {
            get => _todayNumberLabel;
            set
            {
                if (string.Equals(_todayNumberLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _todayNumberLabel = value;
                OnPropertyChanged();
            }
        }

        private string _todayMonthLabel;
        public string TodayMonthLabel
        {
            get => _todayMonthLabel;
            set
            {
                if (string.Equals(_todayMonthLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _todayMonthLabel = value;
                OnPropertyChanged();
            }
        }

        private IconLabelButtonViewModel datePanelButton;
        public IconLabelButtonViewModel DatePanelButton
        {
            get => datePanelButton;
            set
            {
                if (Equals(datePanelButton, value))
                {
                    return;
                }

                datePanelButton = value;
                OnPropertyChanged();
            }
        }


        private IconLabelButtonViewModel modePanelButton;
        public IconLabelButtonViewModel ModePanelButton
        {
            get => modePanelButton;
            set
            {
                if (Equals(modePanelButton, value))
                {
                    return;
                }

                modePanelButton = value;
                // The mode commands are announced again as well, because their getters create a
                // new Command on every read.
                OnPropertyChanged(nameof(DayModeCommand));
                OnPropertyChanged(nameof(WeekModeCommand));
                OnPropertyChanged();
            }
        }

        private RoundButtonViewModel addButton;
        public RoundButtonViewModel AddButton
        {
            get => addButton;
            set
            {
                if (Equals(addButton, value))
                {
                    return;
                }

                addButton = value;
                OnPropertyChanged();
            }
        }

        private string _capacityTotal;
        public string CapacityTotal
        {
            get => _capacityTotal;
            set
            {
                if (string.Equals(_capacityTotal, value, StringComparison.Ordinal))
                {
                    return;
                }

                _capacityTotal = value;
                OnPropertyChanged();
            }
        }
        private string _capacityDescription;
        public string CapacityDescription
        {
            get => _capacityDescription;
            set
            {
                if (string.Equals(_capacityDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _capacityDescription = value;
                OnPropertyChanged();
            }
        }
        private string _capacityProgress;
        public string CapacityProgress
        {
            get => _capacityProgress;
            set
            {
                if (string.Equals(_capacityProgress, value, StringComparison.Ordinal))
                {
                    return;
                }

                _capacityProgress = value;
                OnPropertyChanged();
            }
        }

        public IconLabelButtonViewModel PreviousButton { get; }

        public IconLabelButtonViewModel NextButton { get; }

        private string _selectedWeekText;
        public string SelectedWeekText
        {
            get => _selectedWeekText;
            set
            {
                if (string.Equals(_selectedWeekText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedWeekText = value;
                OnPropertyChanged();
            }
        }

        private TitlebarViewModel _titlebar;
        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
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
                OnPropertyChanged();
            }
        }

        private bool _customIsLoading;
        public bool CustomIsLoading
        {
            get => _customIsLoading;
            set
            {
                if (_customIsLoading == value)
                {
                    return;
                }

                _customIsLoading = value;
                OnPropertyChanged();
            }
        }

        private bool _listVisible;
        public bool ListVisible
        {
            get => _listVisible;
            set
            {
                if (_listVisible == value)
                {
                    return;
                }

                _listVisible = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<WeekListGroupingCollection<BaseCellModel>> _weekList;
        public ObservableCollection<WeekListGroupingCollection<BaseCellModel>> WeekList
        {
            get => _weekList;
            set
            {
                if (Equals(_weekList, value))
                {
                    return;
                }

                _weekList = value;
                OnPropertyChanged();
            }
        }

        private List<PublicHolidayData> _publicHolidays;
        public List<PublicHolidayData> PublicHolidays
        {
            get => _publicHolidays;
            set
            {
                if (Equals(_publicHolidays, value))
                {
                    return;
                }

                _publicHolidays = value;
                OnPropertyChanged();
            }
        }

        public DateTime JumpToDate
        {
            get => _jumpToDate;
            set
            {
                if (DateTime.Equals(_jumpToDate, value))
                {
                    return;
                }

                _jumpToDate = value;
                // The mode commands are re-announced so bindings fetch new Command instances;
                // then, once initialized, the new date loads its page.
                OnPropertyChanged(nameof(DayModeCommand));
                OnPropertyChanged(nameof(WeekModeCommand));
                OnPropertyChanged();
                if (_isInitialized)
                {
                    JumpToSpecificDate();
                }
            }
        }

        private void JumpToSpecificDate()
        {
            IsDatePanelVisible = false;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "JumpToDateTapped");
            // In week mode the date is moved back to the start of its week, so any picked day
            // shows its whole week; in day mode the picked date itself becomes the page.
            if (_currentSortingOption == SORTING_WEEK)
            {
                GetData(true, DateHelper.StartOfWeek(JumpToDate));
            }
            else
            {
                GetData(true, JumpToDate);
            }
        }

        private async void GetData(bool refreshing, DateTime? startOfWeek)
        {
            // This call's number, compared with _loadVersion after all awaits to drop the results
            // of superseded loads.
            int loadVersion = ++_loadVersion;
            List<HourEntryListItem> hourEntries = new List<HourEntryListItem>();
            // Groups are built here and copied into WeekList only at the end, after the version
            // check. WeekList itself is cleared early in the try block, so the screen shows no
            // groups while the load runs.
            List<WeekListGroupingCollection<BaseCellModel>> tempList = new List<WeekListGroupingCollection<BaseCellModel>>();

            try
            {
                // A refresh keeps the list visible and shows only the refresh spinner; a first
                // load or a page change hides the list and shows the custom loader instead of the
                // base loader.
                if (refreshing)
                {
                    IsRefreshing = true;
                }
                else
                {
                    IsLoading = false;
                    CustomIsLoading = true;
                    ListVisible = false;
                }
                // Setup the correct date if there was no date selected
                if (!startOfWeek.HasValue || !startOfWeek.HasValue)
                {
                    // No date means the start of the week containing now; in day mode the first
                    // page is therefore that start day rather than today.
                    startOfWeek = DateHelper.StartOfWeek(DateTime.Now);
                }

                _currentStartofWeek = startOfWeek.Value;
                // Week mode ends six days after the start and day mode ends on the start day; the
                // next statement moves that end to 23:59:59. For a start on a Monday in week mode,
                // the range runs through Sunday 23:59:59.
                _currentEndOfWeek = _currentSortingOption.Equals("week") ? startOfWeek.Value.AddDays(6) : _currentStartofWeek.Value;
                _currentEndOfWeek = _currentEndOfWeek.Date.AddHours(23).AddMinutes(59).AddSeconds(59);

                if (_currentSortingOption.Equals(SORTING_WEEK))
                {
                    SelectedWeekText = String.Format("{0:dd MMM yyyy} - {1:dd MMM yyyy}", _currentStartofWeek.Value, _currentEndOfWeek);
                }
                else
                {
                    SelectedWeekText = String.Format("{0:dd MMM yyyy}", _currentStartofWeek.Value);
                }


                // First make sure the list is empty
                WeekList.Clear();

                // Start of with creating the planned hours list
                WeekListGroupingCollection<BaseCellModel> plannedHours = null;

                // Add the days itself
                WeekListGroupingCollection<BaseCellModel> monday = new WeekListGroupingCollection<BaseCellModel>(Translator.Translate("37616", "Monday"), 
                                                                                                                 startOfWeek.Value, 
                                                                                                                 "0:00 / 0:00");
                // Each day group starts one day after the previous one and begins with a zero
                // duration header, which stays in place for days that have no schedule row.
                WeekListGroupingCollection<BaseCellModel> tuesday = new WeekListGroupingCollection<BaseCellModel>(Translator.Translate("37617", "Tuesday"), 
                                                                                                                  startOfWeek.Value.AddDays(1), 
                                                                                                                  "0:00 / 0:00");
                WeekListGroupingCollection<BaseCellModel> wednesday = new WeekListGroupingCollection<BaseCellModel>(Translator.Translate("37618", "Wednesday"), 
                                                                                                                    startOfWeek.Value.AddDays(2), 
                                                                                                                    "0:00 / 0:00");
                WeekListGroupingCollection<BaseCellModel> thursday = new WeekListGroupingCollection<BaseCellModel>(Translator.Translate("37619", "Thursday"), 
                                                                                                                   startOfWeek.Value.AddDays(3), 
                                                                                                                   "0:00 / 0:00");
                WeekListGroupingCollection<BaseCellModel> friday = new WeekListGroupingCollection<BaseCellModel>(Translator.Translate("37620", "Friday"), 
                                                                                                                 startOfWeek.Value.AddDays(4), 
                                                                                                                 "0:00 / 0:00");
                WeekListGroupingCollection<BaseCellModel> saturday = new WeekListGroupingCollection<BaseCellModel>(Translator.Translate("37621", "Saturday"), 
                                                                                                                   startOfWeek.Value.AddDays(5),
                                                                                                                   "0:00 / 0:00");
                WeekListGroupingCollection<BaseCellModel> sunday = new WeekListGroupingCollection<BaseCellModel>(Translator.Translate("37622", "Sunday"), 
                                                                                                                 startOfWeek.Value.AddDays(6),
                                                                                                                 "0:00 / 0:00");

                // Week mode lists all seven days, weekends included, and decides whether to show
                // Saturday and Sunday only when copying into WeekList. Day mode instead builds a
                // planned hours group and, when the repository returns rows, a planned capacity
                // group.
                if (_currentSortingOption.Equals(SORTING_WEEK))
                {
                    tempList.Add(monday);
                    tempList.Add(tuesday);
                    tempList.Add(wednesday);
                    tempList.Add(thursday);
                    tempList.Add(friday);
                    tempList.Add(saturday);
                    tempList.Add(sunday);
                }
                else
                {
                    // GroupDay is empty here, so the weekend lookups at the end find nothing in
                    // day mode and every group is copied.
                    plannedHours = new WeekListGroupingCollection<BaseCellModel>("", startOfWeek.Value, "0:00 / 0:00")
                    {
                        GroupHeader = Translator.Translate("40943", "Planned hours").ToUpperInvariant()
                    };
                    tempList.Add(plannedHours);

                    // Capacity planning
                    WeekListGroupingCollection<BaseCellModel> plannedCapacity = new WeekListGroupingCollection<BaseCellModel>("", startOfWeek.Value, "")
                    {
                        GroupHeader = Translator.Translate("30453", "Planned capacity").ToUpperInvariant(),
                        IsCapacityGroup = true,
                    };
                    // Capacity rows for the page each become a cell wired to CapCellTapped, which
                    // opens the capacity flow for that planning cell.
                    List<CapacityPlanningListItem> capacityWeekOverView = await _hourEntryRepository.GetCapacityWeekOverView(startOfWeek.Value, _currentEndOfWeek, false);
                    foreach (CapacityPlanningListItem item in capacityWeekOverView)
                    {
                        CapacityPlanningCellModel cell = new CapacityPlanningCellModel(item, true);
                        plannedCapacity.Add(cell);
                        cell.CellTapped += CapCellTapped;
                    }

                    // An empty capacity group is left out, so the day view shows no empty section.
                    if (plannedCapacity.Any())
                    {
                        tempList.Add(plannedCapacity);
                    }
                }

                // Capacity planning header
                await SetCapacityHeader(startOfWeek);

                // Get the public holidays
                if ((PublicHolidays == null || !PublicHolidays.Any()) || PublicHolidays.Any(t => t.Date.Year != startOfWeek.Value.Year ))
                {
                    // Holidays are kept across loads and fetched again only when none are held or
                    // when any held holiday lies in a different year than the page start. Moving
                    // to a page in another year therefore triggers a fetch, and an empty result
                    // leaves the list empty, so the next load fetches again.
                    List<PublicHolidayData> holidays = await _hourEntryRepository.GetPublicHoliday(startOfWeek.Value);
                    PublicHolidays = holidays;
                }

                // Get the schedules
                _schedules = await _hourEntryRepository.GetScheduleHours(startOfWeek.Value, _currentEndOfWeek);

                // Add the schedule and the public holidays to each day
                if (tempList.Where(c => !c.IsCapacityGroup).ToList() is var plannedGroups)
                {
                    foreach (var weekday in plannedGroups)
                    {
                        // Add planned hours from the schedule
                        var item = _schedules?.FirstOrDefault(s =>
                        {
                            // The schedule row is matched by day of month only, taking the first
                            // match; within one page of at most seven consecutive days, no day of
                            // month occurs twice.
                            return s.StartDate != null && s.StartDate.Value.Day.Equals(weekday.StartDate.Day);
                        });
                        if (item != null)
                        {
                            weekday.ScheduleItem = item;
                            // The header reads realized over scheduled duration; days without a
                            // schedule row keep "0:00 / 0:00".
                            weekday.DurationHeader = $"{PSAHelpers.DurationStringFromQuantity(item.TotalRealized)} / { PSAHelpers.DurationStringFromQuantity(item.TotalSchedule)}";
                        }

                        // Add any Public holidays to the group this is needed 
                        List<PublicHolidayData> currentHoliday = (PublicHolidays != null && PublicHolidays.Any()) ?
                            PublicHolidays.FindAll(p => p.Date.Date.Equals(weekday.StartDate.Date)) : new List<PublicHolidayData>();

                        // Each holiday on this date adds a holiday cell; such cells do not count
                        // as planned work in the nothing planned checks below.
                        foreach (var publicDay in currentHoliday)
                        {
                            var cell = new PublicHolidayCellViewModel(publicDay);
                            weekday.Add(cell);
                        };
                    }
                }

                // Add info to the list
                List<HourEntryListItem> weekOverView = await _hourEntryRepository.GetWeekOverView(startOfWeek.Value, _currentEndOfWeek);

                if (weekOverView != null)
                {
                    // Multi-day entries come back as one item per day before grouping, using the
                    // _schedules loaded just above.
                    hourEntries = SplitHourEntries(weekOverView);
                }

                if (hourEntries != null)
                {
                    foreach (HourEntryListItem item in hourEntries)
                    {
                        // Make a normal hour entry cell model
                        BaseCellModel cellModel = null;

                        // Non-project items get a cell that opens their request card; project
                        // items get a week cell that can also be realized when that is allowed.
                        if (item.IsNonProject)
                        {
                            cellModel = new NonProjectCellModel(item, _appInfo);
                            (cellModel as NonProjectCellModel).CellTapped += WeekCellOnCellTapped;
                        }
                        else
                        {
                            // Make a special week list cell model
                            WeekListCellModel weekCellModel = new WeekListCellModel(item);
                            if (_allowToRealizeOrEdit)
                            {
                                weekCellModel.RealizeEvent += WeekCell_RealizeEvent;
                                weekCellModel.RealizeNewDurationEvent += WeekCell_RealizeNewDurationEvent;
                            }
                            weekCellModel.CellTapped += WeekCellOnCellTapped;

                            cellModel = weekCellModel;
                        }

                        // Now add in the list; a day without a schedule has no date and no group
                        WeekListGroupingCollection<BaseCellModel> group = tempList.Where(e => e.StartDate.Date.Equals(item.StartDate?.Date))
                            .FirstOrDefault();

                        // The first group with the same date wins, so in day mode entries land in
                        // planned hours rather than planned capacity, which is added after it. An
                        // item whose date matches no group is dropped.
                        group?.Add(cellModel);
                    }
                }

                // In the day view we need to add the nothing planned cell
                if (plannedHours != null && !plannedHours.Any() || plannedHours != null && !plannedHours.Any(t => t.GetType() != typeof(PublicHolidayCellViewModel)))
                {
                    // Day mode adds a nothing planned cell when planned hours holds nothing or
                    // only holiday cells; tapping that cell starts a new entry for the day.
                    NothingPlannedCellModel nothingPlanned = new NothingPlannedCellModel(startOfWeek.Value);
                    nothingPlanned.CellTapped += WeekCellOnCellTapped;
                    plannedHours.Add(nothingPlanned);
                }

                // Add the 'nothing planned' hours cells
                if (_currentSortingOption.Equals(SORTING_WEEK))
                {
                    // The same rule applies per weekday. Saturday and Sunday get the cell only
                    // when weekends are shown, so hidden weekend groups without entries or
                    // holidays stay empty and are skipped below.
                    if (!monday.Any() || !monday.Any(t => t.GetType() != typeof(PublicHolidayCellViewModel)))
                    {
                        NothingPlannedCellModel nothingPlanned = new NothingPlannedCellModel(monday.StartDate);
                        nothingPlanned.CellTapped += WeekCellOnCellTapped;
                        monday.Add(nothingPlanned);
                    }

                    if (!tuesday.Any() || !tuesday.Any(t => t.GetType() != typeof(PublicHolidayCellViewModel)))
                    {
                        NothingPlannedCellModel nothingPlanned = new NothingPlannedCellModel(tuesday.StartDate);
                        nothingPlanned.CellTapped += WeekCellOnCellTapped;
                        tuesday.Add(nothingPlanned);
                    }

                    if (!wednesday.Any() || !wednesday.Any(t => t.GetType() != typeof(PublicHolidayCellViewModel)))
                    {
                        NothingPlannedCellModel nothingPlanned = new NothingPlannedCellModel(wednesday.StartDate);
                        nothingPlanned.CellTapped += WeekCellOnCellTapped;
                        wednesday.Add(nothingPlanned);
                    }

                    if (!thursday.Any() || !thursday.Any(t => t.GetType() != typeof(PublicHolidayCellViewModel)))
                    {
                        NothingPlannedCellModel nothingPlanned = new NothingPlannedCellModel(thursday.StartDate);
                        nothingPlanned.CellTapped += WeekCellOnCellTapped;
                        thursday.Add(nothingPlanned);
                    }

                    if (!friday.Any() || !friday.Any(t => t.GetType() != typeof(PublicHolidayCellViewModel)))
                    {
                        NothingPlannedCellModel nothingPlanned = new NothingPlannedCellModel(friday.StartDate);
                        nothingPlanned.CellTapped += WeekCellOnCellTapped;
                        friday.Add(nothingPlanned);
                    }

                    if (_showWeekends)
                    {
                        if (!saturday.Any() || !saturday.Any(t => t.GetType() != typeof(PublicHolidayCellViewModel)))
                        {
                            NothingPlannedCellModel nothingPlanned = new NothingPlannedCellModel(saturday.StartDate);
                            nothingPlanned.CellTapped += WeekCellOnCellTapped;
                            saturday.Add(nothingPlanned);
                        }
                    }


                    if (_showWeekends)
                    {
                        if (!sunday.Any() || !sunday.Any(t => t.GetType() != typeof(PublicHolidayCellViewModel)))
                        {
                            NothingPlannedCellModel nothingPlanned = new NothingPlannedCellModel(sunday.StartDate);
                            nothingPlanned.CellTapped += WeekCellOnCellTapped;
                            sunday.Add(nothingPlanned);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported, and whatever groups were built before the failure are still
                // shown if this load is still the current one.
                await Utilities.HandleException(ex);
            }

            // A newer load has started, so this one does not fill the list.
            if (loadVersion != _loadVersion)
            {
                // The newer load resets the loading flags when it finishes, so they are left
                // untouched here.
                return;
            }

            // Weekend groups are found by their translated day name; in day mode both lookups
            // return null.
            WeekListGroupingCollection<BaseCellModel> saturdayIndex = tempList.Find(x => x.GroupDay.Equals(Translator.Translate("37621", "Saturday")));
            WeekListGroupingCollection<BaseCellModel> sundayIndex = tempList.Find(x => x.GroupDay.Equals(Translator.Translate("37622", "Sunday")));

            foreach (var item in tempList)
            {
                // With weekends hidden, Saturday and Sunday are left out only when both are empty.
                // If either holds a cell, such as a holiday or an entry, both of them are shown.
                if(_showWeekends == false)
                {
                    if (item.Equals(saturdayIndex) || item.Equals(sundayIndex))
                    {
                        if (saturdayIndex.Count <= 0 && sundayIndex.Count <= 0)
                        {
                            continue;
                        }
                        else
                        {
                            WeekList.Add(item);
                            continue;
                        }
                        
                    }
                }
                WeekList.Add(item);

            }

            // Only the current load clears the loading flags and shows the list.
            CustomIsLoading = false;
            ListVisible = true;
            IsRefreshing = false;
        }

        private async Task SetCapacityHeader(DateTime? startOfWeek)
        {
            try
            {
                // The summary covers the same range as the list; startOfWeek always has a value
                // here because GetData fills it before this call.
                var capacityResult = await _hourEntryRepository.GetCapacitySummary(startOfWeek.Value, _currentEndOfWeek);
                if (capacityResult != null)
                {
                    // A summary exists, yet the header stays visible only in week mode.
                    CheckCapacityHeader();

                    CapacityDescription = Translator.Translate("9496", "Capacity Planning");
                    // Planned hours are shown as the raw number followed by " h".
                    CapacityTotal = $"{capacityResult.PlannedHours} h";
                    // The progress is realized hours divided by planned hours as a percentage
                    // rounded to a whole number. For example, 30 realized of 40 planned reads "75%
                    // Completed"; a week with nothing planned reads "0% Completed".
                    CapacityProgress = $"{(capacityResult.PlannedHours <= 0 ? 0 : Math.Round((capacityResult.RealizedHours / capacityResult.PlannedHours) * 100, 0))}% {Translator.Translate("10813", "Completed")}";
                }
                else
                {
                    // Both a missing summary and any failure hide the header instead of stopping
                    // the load.
                    HasCapacityHeader = false;
                }
            }
            catch (Exception)
            {
                HasCapacityHeader = false;
            }
        }

        private async void CapCellTapped(object sender, CapacityPlanningCellModel cell)
        {
            int requestTypeId = 0;
            try
            {
                // The request type falls back to 0 when the setting is missing or not a whole
                // number, because the parse failure is swallowed.
                requestTypeId = int.Parse(_appInfo.SynergySettings["HourPlanningRequestType"].Value.ToString());
            }
            catch { }

            // The planning cell, the request type and the user's resource id go to the shared
            // helper that opens the capacity flow.
            await PSAHelpers.AddCapacityFromPlanningCell(this, _navigationService, cell, requestTypeId, _appInfo.UserInfo.ResourceId);
        }

        private async void WeekCellOnCellTapped(object sender, BaseCellModel cell)
        {
            if (cell != null)
            {
                // _itemTapped blocks further taps until this handling, including the awaited
                // navigation, has finished.
                if (!_itemTapped)
                {
                    _itemTapped = true;

                    AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

                    try
                    {
                        // Starts as an empty item, so the checks below never read from null for
                        // cells that carry no item.
                        HourEntryListItem item = new HourEntryListItem();

                        if (cell is WeekListCellModel weekListCell)
                        {
                            item = weekListCell.Item;
                        }
                        else if (cell is NonProjectCellModel nonProjectCell)
                        {
                            item = nonProjectCell.Item;
                        }

                        // The cell type picks the action: a nothing planned cell starts a new
                        // entry on its date, a capacity planning cell opens the capacity flow, and
                        // other cells open the related request.
                        if (cell is NothingPlannedCellModel nothingPlannedCell)
                        {
                            AddHourEntry(nothingPlannedCell.Date);
                        }
                        else if (cell is CapacityPlanningCellModel capacityPlanningCell)
                        {
                            int requestTypeId = 0;
                            try
                            {
                                requestTypeId = int.Parse(_appInfo.SynergySettings["HourPlanningRequestType"].Value?.ToString());
                            }
                            catch { }

                            await PSAHelpers.AddCapacityFromPlanningCell(this, _navigationService, capacityPlanningCell, requestTypeId, _appInfo.UserInfo.ResourceId);
                        }
                        else
                        {
                            if (item.IsNonProject)
                            {
                                // Non-project items open a time-off card when the request type
                                // equals VacationRequestType, a sick leave card when it equals
                                // SickRequestType, and an appointment card otherwise; a null or
                                // empty setting skips that comparison.
                                if (_appInfo.SynergySettings["VacationRequestType"].Value != null && !string.IsNullOrEmpty(_appInfo.SynergySettings["VacationRequestType"].Value.ToString()) && int.Parse(_appInfo.SynergySettings["VacationRequestType"].Value.ToString()) == item.RequestType)
                                {
                                    await _navigationService.NavigateToEntity<Guid>("TimeOff", item.RequestID);
                                }
                                else if (_appInfo.SynergySettings["SickRequestType"].Value != null && !string.IsNullOrEmpty(_appInfo.SynergySettings["SickRequestType"].Value.ToString()) && int.Parse(_appInfo.SynergySettings["SickRequestType"].Value.ToString()) == item.RequestType)
                                {
                                    await _navigationService.NavigateToEntity<Guid>("SickLeave", item.RequestID);
                                }
                                else
                                {
                                    await _navigationService.NavigateToEntity<Guid>("Appointment", item.RequestID);
                                }                                
                            }
                            else
                            {
                                // Project hours open the mini card for the request.
                                await _navigationService.NavigateTo<IHourEntryMiniCardViewModel>(new HourEntryMiniCardParameter(){RequestId = item.RequestID, IsNonProjectHour = item.IsNonProject}, null, true);
                            }
                        }
                    }
                    catch { }

                    // The list reloads after every handled tap, also after an error, so changes
                    // made in the opened card show up; the guard is then released.
                    HandleRefreshCommand();
                    _itemTapped = false;
                }
            }
        }

        private void WeekCell_RealizeNewDurationEvent(object sender, HourEntryListItem e)
        {
            if (!doubleTapPreventer)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "RealizeNewDurationTapped");
                doubleTapPreventer = true;

                // A background task clears the flag after 500 ms, so taps within that window are
                // ignored.
                Task task = new Task(new System.Action(() =>
                {
                    Thread.Sleep(500);
                    doubleTapPreventer = false;
                }));
                task.Start();

                var cell = sender as WeekListCellModel;

                // The concrete type is needed to subscribe to DoneTapped.
                var vm = IoC.Container.Resolve<IDurationPickerViewModel>() as DurationPickerViewModel;
                vm.DoneTapped += (object donesender, double donee) =>
                {
                    // The picked duration is written to the item and passed to Realize; a picked
                    // value of 0 takes the plain realize path there.
                    e.Duration = donee;
                    cell.StartBusyStatus();
                    Realize(cell, donee);
                    vm.Close(true);
                };

                // The flyout opens with the item's current duration as its starting value.
                _navigationService.ShowFlyout<IDurationPickerViewModel>(vm, e.Duration);
            }
        }

        private async void Realize(WeekListCellModel cell, double newDuration)
        {
            cell.StartBusyStatus();
            try
            {
                RealizeResult result = null;

                // A positive duration realizes with that duration; 0, as sent by
                // WeekCell_RealizeEvent, realizes without a new duration.
                if(newDuration > 0)
                {
                    result = await _hourEntryRepository.RealizeWithNewDuration(cell.Item.RequestID, newDuration);
                }                
                else
                {
                    result = await _hourEntryRepository.Realize(cell.Item.RequestID);
                }

                // When mandatory fields are missing, the cell's busy state is cancelled and the
                // returned request opens in mandatory action mode instead.
                if (result.ResultType == RealizeResult.RealizeResultType.RealizeResultTypeMandatoryFields)
                {
                    cell.CancelBusyStatus();
                    await _navigationService.NavigateTo<IRequestCardEditViewModel>(new RequestNavigationParameter(result.Request.RequestId, CardMode.MandatoryAction, result.Action), null, true);
                }
                else
                {
                    // Update the duration header of the day
                    var group = WeekList.Where(w => !w.IsCapacityGroup && w.StartDate.Date.Equals(cell.Item.StartDate.Value.Date)).FirstOrDefault();
                    if (group?.ScheduleItem != null)
                    {
                        // The day header is updated locally by adding this cell's duration to the
                        // schedule's realized total, with no reload. This is done only when the
                        // group has a schedule item.
                        group.DurationHeader = $"{PSAHelpers.DurationStringFromQuantity(group.ScheduleItem.TotalRealized + cell.Item.Duration)} / {PSAHelpers.DurationStringFromQuantity(group.ScheduleItem.TotalSchedule)}";
                    }

                    // The cell's duration text comes from the DurationInHourRealized property of
                    // the returned request and becomes empty when the helper gives null.
                    RequestProperty<double?> durationProperty = (RequestProperty<double?>)result.Request.RequestProperties.FirstOrDefault(p => p.Name.Equals("DurationInHourRealized"));
                    if (durationProperty != null)
                    {
                        cell.Duration = PSAHelpers.DurationStringFromQuantity(durationProperty.Value) ?? "";
                    }

                    // Status 1 marks the item as submitted for the cell's display, on each day of the request.
                    cell.Item.Status = 1;
                    cell.FinishBusyStatus();
                    // A request split over several days has one cell per day, and each cell with
                    // the same request id leaves its busy state.
                    foreach (var day in WeekList.SelectMany(g => g).OfType<WeekListCellModel>().Where(c => c.Item.RequestID == cell.Item.RequestID))
                    {
                        day.FinishBusyStatus();
                    }
                    NotificationService.ShowNotificationBarOnly(Translator.Translate("41861", "Your hours have been submitted"), string.Empty, 0);
                }
            }
            catch (Exception ex)
            {
                // On failure only the tapped cell leaves its busy state before the error is
                // reported.
                cell.CancelBusyStatus();
                await Utilities.HandleException(ex);
            }
        }

        private void WeekCell_RealizeEvent(object sender, HourEntryListItem e)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "RealizeTapped");
            Realize(sender as WeekListCellModel, 0);
        }

        /// <summary>
        /// Returns a new list in which each entry spanning several days becomes one item per day
        /// inside the page range. The dates of such input items are clipped in place.
        /// </summary>
        private List<HourEntryListItem> SplitHourEntries(List<HourEntryListItem> list)
        {
            List<HourEntryListItem> realList = new List<HourEntryListItem>();

            foreach (HourEntryListItem item in list)
            {
                // An entry that ends on its start day, or has an empty end date, is kept as it is,
                // times included.
                if( DateHelper.IsSameDay(item.StartDate, item.EndDate) || DateHelper.IsEmptyDate(item.EndDate) )
                {
                    realList.Add(item);
                    continue;
                }

                // A planning's hours show on its first day, a leave's on each day as that day's scheduled hours
                DateTime? firstDay = item.StartDate?.Date;

                // Set the dates to the correct week
                if (item.StartDate < _currentStartofWeek)
                {
                    // Clipping to the page means days before or after the page produce no items;
                    // IsSplit marks the source item as cut.
                    item.StartDate = _currentStartofWeek;
                    item.IsSplit = true;
                }

                if (item.EndDate > _currentEndOfWeek)
                {
                    item.EndDate = _currentEndOfWeek;
                    item.IsSplit = true;
                }

                int daysInHourEntry = 0;
                if(item.StartDate != null && item.EndDate != null)
                {
                    daysInHourEntry = PSAHelpers.DaysBetween(item.StartDate.Value, item.EndDate.Value);
                }
                
                // The loop runs from 0 through the day count, producing count plus one items. For
                // example, if DaysBetween gives 2 for a project entry from Monday 09:00 to
                // Wednesday 17:00 of the shown week with 20 hours, three items result: 20 hours on
                // Monday and 0 on Tuesday and Wednesday.
                for(int i = 0; i <= daysInHourEntry; i++)
                {
                    HourEntryListItem tempItem = new HourEntryListItem();

                    // Day 0 begins at midnight, while later days keep the original time of day;
                    // the schedule lookup uses only the date part either way.
                    DateTime newStartDate = (i != 0) ? item.StartDate.Value.AddDays(i) : item.StartDate.Value.Date.AddDays(i);

                    DateTime? newEndDate = item.EndDate;

                    // Only set the dates when the day is scheduled
                    ScheduleHoursListItem scheduleHours = _schedules.FirstOrDefault(s => s.StartDate.Value.Equals(newStartDate.Date));

                    // Dates are filled only when a schedule row exists for that date; otherwise
                    // StartDate stays null and GetData finds no group for the item. The end is
                    // capped at 23:59:59 on the schedule's end date.
                    if(scheduleHours != null)
                    {
                        if (newStartDate < scheduleHours.StartDate.Value.Date)
                        {
                            newStartDate = scheduleHours.StartDate.Value.Date;
                        }

                        if (newEndDate > scheduleHours.EndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59))
                        {
                            newEndDate = scheduleHours.EndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                        tempItem.StartDate = newStartDate;
                        tempItem.EndDate = newEndDate;
                    }
                    tempItem.IsNonProject = item.IsNonProject;
                    tempItem.RequestID = item.RequestID;
                    tempItem.RequestNumber = item.RequestNumber;
                    tempItem.Description = item.Description;
                    tempItem.AccountID = item.AccountID;
                    tempItem.AccountName = item.AccountName;
                    tempItem.Status = item.Status;
                    tempItem.RequestType = item.RequestType;
                    tempItem.RequestNumber = item.RequestNumber;
                    tempItem.RequestTypeDescription = item.RequestTypeDescription;
                    tempItem.Section = item.Section;
                    // Non-project items such as leave take the day's scheduled hours, or 0 without
                    // a schedule. Project items keep their full duration only on the day matching
                    // the original start date and 0 on the others, so an entry that began before
                    // the page shows 0 on every day.
                    tempItem.Duration = item.IsNonProject ? scheduleHours?.TotalSchedule ?? 0 : newStartDate.Date == firstDay ? item.Duration : 0;
                    realList.Add(tempItem);
                }
            }

            return realList;
        }

        /// <summary>
        /// Command to select the day view
        /// </summary>
        public ICommand DayModeCommand => new Command(OnDayModeTapped);

        private void OnDayModeTapped()
        {
            // The mode is saved before anything else so the buttons, the header check and GetData
            // all read the new value.
            _currentSortingOption = SORTING_DAY;
            _settings.SetStringValue("PSAWeeklistSorting", _currentSortingOption);
            UpdateModeButtons();
            CheckCapacityHeader();
            IsModePanelVisible = false;
            // Day mode shows the JumpToDate itself as its page.
            GetData(true, JumpToDate);
        }

        /// <summary>
        /// Command to select the week view
        /// </summary>
        public ICommand WeekModeCommand => new Command(OnWeekModeTapped);

        private void OnWeekModeTapped()
        {
            _currentSortingOption = SORTING_WEEK;
            _settings.SetStringValue("PSAWeeklistSorting", _currentSortingOption);
            UpdateModeButtons();
            CheckCapacityHeader();
            IsModePanelVisible = false;
            // Week mode moves JumpToDate back to the start of its week.
            GetData(true, DateHelper.StartOfWeek(JumpToDate));

        }

        /// <summary>
        /// Command to jump to today
        /// </summary>
        public ICommand TodayCommand { get; }

        /// <summary>
        /// Handle the today tapped action in the header
        /// </summary>
        public void HandleTodayCommand()
        {
            IsDatePanelVisible = false;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "TodayTapped");
            // The field is written directly, skipping the setter, so the page loads exactly once
            // even when today was already the stored value.
            _jumpToDate = DateTime.Today;
            JumpToSpecificDate();
        }

        /// <summary>
        /// Command to toggle the mode panel
        /// </summary>
        public ICommand ModePanelCommand { get; }

        /// <summary>
        /// Handle the mode panel
        /// </summary>
        public void HandleModePanelCommand()
        {
            // Toggles the panel; choosing a mode or CloseDatePanelCommand also closes it.
            IsModePanelVisible = !IsModePanelVisible;
        }

        /// <summary>
        /// Command to toggle the date panel
        /// </summary>
        public ICommand DatePanelCommand { get; }

        /// <summary>
        /// Handle the change date view tapped
        /// </summary>
        public void HandleDatePanelCommand()
        {
            IsDatePanelVisible = !IsDatePanelVisible;
        }

        /// <summary>
        /// Command to close down the panels
        /// </summary>
        public ICommand CloseDatePanelCommand { get; }
        /// <summary>
        /// Handle the close down of the panels
        /// </summary>
        public void HandleCloseDatePanelCommand()
        {
            // Closes both panels at once.
            IsDatePanelVisible = false;
            IsModePanelVisible = false;
        }

        /// <summary>
        /// Command to add another hour entry
        /// </summary>
        public ICommand AddCommand { get; }

        /// <summary>
        /// Command to make a navigation to capacity planning page
        /// </summary>
        public ICommand CapacityCommand { get; }

        /// <summary>
        /// Command to navigate one page further
        /// </summary>
        public ICommand NextPageCommand { get; }
        /// <summary>
        /// Command to navigate one page back
        /// </summary>
        public ICommand PreviousPageCommand { get; }
        /// <summary>
        /// Command to refresh the list
        /// </summary>
        public ICommand RefreshCommand { get; }

        private bool _isDatePanelVisible;
        /// <summary>
        /// Flag used to show the panel to select a date
        /// </summary>
        public bool IsDatePanelVisible
        {
            get => _isDatePanelVisible;
            private set
            {
                if (_isDatePanelVisible == value)
                {
                    return;
                }

                _isDatePanelVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isModePanelVisible;
        /// <summary>
        /// Flag used to show the panel with the mode Week or Day
        /// </summary>
        public bool IsModePanelVisible
        {
            get => _isModePanelVisible;
            private set
            {
                if (_isModePanelVisible == value)
                {
                    return;
                }

                _isModePanelVisible = value;
                OnPropertyChanged();
            }
        }

        private async void HandleCapacityCommand()
        {
            // The capacity list opens at JumpToDate, which paging and date picking also update.
            await _navigationService.NavigateTo<ICapacityListViewModel>(JumpToDate, null, true);
        }


        private void HandleAddCommand()
        {
            // While the shown page contains today, the new entry is for today; on any other page
            // it is for the first day of that page.
            if (DateHelper.DateIsInRange(DateTime.Today, _currentStartofWeek, _currentEndOfWeek))
            {
                AddHourEntry(DateTime.Today);
            }
            else
            {
                AddHourEntry(_currentStartofWeek);
            }
        }

        private async void AddHourEntry(DateTime? startDate)
        {
            // IsDoingAction blocks repeated taps until the flow below has finished.
            if (AddButton.IsDoingAction)
            {
                return;
            }

            AddButton.IsDoingAction = true;

            // A setting that is not numeric counts as off.
            bool showProjectHours = _appInfo.SynergySettings["ShowProjectHours"].Value != null && int.TryParse(_appInfo.SynergySettings["ShowProjectHours"].Value.ToString(), out int showProjectHoursValue) && showProjectHoursValue == 1;
            bool showNonProjectHours = _appInfo.SynergySettings["ShowNonProjectHours"].Value != null && int.TryParse(_appInfo.SynergySettings["ShowNonProjectHours"].Value.ToString(), out int showNonProjectHoursValue) && showNonProjectHoursValue == 1;

            AnalyticsCore.SendEvent(AnalyticsScreenName, "AddTapped");

            // Start and end are both prefilled with the chosen day.
            List<object> prefilledList = new List<dynamic>()
            {
                new RequestProperty<DateTime?>()
                {
                    Name = "StartDate",
                    Value = startDate,
                    DataType = DataType.Date
                },
                new RequestProperty<DateTime?>()
                {
                    Name = "EndDate",
                    Value = startDate,
                    DataType = DataType.Date
                },
            };

            // With only project hours enabled, the hour entry card opens straight away using the
            // HourPlanningRequestType request type; if that setting cannot be parsed, a message is
            // shown and the flow stops.
            if (showProjectHours && !showNonProjectHours)
            {
                try
                {
                    int requestType = int.Parse(_appInfo.SynergySettings["HourPlanningRequestType"].Value.ToString());
                    RequestProperty<int?> requestTypeObj = new RequestProperty<int?>()
                    {
                        Value = requestType,
                        Name = "RequestType",
                        DataType = DataType.Int
                    };
                    prefilledList.Add(requestTypeObj);
                }
                catch
                {
                    await Utilities.ShowMessage(Translator.TranslateToDo("Request type not found"));
                    AddButton.IsDoingAction = false;
                    return;
                }


                try
                {
                    // The loader returns the card type and entity id used for navigation; a null
                    // result opens nothing.
                    var newCardType = await IoC.Container.Resolve<IEntityLoader<Guid>>("HourEntry").LoadNewEntityCard(prefilledList, "HourEntry");

                    if (newCardType != null)
                    {
                        RequestNavigationParameter param = new RequestNavigationParameter(newCardType.Item2, CardMode.Edit);
                        param.BackTo = this;
                        await _navigationService.NavigateTo(newCardType.Item1, param, null, true);
                    }
                }
                catch (Exception e)
                {
                    await Utilities.ShowMessage(e.Message);
                    AddButton.IsDoingAction = false;
                    return;
                }
            }
            else if (showNonProjectHours || showProjectHours)
            {
                // When non-project hours are enabled, a popup lets the user pick the request type,
                // carrying the same prefilled dates.
                RequestTypeListParameter parameter = new RequestTypeListParameter()
                {
                    PrefillData = prefilledList,
                    BackTo = this
                };

                _navigationService.ShowPopUp<INewHPRSelectionListViewModel>(parameter, true);
            }
            else
            {
                await Utilities.ShowMessage(Translator.Translate("42497", "The options to show project hours or non-project hours are disabled."));
            }

            // A short pause before the add button is enabled again absorbs quick repeated taps.
            await Task.Delay(300);

            AddButton.IsDoingAction = false;
        }

        private void HandleRefreshCommand()
        {
            // Reloads the current page with the refresh spinner.
            GetData(true, _currentStartofWeek);
        }

        private void HandleNextPageCommand()
        {
            // One page is seven days in week mode and one day in day mode. The field is written
            // directly so the setter starts no second load, and the full loader is shown.
            int duration = _currentSortingOption.Equals(SORTING_WEEK) ? 7 : 1;
            _jumpToDate = (_currentStartofWeek.Value.AddDays(duration));
            GetData(false, _jumpToDate);
        }

        private void HandlePreviousPageCommand()
        {
            int duration = _currentSortingOption.Equals(SORTING_WEEK) ? 7 : 1;
            // Same step backwards, seven days or one.
            _jumpToDate = (_currentStartofWeek.Value.AddDays(-duration));
            GetData(false, _jumpToDate);
        }

        private void CheckCapacityHeader()
        {
            // Week mode shows the capacity header and day mode hides it.
            if (_currentSortingOption.Equals(SORTING_WEEK))
            {
                HasCapacityHeader = true;
            }
            else
            {
                HasCapacityHeader = false;
            }
        }

        private void UpdateModeButtons()
        {
            // The selected mode gets SecundaryAccentColor and the other NeutralMedium, both read
            // from the application resources; the mode button shows the selected mode's label and
            // icon.
            if (_currentSortingOption.Equals(SORTING_DAY))
            {
                DayModeColor = (Color)Application.Current.Resources["SecundaryAccentColor"];
                WeekModeColor = (Color)Application.Current.Resources["NeutralMedium"];
                SelectedLabel = DayLabel;
                ModePanelButton.Icon = DayIcon;
            }
            else
            {
                DayModeColor = (Color)Application.Current.Resources["NeutralMedium"];
                WeekModeColor = (Color)Application.Current.Resources["SecundaryAccentColor"];
                SelectedLabel = WeekLabel;
                ModePanelButton.Icon = WeekIcon;
            }
        }
    }
}
