/*
 * Shows a calendar card whose appointments are fetched from the calendar repository one month at a
 * time, merged with public holidays, and kept in one observable collection. A nested sorted list
 * keyed by year, then month, records which months have been fetched. OnDateChanged and
 * OnDateSelected, hooked to the view's events in OnInitialized, use that record to fetch only
 * missing neighbouring months and to fill the per-day list in month mode. Fetched items are merged
 * into Appointments on the main thread by Id. Messages from request screens only flag a reload,
 * which runs the next time the view appears.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Repositories;
using CyveTix.Synergy;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.Constants;
using TorveDor.Request.Controls.Cells;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.DataSources;
using TorveDor.Request.Helpers;
using TorveDor.Request.HourEntry.DataModels;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.HourEntry.Repositories;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.Views;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Input.Calendar.Commands;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;
using MonitorItem = CyveTix.App.Models.MonitorItem;

namespace TorveDor.Request.ViewModels
{
    /// <summary>
    /// Backs the calendar card screen. View must be assigned before OnInitialized runs, because
    /// that is the only place the view's date events are hooked up.
    /// </summary>
    public class CalendarCardViewModel : BaseViewModel, ICalendarViewModel
    {
        private readonly ICalendarRepository _calendarRepository;
        /// <summary>
        /// Used only to load public holidays in GetPublicHolidays.
        /// </summary>
        private IHourEntryRepository _hourEntryRepository;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Holds the persisted view mode, read at construction and written by SelectedViewMode and
        /// SetViewMode.
        /// </summary>
        private readonly IRequestSettingsDataSource _settings;
        private readonly IApplicationInfo _appInfo;
        /// <summary>
        /// Read only for the list of tips already shown, in OnInitialized.
        /// </summary>
        private readonly ISettingsDataSource _coreSettings;

        /// <summary>
        /// Outer key is the year and inner key is the month. A month counts as fetched as soon as
        /// its key exists. Example: loading a date in January with one month either side adds month
        /// 12 under the previous year and months 1 and 2 under the current year. The record is
        /// cleared by GetInitialData and before a reload in OnViewIsAppearing.
        /// </summary>
        private readonly SortedList<int, SortedList<int, MonthData>> _retrievedCalendarData;
        /// <summary>
        /// OnDateSelected writes this field directly, which skips the setter's side effects on the
        /// view and the date panel.
        /// </summary>
        private DateTime _selectedDate;
        /// <summary>
        /// Set by the two MessagingCenter subscriptions and read in OnViewIsAppearing to decide
        /// whether to reload.
        /// </summary>
        private bool _needsRefresh;
        CalendarViewMode _selectedViewMode;
        /// <summary>
        /// True after a back press and cleared when the view appears again. While it is set,
        /// RetrieveCalendarItems returns null on an exception without passing it to the shared
        /// handler.
        /// </summary>
        bool _isClosed;
        private List<PublicHolidayData> publicHolidays;

        /// <summary>
        /// Caches the holidays for one year; GetPublicHolidays decides when to reload it.
        /// </summary>
        private List<PublicHolidayData> PublicHolidays
        {
            get => publicHolidays;
            set
            {
                if (Equals(publicHolidays, value))
                {
                    return;
                }

                publicHolidays = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Builds the buttons, collections and title bar, restores the saved view mode and
        /// subscribes to refresh messages. It fetches no data; loading starts in OnInitialized.
        /// </summary>
        public CalendarCardViewModel(ICalendarRepository calendarRepository,
            IApplicationInfo applicationInfo,
            IHourEntryRepository hourEntryRepository,
            INavigationService navigationService,
            IRequestSettingsDataSource settings,
            ISettingsDataSource coreSettings)
        {
            AnalyticsScreenName = "CalendarCard";
            _calendarRepository = calendarRepository;
            _navigationService = navigationService;
            _hourEntryRepository = hourEntryRepository;
            _settings = settings;
            _coreSettings = coreSettings;
            _appInfo = applicationInfo;

            _retrievedCalendarData = new SortedList<int, SortedList<int, MonthData>>();

            // NewAppointmentCommand returns a new Command on every read, so the button keeps the
            // single instance read here.
            NewAppointmentButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus))
            {
                Command = NewAppointmentCommand
            };

            ModeButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(GetType(), RequestIcons.AgendaView))
            {
                Command = ModeChangeCommand
            };

            SelectDateButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(GetType(), RequestIcons.GoToDate))
            {
                Command = SelectDateCommand
            };

            Appointments = new ObservableRangeCollection<RequestAppointment>();
            DayAppointments = new ObservableCollection<AppointmentCellModel>();

            NoDataFoundLabel = Translator.Translate("40516", "There are no appointments for this day.");
            // Two rows suit day and agenda mode. SetViewMode drops this to one row in month mode
            // to make room for the day list.
            RowSpan = 2;
            IsLoadingOverlayVisible = false;

            // Both handlers only set a flag, so several messages while the calendar is hidden
            // cause just one reload when it appears. Both subscriptions are removed in
            // OnViewDestroyed.
            MessagingCenter.Subscribe<BaseRequestViewModel>(this, "WorkflowRefresh", sender =>
            {
                _needsRefresh = true;
            });

            MessagingCenter.Subscribe<BaseRequestViewModel, TorveDor.Request.Models.Request>(this, "RequestEdited", (sender, request) =>
            {
                _needsRefresh = true;
            });

            // Agenda mode is reported as unsupported when the runtime platform string is "UWP".
            IsAgendaSupported = !Device.RuntimePlatform.Equals("UWP");
            _selectedDate = DateTime.Today;
            _selectedViewMode = _settings.CalendarViewMode;
            Titlebar = new TitlebarViewModel(Translator.Translate("8422", "Calendar"));
            // Buttons are added in order: date picker, then mode switch, then refresh.
            Titlebar.AddRightButton(SelectDateButton);
            Titlebar.AddRightButton(ModeButton);


            RefreshCommand = new Command(() => { HandleRefreshCommand(); });
            Titlebar.AddRightButton(
                SvgIconLoader.GetStream(CoreIcons.Refresh),
                Translator.Translate("8746", "Refresh"), RefreshCommand);

#pragma warning disable CS0612 // Type or member is obsolete
            // Only UWP, Android and iOS get an explicit colour; on any other platform the property
            // keeps its default value.
            if (Device.RuntimePlatform.Equals(Device.UWP) || Device.RuntimePlatform.Equals(Device.Android))
#pragma warning restore CS0612 // Type or member is obsolete
            {
                SelectedCellTextColor = (Color)Application.Current.Resources["NeutralSuperDark"];
            }
            else if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                SelectedCellTextColor = Color.White;
            }
        }

        public bool IsAgendaSupported { get; }

        private Color selectedCellTextColor;
        public Color SelectedCellTextColor
        {
            get => selectedCellTextColor;
            set
            {
                if (selectedCellTextColor == value)
                {
                    return;
                }

                selectedCellTextColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each of the three icon properties calls the loader on every read; SetViewMode assigns
        /// one of them to ModeButton.Icon.
        /// </summary>
        public Stream MonthIcon => SvgIconLoader.GetStream(GetType(), RequestIcons.MonthView);
        public Stream DayIcon => SvgIconLoader.GetStream(GetType(), RequestIcons.DayView);
        public Stream AgendaIcon => SvgIconLoader.GetStream(GetType(), RequestIcons.AgendaView);

        private bool isDataLoading;
        /// <summary>
        /// True while RetrieveMonth awaits the repository, and false once the result has been
        /// handed on.
        /// </summary>
        public bool IsDataLoading
        {
            get => isDataLoading;
            set
            {
                if (isDataLoading == value)
                {
                    return;
                }

                isDataLoading = value;
                OnPropertyChanged();
            }
        }

        private bool isLoadingOverlayVisible;
        /// <summary>
        /// Shown while a reload runs in OnViewIsAppearing and while navigating from a tapped
        /// appointment.
        /// </summary>
        public bool IsLoadingOverlayVisible
        {
            get => isLoadingOverlayVisible;
            set
            {
                if (isLoadingOverlayVisible == value)
                {
                    return;
                }

                isLoadingOverlayVisible = value;
                OnPropertyChanged();
            }
        }

        public TitlebarViewModel Titlebar { get; }

        public RoundButtonViewModel NewAppointmentButton { get; }

        private IconLabelButtonViewModel modeButton;
        public IconLabelButtonViewModel ModeButton
        {
            get => modeButton;
            set
            {
                if (Equals(modeButton, value))
                {
                    return;
                }

                modeButton = value;
                OnPropertyChanged();
            }
        }

        private IconLabelButtonViewModel selectDateButton;
        public IconLabelButtonViewModel SelectDateButton
        {
            get => selectDateButton;
            set
            {
                if (Equals(selectDateButton, value))
                {
                    return;
                }

                selectDateButton = value;
                OnPropertyChanged();
            }
        }

        private ICalendarView view;
        /// <summary>
        /// The command properties create new Command objects on every read, so raising change
        /// notices for them makes bindings pick up fresh commands once a view is attached.
        /// </summary>
        public ICalendarView View
        {
            get => view;
            set
            {
                if (Equals(view, value))
                {
                    return;
                }

                view = value;
                OnPropertyChanged(nameof(ModeChangeCommand));
                OnPropertyChanged(nameof(SelectDateCommand));
                OnPropertyChanged(nameof(TodayCommand));
                OnPropertyChanged(nameof(View));
            }
        }

        private ObservableRangeCollection<RequestAppointment> appointments;
        /// <summary>
        /// Replaced with an empty collection by GetInitialData. Otherwise it only grows, through
        /// AddRange calls made on the main thread.
        /// </summary>
        public ObservableRangeCollection<RequestAppointment> Appointments
        {
            get => appointments;
            set
            {
                if (Equals(appointments, value))
                {
                    return;
                }

                appointments = value;
                OnPropertyChanged(nameof(Appointments));
            }
        }

        private ObservableCollection<AppointmentCellModel> dayAppointments;
        /// <summary>
        /// Filled by FillDayAppointments, and only in month mode.
        /// </summary>
        public ObservableCollection<AppointmentCellModel> DayAppointments
        {
            get => dayAppointments;
            set
            {
                if (Equals(dayAppointments, value))
                {
                    return;
                }

                dayAppointments = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Its PersonId switches fetching to the person-specific repository call. Its Parameters
        /// dictionary may supply the view model to return to after creating an appointment.
        /// </summary>
        public CalendarMonitorItem Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                OnPropertyChanged(nameof(NewAppointmentCommand));
                OnPropertyChanged();
            }
        }

        private bool isDatePanelVisible;
        /// <summary>
        /// OnModeChanged and OnSelectDateTapped each close the other panel before showing their
        /// own, so at most one panel is shown at a time through those commands.
        /// </summary>
        public bool IsDatePanelVisible
        {
            get => isDatePanelVisible;
            set
            {
                if (isDatePanelVisible == value)
                {
                    return;
                }

                isDatePanelVisible = value;
                OnPropertyChanged(nameof(SelectDateCommand));
                OnPropertyChanged();
            }
        }

        private bool isModePanelVisible;
        public bool IsModePanelVisible
        {
            get => isModePanelVisible;
            set
            {
                if (isModePanelVisible == value)
                {
                    return;
                }

                isModePanelVisible = value;
                OnPropertyChanged(nameof(ModeChangeCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed on each read, so it reflects the current day whenever the binding is refreshed.
        /// </summary>
        public string TodayNumberLabel => DateTime.Today.Day.ToString();
        public string TodayMonthLabel => DateHelper.ShortMonthName(DateTime.Today);
        public string JumpToDateLabel => Translator.Translate("7548", " Select Date");
        public string DayLabel => Translator.Translate("5933", "Day");
        public string MonthLabel => Translator.Translate("5935", "Month");
        public string AgendaLabel => Translator.Translate("24737", "List");
        private string currentDateLabel;
        /// <summary>
        /// Holds the long date string of the selected date and is set by both view event handlers.
        /// </summary>
        public string CurrentDateLabel
        {
            get => currentDateLabel;
            set
            {
                if (string.Equals(currentDateLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                currentDateLabel = value;
                OnPropertyChanged();
            }
        }

        private Color dayModeColor;
        private CalendarMonitorItem _parameter;

        /// <summary>
        /// SetViewMode gives the accent colour to the active mode and the neutral colour to the
        /// other two.
        /// </summary>
        public Color DayModeColor
        {
            get => dayModeColor;
            set
            {
                if (dayModeColor == value)
                {
                    return;
                }

                dayModeColor = value;
                OnPropertyChanged();
            }
        }

        private Color monthModeColor;
        public Color MonthModeColor
        {
            get => monthModeColor;
            set
            {
                if (monthModeColor == value)
                {
                    return;
                }

                monthModeColor = value;
                OnPropertyChanged();
            }
        }

        private Color agendaModeColor;
        public Color AgendaModeColor
        {
            get => agendaModeColor;
            set
            {
                if (agendaModeColor == value)
                {
                    return;
                }

                agendaModeColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter saves the mode only when it changes, but it calls SetViewMode every time.
        /// Reassigning the same mode therefore still reapplies the colours and the icon and refills
        /// the day list.
        /// </summary>
        public CalendarViewMode SelectedViewMode
        {
            get => _selectedViewMode;
            set
            {
                if (_selectedViewMode != value)
                {
                    _selectedViewMode = value;
                    OnPropertyChanged(nameof(SelectedViewMode));
                    _settings.CalendarViewMode = value;
                }

                SetViewMode(value);
            }
        }

        /// <summary>
        /// An equal value returns early and touches nothing else. A new value is pushed to the view
        /// and also hides the date panel, so picking a date from that panel closes it.
        /// </summary>
        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                if (DateTime.Equals(_selectedDate, value))
                {
                    return;
                }

                _selectedDate = value;
                OnPropertyChanged(nameof(NewAppointmentCommand));
                OnPropertyChanged(nameof(SelectedDate));

                View?.SetDate(value);
                HideDatePanel();
            }
        }

        private bool areDayAppointmentsVisible;
        /// <summary>
        /// Set true only for month mode, by SetViewMode.
        /// </summary>
        public bool AreDayAppointmentsVisible
        {
            get => areDayAppointmentsVisible;
            set
            {
                if (areDayAppointmentsVisible == value)
                {
                    return;
                }

                areDayAppointmentsVisible = value;
                OnPropertyChanged();
            }
        }

        private int rowSpan;
        public int RowSpan
        {
            get => rowSpan;
            set
            {
                if (rowSpan == value)
                {
                    return;
                }

                rowSpan = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hooks the view events only if View is already set. The mode is applied twice, once
        /// through the setter and once directly. The mode tip is shown until its id appears in the
        /// list of read tips. The first load is posted to the main thread after a one-second delay:
        /// it fetches today's month with one month either side, then scrolls the view to today.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            if (View != null)
            {
                View.DisplayDateChanged += OnDateChanged;
                View.DateSelected += OnDateSelected;
            }

            SelectedDate = DateTime.Today;
            SelectedViewMode = _settings.CalendarViewMode;
            SetViewMode(SelectedViewMode);

            if (!_coreSettings.TipsRead.Contains(RequestTooltips.CalendarModes))
            {
                ShowTip(RequestTooltips.CalendarModes,
                    Translator.Translate("43932", "You can switch the view mode of your calendar here."),
                    LayoutOptions.End,
                    LayoutOptions.Start,
                    new Thickness(16, 48, 16, 16),
                    TipHelper.TipDirection.Up,
                    LayoutOptions.End);
            }

            // This clears the generic busy flag before data arrives. IsDataLoading tracks the
            // actual fetch.
            IsLoading = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(1000);
                await GetInitialData(DateTime.Today);
                View?.ScrollTo(DateTime.Today);
            });
        }

        /// <summary>
        /// Reopening clears the closed flag so fetch errors are reported again. When a message has
        /// flagged a refresh, the fetched-month record and the appointments are rebuilt around the
        /// selected date behind the overlay. On iOS tablets the sliding menu is locked here and
        /// unlocked in OnViewIsDisappearing.
        /// </summary>
        protected override async void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            _isClosed = false;
            if (_needsRefresh)
            {
                IsLoadingOverlayVisible = true;
                _retrievedCalendarData.Clear();
                await GetInitialData(_selectedDate);
                IsLoadingOverlayVisible = false;
            }

            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet)
            {
                SetSlidingMenuLocked(true);
            }
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            // Asks the repository to stop its pending calendar work when the calendar leaves the
            // screen.
            _calendarRepository.Cancel();
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet)
            {
                SetSlidingMenuLocked(false);
            }
        }

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();
            // Removes the two subscriptions made in the constructor so the destroyed view model no
            // longer receives messages.
            MessagingCenter.Unsubscribe<BaseRequestViewModel>(this, "WorkflowRefresh");
            MessagingCenter.Unsubscribe<BaseRequestViewModel, TorveDor.Request.Models.Request>(this, "RequestEdited");
        }

        private ICommand refreshCommand;
        public ICommand RefreshCommand
        {
            get => refreshCommand;
            set
            {
                if (Equals(refreshCommand, value))
                {
                    return;
                }

                refreshCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reloads around the selected date like the appearing refresh, but without the overlay and
        /// regardless of the refresh flag.
        /// </summary>
        private async void HandleRefreshCommand()
        {
            await GetInitialData(_selectedDate);
        }

        public ICommand DayModeCommand => new Command(OnDayModeTapped);

        /// <summary>
        /// Each of the three mode handlers sets the mode through the setter, which applies it and
        /// saves it, then fades out the mode panel.
        /// </summary>
        private void OnDayModeTapped()
        {
            SelectedViewMode = CalendarViewMode.Day;
            HideModePanel();
        }

        public ICommand MonthModeCommand => new Command(OnMonthModeTapped);

        private void OnMonthModeTapped()
        {
            SelectedViewMode = CalendarViewMode.Month;
            HideModePanel();
        }

        public ICommand AgendaModeCommand => new Command(OnAgendaModeTapped);

        private void OnAgendaModeTapped()
        {
            SelectedViewMode = CalendarViewMode.Agenda;
            HideModePanel();
        }

        public ICommand AppointmentTapCommand => new Command<AppointmentTapCommandContext>(OnAppointmentTapped);
        /// <summary>
        /// Private appointments are ignored. Otherwise the Id string is parsed as a Guid, and the
        /// busy flag and overlay are kept on until navigation returns.
        /// </summary>
        private async void OnAppointmentTapped(AppointmentTapCommandContext appointment)
        {
            if (appointment.Appointment is RequestAppointment app && !app.IsPrivate)
            {
                app.IsBusy = true;
                IsLoadingOverlayVisible = true;
                var id = Guid.Parse(app.Id);
                CyveTix.Helpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
                await _navigationService.NavigateToEntity(nameof(Appointment), id);
                app.IsBusy = false;
                IsLoadingOverlayVisible = false;
            }
        }

        public ICommand DayAppointmentTapCommand => new Command<AppointmentCellModel>(OnDayAppointmentTapped);
        private async void OnDayAppointmentTapped(AppointmentCellModel cell)
        {
            // A cell with an empty Guid has no entity to open, so the tap does nothing.
            if (cell.Guid == Guid.Empty)
            {
                return;
            }

            cell.IsBusy = true;
            IsLoadingOverlayVisible = true;
            CyveTix.Helpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
            await _navigationService.NavigateToEntity(nameof(Appointment), cell.Guid);
            cell.IsBusy = false;
            IsLoadingOverlayVisible = false;
        }

        public ICommand NewAppointmentCommand => new Command(HandleNewAppointmentCommand);

        /// <summary>
        /// Prefills both the start and the end of the new request with the selected date as
        /// date-typed values. The screen to return to is the "BackToViewModel" entry of Parameter
        /// when it holds a BaseViewModel; otherwise it is this calendar.
        /// </summary>
        private void HandleNewAppointmentCommand()
        {
            List<object> prefillData = new List<object>
            {
                new RequestProperty<DateTime?>()
                {
                    Name = "StartDate",
                    Value = _selectedDate,
                    DataType = CyveTix.Synergy.DataModels.DataType.Date
                },
                new RequestProperty<DateTime?>()
                {
                    Name = "EndDate",
                    Value = _selectedDate,
                    DataType = CyveTix.Synergy.DataModels.DataType.Date
                }
            };
            BaseViewModel backToViewModel = null;
            if (Parameter?.Parameters != null)
            {
                backToViewModel = Parameter.Parameters.ContainsKey("BackToViewModel") ? Parameter.Parameters["BackToViewModel"] as BaseViewModel : null;
            }

            if (backToViewModel == null)
            {
                backToViewModel = this;
            }
            _navigationService.NavigateTo<IRequestTypeListViewModel>(new RequestTypeListParameter() { Mode = RequestTypeListMode.Calendar, PrefillData = prefillData, BackTo = backToViewModel });
        }

        public ICommand ModeChangeCommand => new Command(OnModeChanged);
        /// <summary>
        /// Closes the date panel first and then toggles the mode panel. Showing sets the flag, then
        /// fades from opacity 0 to 1 over 250 ms. Hiding goes through HideModePanel, which clears
        /// the flag only after the fade-out.
        /// </summary>
        private void OnModeChanged()
        {
            IsDatePanelVisible = false;
            if (IsModePanelVisible)
            {
                HideModePanel();
            }
            else
            {
                IsModePanelVisible = true;
                var datePanel = (View as CalendarCardView)?.GetModePanel();
                datePanel.Opacity = 0;
                datePanel.FadeTo(1, 250);
            }
        }

        public ICommand SelectDateCommand => new Command(OnSelectDateTapped);
        /// <summary>
        /// Mirrors OnModeChanged for the date panel: it closes the mode panel, then toggles the
        /// date panel with the same 250 ms fade.
        /// </summary>
        public void OnSelectDateTapped()
        {
            IsModePanelVisible = false;
            if (IsDatePanelVisible)
            {
                HideDatePanel();
            }
            else
            {
                IsDatePanelVisible = true;
                var datePanel = (View as CalendarCardView)?.GetDatePanel();
                datePanel.Opacity = 0;
                datePanel.FadeTo(1, 250);
            }
        }

        public ICommand CloseDatePanelCommand => new Command(OnCloseDatePanelCommand);
        /// <summary>
        /// Both close handlers leave both panels hidden, but only the named panel fades out; the
        /// other is switched off at once.
        /// </summary>
        public void OnCloseDatePanelCommand()
        {
            HideDatePanel();
            IsModePanelVisible = false;
        }

        public ICommand CloseModePanelCommand => new Command(OnCloseModePanelCommand);
        public void OnCloseModePanelCommand()
        {
            HideModePanel();
            IsDatePanelVisible = false;
        }

        public ICommand TodayCommand => new Command(OnTodayCommand);
        /// <summary>
        /// Moves the view to today without assigning SelectedDate here.
        /// </summary>
        public void OnTodayCommand()
        {
            CyveTix.Helpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "TodayTapped");
            HideDatePanel();
            View.SetDate(DateTime.Today);
        }

        /// <summary>
        /// The flag is cleared only after the 250 ms fade completes, so the panel stays in the
        /// layout while it fades.
        /// </summary>
        private async void HideModePanel()
        {
            await (View as CalendarCardView)?.GetModePanel().FadeTo(0, 250);
            IsModePanelVisible = false;
        }

        private async void HideDatePanel()
        {
            await (View as CalendarCardView)?.GetDatePanel().FadeTo(0, 250);
            IsDatePanelVisible = false;
        }

        /// <summary>
        /// Replaces the appointment collection and loads the month of date together with the month
        /// before and the month after. The bookkeeping is cleared here as well, so months scrolled
        /// to later are fetched again rather than shown empty.
        /// </summary>
        private async Task GetInitialData(DateTime date)
        {
            Appointments = new ObservableRangeCollection<RequestAppointment>();
            _retrievedCalendarData.Clear();
            // One month before and one after gives three marked months. Example: for a date in
            // January, month 12 of the previous year, month 1 and month 2 are fetched and
            // recorded.
            await RetrieveMonth(date, 1, 1);
        }

        #region DoubleBackPress

        public override bool OnBackButtonPressed()
        {
            // Marks the calendar as closing so fetches that fail afterwards return null without
            // reporting.
            _isClosed = true;
            return base.OnBackButtonPressed();
        }

        #endregion

        private async void PrefetchData()
        {
            var forwardStart = DateTime.Today.AddMonths(2);
            var backwardsStart = DateTime.Today.AddMonths(-2);
            for (int i = 0; i < 12; i++)
            {
                var items = new List<CalendarListItem>();
                var newForwardMonth = forwardStart.AddMonths(i);
                var newBackwardsMonth = backwardsStart.AddMonths(i * -1);
                var result = await RetrieveCalendarItems(newForwardMonth, 0, 0);
                if (result != null)
                {
                    items.AddRange(result);
                }

                result = await RetrieveCalendarItems(newBackwardsMonth, 0, 0);
                if (result != null)
                {
                    items.AddRange(result);
                }

                ProcessCalendarResult(items);
            }
        }

        /// <summary>
        /// Reduces both dates to the first of their month, except in agenda mode, where the day is
        /// kept. As a result any month change, and in agenda mode any day change, counts as
        /// movement. Example in month mode: moving from the 31st of month 4 to the 1st of month 5
        /// compares the first of month 4 with the first of month 5, so change is 1. The view is
        /// scrolled to the new date in every case.
        /// </summary>
        private async void OnDateChanged(DateTime oldDate, DateTime newDate)
        {
            DateTime comparableOldDate = new DateTime(oldDate.Year, oldDate.Month, SelectedViewMode == CalendarViewMode.Agenda ? oldDate.Day : 1);
            DateTime comparableNewDate = new DateTime(newDate.Year, newDate.Month, SelectedViewMode == CalendarViewMode.Agenda ? newDate.Day : 1);

            int change = comparableNewDate.CompareTo(comparableOldDate);
            // Goes through the setter, so the view gets the date and the date panel closes.
            SelectedDate = newDate;
            CurrentDateLabel = _selectedDate.ToLongDateString();
            if (change != 0)
            {
                if (NeedsRetrieve(comparableNewDate))
                {
                    // An unfetched target month is loaded together with whichever neighbours are
                    // missing. Example: month 5 is new, month 4 is missing and month 6 is already
                    // recorded, so the call is RetrieveMonth(month 5, 1, 0).
                    await RetrieveMonth(comparableNewDate, NeedsRetrieve(comparableNewDate.AddMonths(-1)) ? 1 : 0,
                        NeedsRetrieve(comparableNewDate.AddMonths(1)) ? 1 : 0);
                }
                else if (change > 0)
                {
                    if (NeedsRetrieve(comparableNewDate.AddMonths(1)))
                    {
                        await RetrieveMonth(comparableNewDate.AddMonths(1), 0, 0);
                    }
                }
                else if (change < 0)
                {
                    if (NeedsRetrieve(comparableNewDate.AddMonths(-1)))
                    {
                        await RetrieveMonth(comparableNewDate.AddMonths(-1), 0, 0);
                    }
                }

                // Agenda mode lists further ahead, so it also makes sure the month two ahead is
                // loaded.
                if (SelectedViewMode == CalendarViewMode.Agenda && NeedsRetrieve(comparableNewDate.AddMonths(2)))
                {
                    await RetrieveMonth(comparableNewDate.AddMonths(2), 0, 0);
                }
            }
            View?.ScrollTo(newDate);
        }

        /// <summary>
        /// Writes the field directly rather than through SelectedDate, so no date is pushed back to
        /// the view and no panel animation starts while the view reports its own selection.
        /// </summary>
        private void OnDateSelected(DateTime newDate)
        {
            _selectedDate = newDate;
            CurrentDateLabel = _selectedDate.ToLongDateString();
            FillDayAppointments();
        }

        /// <summary>
        /// An appointment is listed when its start date is on or before the selected day and its
        /// end date is on or after it. Example: an appointment from the 3rd to the 5th appears on
        /// the 3rd, the 4th and the 5th. Outside month mode the list stays empty, so NoDataFound
        /// becomes true.
        /// </summary>
        private void FillDayAppointments()
        {
            DayAppointments.Clear();
            if (SelectedViewMode == CalendarViewMode.Month)
            {
                foreach (var appointment in Appointments.Where(x => x.StartDate.Date.CompareTo(_selectedDate) <= 0 && x.EndDate.Date.CompareTo(_selectedDate) >= 0).ToList())
                {
                    var appointmentCell = new AppointmentCellModel(appointment, _selectedDate);
                    DayAppointments.Add(appointmentCell);
                }
            }

            NoDataFound = !DayAppointments.Any();
        }

        /// <summary>
        /// Only the presence of the keys is checked; the stored MonthData is not read. A month once
        /// recorded therefore counts as fetched until the record is cleared.
        /// </summary>
        private bool NeedsRetrieve(DateTime date)
        {
            if (!_retrievedCalendarData.ContainsKey(date.Year))
            {
                return true;
            }

            if (!_retrievedCalendarData[date.Year].ContainsKey(date.Month))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the number of items fetched, or 0 when the fetch failed and returned null.
        /// </summary>
        private async Task<int> RetrieveMonth(DateTime date, int monthsBefore, int monthsAfter)
        {
            IsDataLoading = true;
            var list = await RetrieveCalendarItems(date, monthsBefore, monthsAfter);
            if (list != null)
            {
                ProcessCalendarResult(list);
            }

            IsDataLoading = false;
            return list?.Count ?? 0;
        }

        /// <summary>
        /// Builds the range from the first of the month. Example: a date in month 5 with 1 and 1
        /// gives realStart as the first of month 4, realEnd as the first of month 7, and end as the
        /// last day of month 6. Holidays are added straight to Appointments rather than returned.
        /// Months are recorded only after both calls succeed, so a failure leaves them to be
        /// fetched again.
        /// </summary>
        private async Task<List<CalendarListItem>> RetrieveCalendarItems(DateTime date, int monthsBefore, int monthsAfter)
        {
            try
            {
                var retrievedItems = new List<CalendarListItem>();
                List<CalendarListItem> publicHolidayAppointments;

                var start = new DateTime(date.Year, date.Month, 1);
                var realStart = start.AddMonths(monthsBefore * -1);
                var realEnd = start.AddMonths(1 + monthsAfter);

                var end = realEnd.AddDays(-1);

                // With a person, the repository gets the date and month counts and works out the
                // range itself; without one, it gets the computed start and end.
                if (Parameter?.PersonId != null)
                {
                    publicHolidayAppointments = await GetPublicHolidays(date: date, personId: Parameter?.PersonId);
                    retrievedItems.AddRange(await _calendarRepository.GetCalendarItemsInMonthForPerson(date, monthsBefore, monthsAfter, (int)Parameter.PersonId));
                }
                else
                {
                    publicHolidayAppointments = await GetPublicHolidays(date, null);
                    retrievedItems.AddRange(await _calendarRepository.GetCalendarItems(realStart, end));
                }

                if (publicHolidayAppointments != null && publicHolidayAppointments.Count > 0)
                {
                    addPublicHoliday(publicHolidayAppointments);
                }

                // Records the month of date and each month on either side that was requested,
                // matching the range sent to the repository.
                SaveTheDate(date);
                for (int i = 1; i <= monthsBefore; i++)
                {
                    SaveTheDate(date.AddMonths(i * -1));
                }

                for (int i = 1; i <= monthsAfter; i++)
                {
                    SaveTheDate(date.AddMonths(i));
                }
                return retrievedItems;
            }
            catch (Exception exception)
            {
                // After a back press the error is dropped. Otherwise it goes to the shared
                // handler, and the method still returns null.
                if (_isClosed)
                {
                    return null;
                }

                await Utilities.HandleException(exception);
            }

            return null;
        }

        /// <summary>
        /// Fills a calendar appointment from a calendar item: a request the user may not open is
        /// shown as private, a whole day as all day.
        /// </summary>
        private void SetAppointment(RequestAppointment appointment, CalendarListItem item)
        {
            appointment.Id = item.Id;
            appointment.Title = item.Description;
            appointment.Detail = item.AccountName;
            appointment.AccountName = item.AccountName;
            appointment.IsAccountVisible = !string.IsNullOrEmpty(item.AccountName);
            // A missing start becomes DateTime.MinValue, and a missing end collapses to the start.
            appointment.StartDate = item.StartDate ?? DateTime.MinValue;
            appointment.EndDate = item.EndDate ?? appointment.StartDate;
            appointment.IsAllDay = DateHelper.IsAllDay(item.StartDate, item.EndDate);
            appointment.IsPrivate = !item.HasRightsToSeeTheLink;
            // An override colour wins, and holidays set one. Otherwise the type colour is OR'd
            // with 0xFF000000 to force full opacity: 0x3366CC becomes 0xFF3366CC.
            appointment.Color = item.overrideColor ?? Color.FromUint(0xFF000000 | (uint)item.RequestTypeColor);
            appointment.Duration = appointment.IsAllDay
                ? Translator.Translate("39697", "all day")
                : $"{DateHelper.TimeOnlyFromDate(appointment.StartDate)} - {DateHelper.TimeOnlyFromDate(appointment.EndDate)}";
            // Example: 9:00 to 10:00 is one line, 9:00 to 10:30 takes more lines, and a holiday,
            // spanning a day less one tick, takes more lines.
            appointment.OneLine = appointment.EndDate - appointment.StartDate <= TimeSpan.FromHours(1);
            appointment.MoreLines = !appointment.OneLine;
        }

        /// <summary>
        /// Holiday items have no Id, so the Id match in ProcessCalendarResult cannot catch repeats.
        /// Here a holiday is skipped when an appointment with the same title and start already
        /// exists. The check runs against Appointments only, and the work runs on the main thread.
        /// </summary>
        private void addPublicHoliday(List<CalendarListItem> list)
        {
            var newAppointments = new List<RequestAppointment>();
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var item in list)
                {
                    var existingAppointment = Appointments.FirstOrDefault(x => x.Title != null && x.Title.Equals(item.Description) && x.StartDate.Equals(item.StartDate));

                    if (existingAppointment == null)
                    {
                        var newAppointment = new RequestAppointment();
                        SetAppointment(newAppointment, item);
                        newAppointments.Add(newAppointment);
                    }
                }

                if (newAppointments.Any())
                {
                    Appointments.AddRange(newAppointments);
                }
            });
        }

        /// <summary>
        /// The cache is reloaded when it is null or empty, or when any entry falls outside date's
        /// year. Example: entries cached for one year and a date in the next year cause a fetch,
        /// while further months of the same year reuse the cache. Each holiday becomes an item
        /// spanning its whole day.
        /// </summary>
        private async Task<List<CalendarListItem>> GetPublicHolidays(DateTime date, int? personId)
        {
            List<CalendarListItem> list = new List<CalendarListItem>();
            if (PublicHolidays == null || !PublicHolidays.Any() || PublicHolidays.Any(t => t.Date.Year != date.Year))
            {
                PublicHolidays = await _hourEntryRepository.GetPublicHoliday(date, personId);
            }

            foreach (PublicHolidayData item in PublicHolidays)
            {
                CalendarListItem newAppointment = new CalendarListItem();

                newAppointment.StartDate = item.Date;
                // Ends one tick before the next midnight, keeping the holiday within its own day.
                newAppointment.EndDate = item.Date.AddDays(1).AddTicks(-1);
                newAppointment.overrideColor = (Color)Application.Current.Resources["AccentColor"];
                newAppointment.Description = item.Description;
                // Marks holidays as viewable so SetAppointment does not show them as private.
                newAppointment.HasRightsToSeeTheLink = true;

                list.Add(newAppointment);
            }

            return list;
        }

        /// <summary>
        /// Creates the year entry on first use and stores a fresh MonthData stamped with the
        /// current time, replacing any earlier entry for that month.
        /// </summary>
        private void SaveTheDate(DateTime date)
        {
            if (!_retrievedCalendarData.ContainsKey(date.Year))
            {
                _retrievedCalendarData.Add(date.Year, new SortedList<int, MonthData>());
            }

            var months = _retrievedCalendarData[date.Year];
            if (!months.ContainsKey(date.Month))
            {
                months.Add(date.Month, new MonthData { IsDataRetrieved = true, Month = date.Month, RetrievedDate = DateTime.Now });
            }
            else
            {
                months[date.Month] = new MonthData { IsDataRetrieved = true, Month = date.Month, RetrievedDate = DateTime.Now };
            }
        }

        /// <summary>
        /// Null or empty input does nothing, not even a day-list refresh. Items are sorted by start
        /// and then merged on the main thread. An item missing a start or end is skipped. An item
        /// whose Id matches an existing appointment updates it in place; the rest are appended in
        /// one AddRange. After merging, the day list is refilled and the selected date is pushed
        /// back to the view.
        /// </summary>
        private void ProcessCalendarResult(IReadOnlyCollection<CalendarListItem> result)
        {
            if (result != null && result.Any())
            {
                // The sorted copy is materialised before the dispatch, so the posted work sees a
                // fixed list.
                var items = result.OrderBy(x => x.StartDate).ToList();
                var newAppointments = new List<RequestAppointment>();
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var item in items)
                    {
                        if (item.StartDate.HasValue && item.EndDate.HasValue)
                        {
                            var existingAppointment = Appointments.FirstOrDefault(x => x.Id != null && x.Id.Equals(item.Id));

                            if (existingAppointment == null)
                            {
                                var newAppointment = new RequestAppointment();
                                SetAppointment(newAppointment, item);
                                newAppointments.Add(newAppointment);
                            }
                            else
                            {
                                SetAppointment(existingAppointment, item);
                            }
                        }
                    }

                    if (newAppointments.Any())
                    {
                        Appointments.AddRange(newAppointments);
                    }

                    FillDayAppointments();
                    View?.SetDate(_selectedDate);
                });
            }
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
        }

        /// <summary>
        /// Also writes the mode to settings, including the two direct calls that do not go through
        /// the setter. The day list is refilled only on entering month mode; in the other modes it
        /// is hidden but not cleared.
        /// </summary>
        private void SetViewMode(CalendarViewMode newMode)
        {
            _settings.CalendarViewMode = newMode;
            if (newMode == CalendarViewMode.Month)
            {
                DayModeColor = (Color)Application.Current.Resources["NeutralMedium"];
                MonthModeColor = (Color)Application.Current.Resources["AccentColor"];
                AgendaModeColor = (Color)Application.Current.Resources["NeutralMedium"];
                ModeButton.Icon = MonthIcon;
                AreDayAppointmentsVisible = true;
                // Month mode shares the card with the day list, so the calendar takes one row
                // instead of two.
                RowSpan = 1;
                FillDayAppointments();
            }
            else if (newMode == CalendarViewMode.Day)
            {
                DayModeColor = (Color)Application.Current.Resources["AccentColor"];
                MonthModeColor = (Color)Application.Current.Resources["NeutralMedium"];
                AgendaModeColor = (Color)Application.Current.Resources["NeutralMedium"];
                ModeButton.Icon = DayIcon;
                AreDayAppointmentsVisible = false;
                RowSpan = 2;
            }
            else if (newMode == CalendarViewMode.Agenda)
            {
                DayModeColor = (Color)Application.Current.Resources["NeutralMedium"];
                MonthModeColor = (Color)Application.Current.Resources["NeutralMedium"];
                AgendaModeColor = (Color)Application.Current.Resources["AccentColor"];
                ModeButton.Icon = AgendaIcon;
                AreDayAppointmentsVisible = false;
                RowSpan = 2;
            }
        }

        private double HoursBetween(DateTime? start, DateTime? end)
        {
            if (start != null && end != null)
            {
                return ((TimeSpan)(end - start)).TotalHours;
            }

            return -1;
        }
    }
}
