/*
 * Drives a survey list screen that shows the user's surveys grouped under day headers, either for
 * a seven-day range or for a single day. The constructor restores the saved week/day mode and
 * builds the commands and buttons. OnInitialized builds the filter panel from saved preferences
 * and runs the first load. Every load goes through GetData: it works out the visible date range,
 * searches the repository unless told to reuse the last result, keeps only items whose start date
 * falls in that range, and hands them to divideRecordsIntoDays to become day groups. Paging, date
 * jumps, mode switches, filter changes and refreshes all end in GetData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.Constants;
using TorveDor.Request.HourEntry.Controls.CellModels;
using TorveDor.Survey.Constants;
using TorveDor.Survey.Controls.CellModels;
using TorveDor.Survey.DataSources;
using TorveDor.Survey.Helpers;
using TorveDor.Request.HourEntry.Helpers.Collections;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace TorveDor.Survey.ViewModels
{
    /// <summary>
    /// Binds a survey list page. The mode string, the current range fields and Data are shared
    /// state that every GetData call reads and rewrites.
    /// </summary>
    public class SurveyListViewModel : BaseViewModel, ISurveyListViewModel
    {
        /// <summary>
        /// Last result of SearchSurveys. Paging reuses it without a new search, because the search
        /// takes no date and the date range is applied afterwards.
        /// </summary>
        private List<SurveyListItem> Data { get; set; }
        private readonly INavigationService _navigationService;
        private readonly ISurveyRepository _surveyRepository;
        private readonly IApplicationInfo _applicationInfo;
        private readonly ISurveySettingsDataSource _settingsDataSource;
        /// <summary>
        /// Stays null until the data source supplies saved preferences or ApplyFilter creates one,
        /// so every read uses null-conditional access.
        /// </summary>
        private FilterSettings _filterSettings;
        /// <summary>
        /// Assigned directly in the Today and paging handlers so that the JumpToDate setter, which
        /// would start a second load, is bypassed.
        /// </summary>
        private DateTime _jumpToDate;
        /// <summary>
        /// Stays false while the constructor assigns JumpToDate, so that assignment does not start
        /// a load; it turns true after the first GetData in OnInitialized.
        /// </summary>
        private bool _isInitialized;
        private readonly ISettingsDataSource _coreSettings;
		private FilterData _filterData;
		private readonly ISettings _settings;

		private string _selectedLabel;
		private TitlebarViewModel _titlebar;
		private FilterControlViewModel _filter;
		private bool _isRefreshing;
		private string _todayNumberLabel;
		private string _todayMonthLabel;
		private ObservableCollection<WeekListGroupingCollection<BaseCellModel>> _surveyList;
		private IconLabelButtonViewModel _jumpToDateButton;
		private IconLabelButtonViewModel _modePanelButton;
		private string _selectedWeekText;
		private bool _customIsLoading;
		private Color _dayModeColor;
		private Color _weekModeColor;
		private bool _isDatePanelVisible;
		private bool _isModePanelVisible;

		private const string SORTING_WEEK = "week";
		private const string SORTING_DAY = "day";

		/// <summary>
		/// Set when a "Signed" message arrives; OnViewIsAppearing consumes it and reloads once.
		/// </summary>
		private bool needsRefresh;

		/// <summary>
		/// Holds SORTING_WEEK or SORTING_DAY. It is persisted under "SurveyWeeklistSorting", and
		/// any value other than SORTING_WEEK is treated as a single-day range.
		/// </summary>
		private string _currentSortingOption;
		/// <summary>
		/// Date-only start of the visible range. It is null until the first GetData call, and the
		/// paging handlers read .Value, so they depend on that first load.
		/// </summary>
		private DateTime? _currentStartofWeek;
		/// <summary>
		/// Inclusive end of the visible range: the last day of the range at 23:59:59.
		/// </summary>
		private DateTime _currentEndOfWeek;

		public SurveyListViewModel(INavigationService navigationService, ISurveySettingsDataSource settingsDataSource, ISurveyRepository surveyRepository, IApplicationInfo applicationInfo, ISettings settings, ISettingsDataSource coreSettings)
		{
			_settings = settings;

			_navigationService = navigationService;
			_surveyRepository = surveyRepository;
			_applicationInfo = applicationInfo;
			_settingsDataSource = settingsDataSource;
			_coreSettings = coreSettings;

			// The same collection instance is cleared and refilled on each load instead of being
			// replaced.
			SurveyList = new ObservableCollection<WeekListGroupingCollection<BaseCellModel>>();

			AnalyticsScreenName = "SurveyList";

            TapCommand = new Command<SurveyListCellModel>(HandleTapCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
			Filter = new FilterControlViewModel(_navigationService)
			{
				IsVisible = true
			};

			TodayNumberLabel = DateTime.Today.Day.ToString();
			TodayMonthLabel = DateHelper.ShortMonthName(DateTime.Today);
			Titlebar = new TitlebarViewModel(Translator.Translate("294902", "Surveys"), true, true);
			// Runs before _isInitialized is set, so the setter only stores the value and raises
			// notifications without loading data.
			JumpToDate = DateTime.Now;

			// Only sets a flag, so the reload waits until the page appears again instead of
			// running while another page is in front.
			MessagingCenter.Instance.Subscribe<ISignCardViewModel>(this, "Signed", (message) =>
			{
				needsRefresh = true;
			});

			// An empty or missing saved mode falls back to week mode, and that default is written
			// back so later reads agree.
			string currentWeekSetting = _settings.GetStringValue("SurveyWeeklistSorting");
			if (String.IsNullOrEmpty(currentWeekSetting))
			{
				currentWeekSetting = SORTING_WEEK;
				_settings.SetStringValue("SurveyWeeklistSorting", currentWeekSetting);
			}

			_currentSortingOption = currentWeekSetting;


            TodayCommand = new Command(HandleTodayCommand);
            ModePanelCommand = new Command(HandleModePanelCommand);
            DatePanelCommand = new Command(HandleDatePanelCommand);
            PreviousPageCommand = new Command(HandlePreviousPageCommand);
            NextPageCommand = new Command(HandleNextPageCommand);
            CloseDatePanelCommand = new Command(HandleCloseDatePanelCommand);

            PreviousButton = new IconLabelButtonViewModel(
				SvgIconLoader.GetStream(CoreIcons.ChevronLeft),
				"")
			{
				Command = PreviousPageCommand
			};

			NextButton = new IconLabelButtonViewModel(
				SvgIconLoader.GetStream(CoreIcons.ChevronRight),
				"")
			{
				Command = NextPageCommand
			};

			DatePanelButton = new IconLabelButtonViewModel(
				SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.GoToDate),
				Translator.Translate("7548", " Select Date"))
			{
				Command = DatePanelCommand
			};

			// Its icon is replaced by UpdateModeButtons below to match the restored mode.
			ModePanelButton = new IconLabelButtonViewModel(
				SvgIconLoader.GetStream(GetType(), SurveyIcons.WeekView),
				Translator.Translate("7548", " Select Date"))
			{
				Command = ModePanelCommand
			};

			// Must run after ModePanelButton is assigned, because it sets ModePanelButton.Icon.
			UpdateModeButtons();
        }

		protected override void OnViewIsAppearing(object sender, EventArgs e)
		{
			base.OnViewIsAppearing(sender, e);
            // Reloads through the refresh path, which returns to the range holding today.
            if (needsRefresh)
            {
                HandleRefreshCommand();
                needsRefresh = false;
            }

        }

        /// <summary>
        /// Filters are set up before the first load because GetData passes _filterData to the
        /// search. The calendar-mode tip appears only while its key is missing from TipsRead.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

			InitializeFilters();

			if (!_coreSettings.TipsRead.Contains(SurveyTooltips.SurveyCalendarModes))
			{
				ShowTip(
					SurveyTooltips.SurveyCalendarModes,
					Translator.Translate("43932", "You can switch the view mode of your calendar here."),
					LayoutOptions.End,
					LayoutOptions.Start,
					new Thickness(16, 48, 16, 16),
					TipHelper.TipDirection.Down,
					LayoutOptions.End,
					15);
			}

			// With no date given, the first load starts at DateHelper.StartOfWeek(DateTime.Now) in
			// either mode, so day mode also opens on that day instead of today.
			GetData(false);

			_isInitialized = true;
        }


		/// <summary>
		/// Builds the three filters and the sorting choice. Each filter starts from its saved
		/// value, keyed by Identifier, or from 0 when nothing was saved, and ApplyFilter is
		/// registered as the callback.
		/// </summary>
		private void InitializeFilters()
		{
			_filterSettings = _settingsDataSource.SurveyPreferences;

			_filterData = new FilterData
			{
				HasSummary = false,
				HasSorting = true
			};

			// Key 0 maps to Yes and key 1 to No, so an unsaved filter defaults to Yes.
			var yesNo = new Dictionary<int, string>
			{
				{ 0, Translator.Translate("1014", "Yes") },
				{ 1, Translator.Translate("1015", "No") }
			};
			_filterData.Filters.Add(new Filter
			{
				Caption = Translator.Translate("294938", "Show questions per group"),
				Options = yesNo,
				SelectedOption = _filterSettings?.SelectedFilters.ContainsKey("Group") == true ? _filterSettings.SelectedFilters["Group"] : 0,
				DataType = FilterDataType.Integer,
				Icon = SvgIconLoader.GetStream(typeof(SurveyIcons), SurveyIcons.Survey),
				Identifier = "Group"
			});

			// A new dictionary, so the two yes/no filters do not share one Options instance.
			yesNo = new Dictionary<int, string>
			{
				{ 0, Translator.Translate("1014", "Yes") },
				{ 1, Translator.Translate("1015", "No") }
			};
			_filterData.Filters.Add(new Filter
			{
				Caption = Translator.Translate("294951", "Show completed surveys"),
				Options = yesNo,
				SelectedOption = _filterSettings?.SelectedFilters.ContainsKey("IncludeCompleted") == true ? _filterSettings.SelectedFilters["IncludeCompleted"] : 0,
				DataType = FilterDataType.Integer,
				Icon = SvgIconLoader.GetStream(typeof(SurveyIcons), SurveyIcons.SurveyDone),
				Identifier = "IncludeCompleted"
			});

			var cellStyle = new Dictionary<int, string>
			{
				{ 0, Translator.Translate("21", "Simple") },
				{ 1, Translator.Translate("27654", "Detailed") }
			};
			// Option 1 (Detailed) is the only value for which GetData builds extended cells.
			_filterData.Filters.Add(new Filter
			{
				Caption = Translator.Translate("31320", "Style"),
				Options = cellStyle,
				Icon = SvgIconLoader.GetStream(typeof(SurveyIcons), SurveyIcons.Details),
				Identifier = "CellStyle",
				SelectedOption = _filterSettings?.SelectedFilters.ContainsKey("CellStyle") == true ? _filterSettings.SelectedFilters["CellStyle"] : 0
			});

			// With no saved preferences, sorting defaults to descending on column 5, the first of
			// the two keys offered below.
			_filterData.Sorting.IsDescending = _filterSettings?.SortingDescending ?? true;
			_filterData.Sorting.SelectedColumn = _filterSettings?.SelectedSorting ?? 5;
			_filterData.Sorting.SortingColumns = new Dictionary<int, string>
			{
				{5, Translator.Translate("38765", "Started") ?? ""},
				{2, Translator.Translate("3392", "StartDate")}
			};

			Filter.IsVisible = true;
			Filter.Init(_filterData, ApplyFilter);
		}

		/// <summary>
		/// Replaces the saved selection wholesale with the panel's current values, persists it, and
		/// reloads. Add throws if two filters share an Identifier.
		/// </summary>
		private void ApplyFilter(FilterData obj)
		{
			_filterData = obj;

			if (_filterSettings == null)
			{
				_filterSettings = new FilterSettings();
			}

			_filterSettings.SelectedFilters = new Dictionary<string, int>();
			foreach (var filter in obj.Filters)
			{
				_filterSettings.SelectedFilters.Add(filter.Identifier, filter.SelectedOption);
			}

			_filterSettings.SortingDescending = obj.Sorting.IsDescending;
			_filterSettings.SelectedSorting = obj.Sorting.SelectedColumn;

			_settingsDataSource.SurveyPreferences = _filterSettings;

			Filter?.UpdateHeader(obj);

			// Gives no date, so applying a filter moves the list back to the range holding today.
			GetData(false);
		}

		protected override void OnViewIsDisappearing(object sender, EventArgs e)
		{
			base.OnViewIsDisappearing(sender, e);
			// Stops any search in progress when the page leaves the screen; OnLoadingCancelled
			// does the same when loading is cancelled.
			_surveyRepository.Cancel();
		}

		public override void OnLoadingCancelled()
		{
			base.OnLoadingCancelled();
			_surveyRepository.Cancel();
		}


		#region Properties

		/// <summary>
		/// Like the setters below, it raises PropertyChanged only when the value actually changes.
		/// Strings are compared ordinally.
		/// </summary>
		public string SelectedLabel
		{
			get => _selectedLabel;
			set
			{
				if (string.Equals(_selectedLabel, value, StringComparison.Ordinal))
				{
					return;
				}

				_selectedLabel = value;
				OnPropertyChanged();
			}

		}

		public string JumpToDateLabel => Translator.Translate("7548", " Select Date");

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

		public FilterControlViewModel Filter
		{
			get => _filter;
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

		public ObservableCollection<WeekListGroupingCollection<BaseCellModel>> SurveyList
		{
			get => _surveyList;
			set
			{
				if (Equals(_surveyList, value))
				{
					return;
				}

				_surveyList = value;
				OnPropertyChanged();
			}
		}

		public IconLabelButtonViewModel DatePanelButton
		{
			get => _jumpToDateButton;
			set
			{
				if (Equals(_jumpToDateButton, value))
				{
					return;
				}

				_jumpToDateButton = value;
				OnPropertyChanged();
			}
		}
		/// <summary>
		/// Also notifies DayModeCommand and WeekModeCommand, whose getters create a new Command on
		/// every read, so bindings pick up fresh instances.
		/// </summary>
		public IconLabelButtonViewModel ModePanelButton
		{
			get => _modePanelButton;
			set
			{
				if (Equals(_modePanelButton, value))
				{
					return;
				}

				_modePanelButton = value;
				OnPropertyChanged(nameof(DayModeCommand));
				OnPropertyChanged(nameof(WeekModeCommand));
				OnPropertyChanged(nameof(ModePanelButton));
			}
		}
		public IconLabelButtonViewModel PreviousButton { get; }
		public IconLabelButtonViewModel NextButton { get; }

	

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

		/// <summary>
		/// Evaluated on every read, so the picker allows one year on either side of the current
		/// moment.
		/// </summary>
		public DateTime JumpToDateMin => DateTime.Now.AddYears(-1);
		public DateTime JumpToDateMax => DateTime.Now.AddYears(1);
		public string DayLabel => Translator.Translate("5933", "Day");
		public string WeekLabel => Translator.Translate("5934", "Week");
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
		public Stream WeekIcon => SvgIconLoader.GetStream(GetType(), SurveyIcons.WeekView);
		public Stream DayIcon => SvgIconLoader.GetStream(GetType(), SurveyIcons.DayView);

		/// <summary>
		/// Changing the date re-announces the mode commands and, after initialization, reloads the
		/// range holding the new date through JumpToSpecificDate.
		/// </summary>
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
				OnPropertyChanged(nameof(DayModeCommand));
				OnPropertyChanged(nameof(WeekModeCommand));
				OnPropertyChanged();

				if (_isInitialized)
					JumpToSpecificDate();

			}
		}

		public ICommand DayModeCommand => new Command(OnDayModeTapped);

		/// <summary>
		/// Persists day mode and recolours the mode buttons before loading, because GetData and
		/// divideRecordsIntoDays read _currentSortingOption to size the range.
		/// </summary>
		private void OnDayModeTapped()
		{
			_currentSortingOption = SORTING_DAY;
			_settings.SetStringValue("SurveyWeeklistSorting", _currentSortingOption);
			UpdateModeButtons();
			IsModePanelVisible = false;
			GetData(true, JumpToDate, false);
		}

		public ICommand WeekModeCommand => new Command(OnWeekModeTapped);

		private void OnWeekModeTapped()
		{
			_currentSortingOption = SORTING_WEEK;
			_settings.SetStringValue("SurveyWeeklistSorting", _currentSortingOption);
			UpdateModeButtons();
			IsModePanelVisible = false;
			// Week mode aligns to DateHelper.StartOfWeek, so any date in a week opens that whole
			// week.
			GetData(true, DateHelper.StartOfWeek(JumpToDate), false);
		}

		public ICommand TodayCommand { get; }
		/// <summary>
		/// Sets the field instead of the property, so the setter does not trigger a load and the
		/// single load comes from the JumpToSpecificDate call below.
		/// </summary>
		public void HandleTodayCommand()
		{
			IsDatePanelVisible = false;

			AnalyticsCore.SendEvent(AnalyticsScreenName, "TodayTapped");
			_jumpToDate = DateTime.Today;
			JumpToSpecificDate();
		}

		private void JumpToSpecificDate()
		{
			IsDatePanelVisible = false;

			AnalyticsCore.SendEvent(AnalyticsScreenName, "JumpToDateTapped");
			// Week mode snaps the date to the start of its week; day mode passes it unchanged, and
			// GetData drops the time part.
			GetData(true, _currentSortingOption == SORTING_WEEK ? DateHelper.StartOfWeek(JumpToDate) : JumpToDate, false);
		}

		public ICommand TapCommand { get; }

		/// <summary>
		/// Blocks a second navigation while the first is awaited. The empty catch ensures it is
		/// reset even when navigation throws.
		/// </summary>
		private bool tapped;
		private async void HandleTapCommand(SurveyListCellModel cell)
		{
			if (cell != null && !tapped)
			{
				tapped = true;

				AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");


				try
				{
					// Parameter values are displayed on header page, so send the SurveyListItem as well
					await _navigationService.NavigateTo<ISurveyHeaderViewModel>(
						new SurveyHeaderParameter(cell.RequestID, cell.Item));
				}
				catch
				{
					// intentionally left blank
					// need to reset the button
				}

				tapped = false;
			}
		}

		public ICommand RefreshCommand { get; }

		/// <summary>
		/// Passes no date, so a pull-to-refresh returns to the range holding today, even after
		/// paging to another week.
		/// </summary>
		private void HandleRefreshCommand()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "RefreshCommand");
			GetData(true);
		}

		public ICommand ModePanelCommand { get; }
		public void HandleModePanelCommand()
		{
			IsModePanelVisible = !IsModePanelVisible;
		}


		public ICommand DatePanelCommand { get; }
		public void HandleDatePanelCommand()
		{
			IsDatePanelVisible = !IsDatePanelVisible;
		}

		/// <summary>
		/// Moves the range forward by 7 days in week mode or 1 day in day mode. A range starting on
		/// the 3rd moves to the 10th, or to the 4th. skipReloading reuses Data, so the new range is
		/// filtered locally without a new search.
		/// </summary>
		private void HandleNextPageCommand()
		{
			int dayCount = _currentSortingOption.Equals(SORTING_WEEK) ? 0 + 7 : 0 + 1;
			_jumpToDate = _currentStartofWeek.Value.AddDays(dayCount);

			GetData(false, _jumpToDate, true);
		}

		/// <summary>
		/// Mirrors HandleNextPageCommand: a range starting on the 10th moves back to the 3rd in
		/// week mode, or to the 9th in day mode.
		/// </summary>
		private void HandlePreviousPageCommand()
		{
			int dayCount = _currentSortingOption.Equals(SORTING_WEEK) ? 0 - 7 : 0 - 1;
			_jumpToDate = _currentStartofWeek.Value.AddDays(dayCount);
			GetData(false, _jumpToDate, true);
		}

        public ICommand CloseDatePanelCommand { get; }
		/// <summary>
		/// Closes both panels at once.
		/// </summary>
		public void HandleCloseDatePanelCommand()
        {
            IsDatePanelVisible = false;
			IsModePanelVisible = false;
        }
		public ICommand AddCommand { get; }
		public ICommand CapacityCommand { get; }
		public ICommand NextPageCommand { get; }

		public ICommand PreviousPageCommand { get; }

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
		#endregion

		#region Data
		/// <summary>
		/// Builds the visible list. It fixes the range and header text, loads or clears the
		/// free-field numbers depending on the server version, searches unless skipReloading is
		/// set, filters the results by start date, and groups them into days. The no-data state and
		/// the busy flags are updated whether or not an exception occurred.
		/// </summary>
		private async void GetData(bool refreshing, DateTime? startOfWeek = null, bool skipReloading = false)
		{
			// No date means the start of the week holding DateTime.Now.
			if (startOfWeek == null || !startOfWeek.HasValue)
			{
				startOfWeek = DateHelper.StartOfWeek(DateTime.Now);
			}

			_currentStartofWeek = startOfWeek.Value.Date;
			// Week mode ends six days after the start, and day mode ends on the start day. The
			// next two lines truncate to midnight and extend to 23:59:59, so a start on the 3rd
			// gives an end of the 9th at 23:59:59, or of the 3rd at 23:59:59 in day mode.
			_currentEndOfWeek = _currentSortingOption.Equals(SORTING_WEEK) ? startOfWeek.Value.AddDays(6) : _currentStartofWeek.Value;
			_currentEndOfWeek = _currentEndOfWeek.Date;
			_currentEndOfWeek = _currentEndOfWeek.AddHours(23).AddMinutes(59).AddSeconds(59);

			if (_currentSortingOption.Equals(SORTING_WEEK))
			{
				// Week mode shows both ends in "dd MMM yyyy" form, joined by " - ". Day mode shows
				// only the start.
				SelectedWeekText = _currentStartofWeek.Value.ToString("dd MMM yyyy") + " - " + _currentEndOfWeek.ToString("dd MMM yyyy");
			}
			else
			{
				SelectedWeekText = _currentStartofWeek.Value.ToString("dd MMM yyyy");
			}

           

			// For versions of 502.2 and above, or from 501.1 up to but not including 502, the
			// cached numbers are cleared and the search receives null. Other versions fetch them
			// once and cache them; 502.0 fetches, and 501.5 clears.
			if (_applicationInfo.ServerInfo.ServerVersion >= 502.2 || (_applicationInfo.ServerInfo.ServerVersion >= 501.1 && _applicationInfo.ServerInfo.ServerVersion < 502))
			{
				_settingsDataSource.FreeFieldNumbers = null;
			}
			else
			{
				// A failed fetch is reported, and the search still runs with whatever
				// FreeFieldNumbers holds, which is null when nothing was cached.
				try
				{
					var freeFieldNumbers = _settingsDataSource.FreeFieldNumbers;
					if (freeFieldNumbers == null)
					{
						freeFieldNumbers = await _surveyRepository.GetFreeFieldNumbers();
						_settingsDataSource.FreeFieldNumbers = freeFieldNumbers;
					}
				}
				catch (Exception ex)
				{
					await Utilities.HandleException(ex);
				}
			}


			try
			{
				// A refresh shows the pull-to-refresh indicator. Otherwise the base IsLoading is
				// turned off and the page's own CustomIsLoading indicator is shown.
				if (refreshing)
				{
					IsRefreshing = true;
				}
				else
				{
					IsLoading = false;
					CustomIsLoading = true;
				}

				if (!skipReloading)
					Data = await _surveyRepository.SearchSurveys(_applicationInfo.UserInfo.ResourceId, _filterData, _settingsDataSource.FreeFieldNumbers);


				// A null result leaves SurveyList as it was, which is empty before the first
				// successful load.
				if (Data != null)
				{
					SurveyList.Clear();

					// Reads the saved preferences, not _filterData, to decide between simple and
					// detailed cells.
					bool isExtended = _filterSettings?.SelectedFilters.ContainsKey("CellStyle") == true && _filterSettings.SelectedFilters["CellStyle"].Equals(1);

					var tempData = new List<SurveyListItem>();

					// Checked on every load, so the message appears each time any item has no
					// start date.
					if (Data.Any(d => d.StartDate == null))
					{
						await Utilities.ShowMessage(Translator.TranslateToDo("It appears you have surveys without a start date. These will not appear in the list of surveys."));
					}

					foreach (var SurveyListItem in Data.Where(d => d.StartDate != null))
					{
						// Parses a day-month-year string with dashes and one- or two-digit day and
						// month. A string that does not match throws; the catch below reports it,
						// and the list, already cleared, stays empty.
						var dateTime = DateTime.ParseExact(SurveyListItem.StartDate, "d-M-yyyy", null, System.Globalization.DateTimeStyles.None);
						// The parsed value is at midnight, and both bounds are inclusive, so items
						// on the last day still pass the 23:59:59 end.
						if (dateTime >= _currentStartofWeek && dateTime <= _currentEndOfWeek)
						{
							tempData.Add(SurveyListItem);
						}
					}

					var dividedRecordsIntoDays = divideRecordsIntoDays(startOfWeek, isExtended, tempData);

					foreach (WeekListGroupingCollection<BaseCellModel> day in dividedRecordsIntoDays)
					{
						SurveyList.Add(day);
					}
				}
			}
			catch (Exception ex)
			{
				await Utilities.HandleException(ex);
			}

			// Counts groups, not surveys. A successful week load always yields seven groups, even
			// when every group holds only a placeholder, so the count reaches 0 only when nothing
			// was added.
			CheckNoDataFound(SurveyList.Count);

			CustomIsLoading = false;

			IsRefreshing = false;
		}
		#endregion
		#region Data Grouping
		/// <summary>
		/// Creates seven groups with fixed weekday names at offsets 0 to 6 from startOfWeek; the
		/// names follow position, not the actual weekday. Week mode shows all seven, and day mode
		/// shows one untitled group at startOfWeek.
		/// </summary>
		private List<WeekListGroupingCollection<BaseCellModel>> divideRecordsIntoDays(DateTime? startOfWeek, bool isExtended, List<SurveyListItem> tempData)
		{
			var weekList = new List<WeekListGroupingCollection<BaseCellModel>>();
			var mondaySchedule = new WeekListGroupingCollection<BaseCellModel>(Translator.Translate("37616", "Monday"), startOfWeek.Value, null);
			var tuesdaySchedule = new WeekListGroupingCollection<BaseCellModel>(Translator.Translate("37617", "Tuesday"), startOfWeek.Value.AddDays(1), null);
			var wednesdaySchedule = new WeekListGroupingCollection<BaseCellModel>(Translator.Translate("37618", "Wednesday"), startOfWeek.Value.AddDays(2), null);
			var thursdaySchedule = new WeekListGroupingCollection<BaseCellModel>(Translator.Translate("37619", "Thursday"), startOfWeek.Value.AddDays(3), null);
			var fridaySchedule = new WeekListGroupingCollection<BaseCellModel>(Translator.Translate("37620", "Friday"), startOfWeek.Value.AddDays(4), null);
			var saturdaySchedule = new WeekListGroupingCollection<BaseCellModel>(Translator.Translate("37621", "Saturday"), startOfWeek.Value.AddDays(5), null);
			var sundaySchedule = new WeekListGroupingCollection<BaseCellModel>(Translator.Translate("37622", "Sunday"), startOfWeek.Value.AddDays(6), null);


			if (_currentSortingOption.Equals(SORTING_WEEK))
			{
				weekList.Add(mondaySchedule);
				weekList.Add(tuesdaySchedule);
				weekList.Add(wednesdaySchedule);
				weekList.Add(thursdaySchedule);
				weekList.Add(fridaySchedule);
				weekList.Add(saturdaySchedule);
				weekList.Add(sundaySchedule);
			}
			else
			{
				var onlyDay = new WeekListGroupingCollection<BaseCellModel>("", startOfWeek.Value, null);
				weekList.Add(onlyDay);
			}

			foreach (var item in tempData)
			{
				BaseCellModel schedule = null;

				schedule = new SurveyListCellModel(item, isExtended);

				// Each item goes into the group whose date equals its parsed start date. An item
				// that matches no group is dropped.
				WeekListGroupingCollection<BaseCellModel> c = weekList.Where(e => e.StartDate.Date.Equals(DateTime.ParseExact(item.StartDate, "d-M-yyyy", null, System.Globalization.DateTimeStyles.None))).FirstOrDefault();
				c?.Add(schedule);
			}

			// Placeholders are added only to the seven weekday groups. In day mode those groups
			// are not shown, so the single group stays empty when no survey matches.
			if (!mondaySchedule.Any())
			{
				// Gives an empty day a placeholder carrying its date, so the day still appears in
				// the week view.
				var dateEmptyCellModel = new NothingPlannedCellModel(mondaySchedule.StartDate);
				mondaySchedule.Add(dateEmptyCellModel);
			}

			if (!tuesdaySchedule.Any())
			{
				var dateEmptyCellModel = new NothingPlannedCellModel(tuesdaySchedule.StartDate);
				tuesdaySchedule.Add(dateEmptyCellModel);
			}

			if (!wednesdaySchedule.Any())
			{
				var dateEmptyCellModel = new NothingPlannedCellModel(wednesdaySchedule.StartDate);
				wednesdaySchedule.Add(dateEmptyCellModel);
			}

			if (!thursdaySchedule.Any())
			{
				var dateEmptyCellModel = new NothingPlannedCellModel(thursdaySchedule.StartDate);
				thursdaySchedule.Add(dateEmptyCellModel);
			}

			if (!fridaySchedule.Any())
			{
				var dateEmptyCellModel = new NothingPlannedCellModel(fridaySchedule.StartDate);
				fridaySchedule.Add(dateEmptyCellModel);
			}

			if (!saturdaySchedule.Any())
			{
				var dateEmptyCellModel = new NothingPlannedCellModel(saturdaySchedule.StartDate);
				saturdaySchedule.Add(dateEmptyCellModel);
			}

			if (!sundaySchedule.Any())
			{
				var dateEmptyCellModel = new NothingPlannedCellModel(sundaySchedule.StartDate);
				sundaySchedule.Add(dateEmptyCellModel);
			}

			return weekList;
		}
		#endregion


		/// <summary>
		/// Highlights the active mode with the "AccentColor" resource, greys the other with
		/// "NeutralMedium", and sets the label and icon. Any mode other than SORTING_DAY gets the
		/// week visuals.
		/// </summary>
		private void UpdateModeButtons()
		{
			if (_currentSortingOption.Equals(SORTING_DAY))
			{
				DayModeColor = (Color)Application.Current.Resources["AccentColor"];
				WeekModeColor = (Color)Application.Current.Resources["NeutralMedium"];
				SelectedLabel = DayLabel;
				ModePanelButton.Icon = DayIcon;
			}
			else
			{
				DayModeColor = (Color)Application.Current.Resources["NeutralMedium"];
				WeekModeColor = (Color)Application.Current.Resources["AccentColor"];
				SelectedLabel = WeekLabel;
				ModePanelButton.Icon = WeekIcon;
			}
		}
	}
}
