/*
 * Shows one day's hour overview for the signed-in resource and keeps its connection banner in step
 * with the local-mode setting. Each load can first synchronize local work through the work
 * repository. It then fetches that date's items from the overview repository and sorts them into
 * break, entered and to-be-entered groups with summed hours. Lifecycle hooks resolve the break
 * item code before the first load, subscribe to the menu's online-switch message and show
 * first-run tips. A refresh started from local mode runs a synchronizing load behind a progress
 * popup and afterwards checks whether the synchronization reported conflicts.
 */
namespace Calvetro.FieldService.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using CyveTix.App.Constants;
    using CyveTix.App.Controls.ViewModels;
    using CyveTix.App.Helpers;
    using CyveTix.App.Models;
    using CyveTix.App.ViewModels.BaseClasses;
    using CyveTix.DataSources.Interfaces;
    using CyveTix.Exceptions;
    using CyveTix.Helpers;
    using CyveTix.Synergy.DataSources;
    using Calvetro.FieldService.Constants;
    using Calvetro.FieldService.Controls.CellModels;
    using Calvetro.FieldService.Controls.ViewModels;
    using Calvetro.FieldService.DataModels;
    using Calvetro.FieldService.DataSources;
    using Calvetro.FieldService.Helpers;
    using Calvetro.FieldService.Helpers.Collections;
    using Calvetro.FieldService.Models;
    using Calvetro.FieldService.Repositories;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Utilities = CyveTix.App.Helpers.Utilities;

    /// <summary>
    /// View model behind the hour overview page. Its state is shared across async void handlers, so
    /// several loads can overlap, and the last one to finish decides the list, totals and flags.
    /// </summary>
    public class ZALREZOHourOverviewViewModel : BaseFieldServiceViewModel, IZALREZOHourOverviewViewModel
    {
        private readonly IZALREZOOverviewRepository _hourOverviewRepository;
        private readonly IWorkRepository _workRepository;
        private readonly IZALREZOBreakRepository _breakRepository;
        private readonly INavigationService _navigationService;
        private readonly FieldServiceApplicationInfo _applicationInfo;
        private readonly ISettings _settings;
        private readonly ISettingsDataSource _settingsDataSource;
        private readonly IFieldServiceSettingsDataSource _fieldServiceSettingsDataSource;
        /// <summary>
        /// Items from the most recent GetHourOverview call. UpdateList rebuilds the grouped list
        /// and the totals from it.
        /// </summary>
        private IEnumerable<ZALREZOToDoItem> _data;
        private DateTime _selectedDate;
        /// <summary>
        /// Time shown in the local-mode banner text. It is set at the start of each update run
        /// through HandleRefreshOfflineCommand, not when a load finishes.
        /// </summary>
        private DateTime _lastUpdated;
        /// <summary>
        /// True unless the "FieldServiceLocal" setting is on. It is recomputed on each
        /// HandleReachability call and decides whether new groups show a refresh control.
        /// </summary>
        private bool _online;
        /// <summary>
        /// Set by GetData when synchronization returns a warning, and cleared at the start of every
        /// GetData. CheckConflicts and HandleRefreshOfflineCommand read it straight after their own
        /// load, so they see that load's result.
        /// </summary>
        private bool _conflictsFound = false;

        #region Constructors

        public ZALREZOHourOverviewViewModel(
            IZALREZOOverviewRepository hourOverviewRepository,
            IWorkRepository workRepository,
            IZALREZOBreakRepository breakRepository,
            INavigationService navigationService,
            ISettings settings,
            CyveTix.Synergy.Interfaces.IApplicationInfo applicationInfo,
            ISettingsDataSource settingsDataSource,
            IFieldServiceSettingsDataSource fieldServiceSettingsDataSource)
        {
            // The class uses FieldServiceApplicationInfo members throughout (UserInfo, ServerInfo,
            // IsConflictMode). Because `as` yields null for any other IApplicationInfo
            // implementation, those calls depend on the injected instance being of that type.
            _applicationInfo = applicationInfo as FieldServiceApplicationInfo;
            _settings = settings;
            _settingsDataSource = settingsDataSource;
            _fieldServiceSettingsDataSource = fieldServiceSettingsDataSource;
            _hourOverviewRepository = hourOverviewRepository;
            _workRepository = workRepository;
            _breakRepository = breakRepository;
            _navigationService = navigationService;

            AnalyticsScreenName = "ZALREZOHourOverview";

            _data = null;
            ToDoList = new ObservableCollection<ZALREZOHourOverviewGroupingCollection<ZALREZOToDoCellModel>>();
            TapCommand = new Command<ZALREZOToDoCellModel>(HandleTapCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            RefreshOfflineCommand = new Command(HandleRefreshOffline);
            // The backing field is set to today before DateValue is assigned below. The setter
            // therefore sees an equal value and returns early, so the constructor starts no load.
            // The first load is the one in OnInitialized.
            this._selectedDate = DateTime.Today;
            this._lastUpdated = DateTime.Now;

            DateValue = DateTime.Today;

            // The title bar takes the translated page title. Its connection status is updated
            // later by HandleReachability.
            Titlebar = new ConnectionTitlebarViewModel(PageTitle, string.Empty, true);
        }

        /// <summary>
        /// Looks up the resource's company number and uses it with the resource id to get the break
        /// item code that UpdateList matches against. It must finish before the first load, or
        /// break lines would be grouped as entered or to-be-entered hours. It always returns true,
        /// and repository failures propagate to the caller.
        /// </summary>
        private async Task<bool> RetrieveBreakItem()
        {
            var companyNr = await this._breakRepository.GetCompanyNr(_applicationInfo.UserInfo.ResourceId);
            this._breakItem = await this._breakRepository.GetBreakItem(_applicationInfo.UserInfo.ResourceId, companyNr);
            return true;
        }

        private void HandleAction(MenuFSOptionsCellModel obj)
        {
        }

        private string _breakItem = "";

        /// <summary>
        /// Starts a load that shows the loading indicator rather than the refresh spinner and does
        /// not synchronize work first.
        /// </summary>
        private async void HandleSearchOverlaySearchStarted(object sender, SearchParameter e)
        {
            await this.GetData(false, e?.SearchTerm, false);
        }

        #endregion

        #region Life Cycle

        /// <summary>
        /// Drops the online-switch subscription so the messaging center no longer calls into this
        /// view model after its view is gone.
        /// </summary>
        public override void OnViewDestroyed()
        {
            MessagingCenter.Unsubscribe<MenuFSOptionsCellModel>(this, "FieldServiceOnlineChanged");

            base.OnViewDestroyed();
        }

        /// <summary>
        /// Resets conflict mode, then re-registers for the menu's online-switch message and applies
        /// the current connection state.
        /// </summary>
        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            this._applicationInfo.IsConflictMode = false;

            // Unsubscribing before subscribing keeps a single handler registered when the page
            // appears more than once. Without it, every appearance would add another handler and
            // run the sync repeatedly.
            MessagingCenter.Unsubscribe<MenuFSOptionsCellModel>(this, "FieldServiceOnlineChanged");
            MessagingCenter.Instance.Subscribe<MenuFSOptionsCellModel>(
                this,
                "FieldServiceOnlineChanged",
                async (obj) =>
                {
                    // The value is switched already
                    if (obj.IsOnline && IsRefreshing == false)
                    {
                        // The message arrives after the setting has already switched to online.
                        // Setting IsRefreshing first makes a second message during this update
                        // skip the sync branch. The user is told local work will be pushed, the
                        // menu is closed, and a synchronizing update runs with fromSwitch true.
                        this.IsRefreshing = true;
                        await Utilities.ShowMessage("Your current local work will be updated before going online");
                        this._navigationService.SetMenuOpen(false);

                        // HandleRefreshOffline
                        this.HandleRefreshOfflineCommand(true);
                    }

                    // HandleRefreshOfflineCommand is async void, so this line runs as soon as that
                    // method reaches its first await. The title bar is updated for the new mode
                    // while the synchronization is still in progress.
                    HandleReachability();
                });

            // Applies the current mode on each appearance, not only when the switch message
            // arrives.
            HandleReachability();
        }

        /// <summary>
        /// Derives the mode from the "FieldServiceLocal" setting, not from the network. Local mode
        /// shows the last-updated banner and per-group refresh controls. Online mode then picks
        /// Connected or Disconnected from Connectivity.NetworkAccess.
        /// </summary>
        protected override void HandleReachability()
        {
            base.HandleReachability();

            // Online unless the local option is enabled
            this._online = !this._settings.GetBoolValue("FieldServiceLocal");

            // The page-level refresh control is shown only in online mode. In local mode,
            // refreshing goes through the offline banner's "Update now" action instead.
            this.IsRefreshVisible = this._online;
            if (this._online == false)
            {
                Titlebar.SetStatus(ConnectionStatus.Offline);
                IsConnectionDroppedVisible = false;
                IsOfflineInfoVisible = true;
                // Builds the banner from _lastUpdated. For a run started at 14:05 it reads the
                // translated "Date last updated", then the short date, then " at " and the short
                // time.
                OfflineText = Translator.Translate("25594", "Date last updated") + " " + this._lastUpdated.ToShortDateString() + " at " + this._lastUpdated.ToShortTimeString();
                OfflineSubText = Translator.Translate("34428", "Update now");
                // Groups created later take the same flag from _online in UpdateList. Existing
                // groups are updated here so every group agrees with the current mode.
                ToDoList?.ForEach(t => t.RefreshVisible = true);

                // This message is not awaited, and it is shown on every reachability pass made in
                // local mode, including each page appearance.
                Utilities.ShowMessage(Translator.TranslateToDo("Although you are working in local mode, we will fetch your hour overview online. To include any pending changes, you should first update your work."));

                // Returning here skips the network check, so local mode never shows the Connected
                // or Disconnected status.
                return;
            }

            // Only full internet access counts as connected. Constrained, local-only or unknown
            // access all show the connection-dropped banner.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                Titlebar.SetStatus(ConnectionStatus.Disconnected);
                IsConnectionDroppedVisible = true;
                IsOfflineInfoVisible = false;
                ToDoList?.ForEach(t => t.RefreshVisible = false);
            }
            else
            {
                Titlebar.SetStatus(ConnectionStatus.Connected);
                IsConnectionDroppedVisible = false;
                IsOfflineInfoVisible = false;
                ToDoList?.ForEach(t => t.RefreshVisible = false);
            }
        }

        /// <summary>
        /// Sets the offline-banner layout for the device idiom, loads the break item code and then
        /// the day's data, and shows the offline tip once. The method is async void, so the awaits
        /// below delay only its own later steps, not the caller.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();

            this._applicationInfo.IsConflictMode = false;

            // Phones stack the banner text vertically with no spacing. Other idioms place it side
            // by side, 10 units apart.
            if (Device.Idiom.Equals(TargetIdiom.Phone))
            {
                OfflineTextOrientation = StackOrientation.Vertical;
                OfflineTextSpacing = 0;
            }
            else
            {
                OfflineTextOrientation = StackOrientation.Horizontal;
                OfflineTextSpacing = 10;
            }

            // Must finish before GetData so UpdateList can recognise break items on the first
            // fill.
            await this.RetrieveBreakItem();

            // This overload synchronizes work before fetching the overview and shows IsLoading
            // rather than the refresh spinner.
            await GetData(false);

            // The tip is shown only while its identifier is missing from TipsRead. TipDismissed
            // records the identifier through TipHelper with the same settings data source.
            if (this._settingsDataSource.TipsRead.Contains(FieldServiceTooltips.AboutOfflineInMenu) == false)
            {
                // The top margin places the tip below the menu area; iOS gets 20 more units (260
                // instead of 240).
                var margin = new Thickness(10, 240, 10, 10);
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    margin = new Thickness(10, 260, 10, 10);
                }

                // The tip text depends on whether the server has local mode enabled: either how to
                // use it, or that an administrator has to turn it on.
                if (this._applicationInfo.ServerInfo.EnableFieldServiceOffline == true)
                {
                    ShowTip(
                        FieldServiceTooltips.AboutOfflineInMenu,
                        Translator.TranslateToDo("With this app, you can switch to local mode if you expect to be working without an internet connection." + "To work in local mode, you need to download master data to your device and make sure you have the latest service orders downloaded."),
                        horizontalAlignment: LayoutOptions.Center,
                        verticalAlignment: LayoutOptions.Start,
                        margin: margin);
                }
                else
                {
                    ShowTip(
                        FieldServiceTooltips.AboutOfflineInMenu,
                        Translator.Translate(
                            "43686",
                            "Your administrator has to enable the use of 'Local mode' in the Mobile settings in Calvetro Synergy Enterprise in order to work in local mode in the Field Service H app."),
                        horizontalAlignment: LayoutOptions.Center,
                        verticalAlignment: LayoutOptions.Start,
                        margin: margin);
                }

                // Opens the menu so the tip appears next to the local-mode option it describes.
                this.OpenMenu();
            }
        }

        /// <summary>
        /// Records each dismissed tip so it is not offered again. For the first-time local to-do
        /// tip, it chains straight into the master-data tip.
        /// </summary>
        public override void TipDismissed(string identifier)
        {
            base.TipDismissed(identifier);
            // This runs before the identifier checks, so the tip that triggered the chain is also
            // recorded as read.
            TipHelper.StoreReadSetting(identifier, this._settingsDataSource);

            // Check if the first time local to todo list has been seen, we need to show the masterdata from menu icon.
            if (FieldServiceTooltips.FirstTimeLocalTodoList.Equals(identifier))
            {
                // Uses a larger top margin than the offline tip, 400 or 420 on iOS, so this tip
                // lines up lower in the opened menu.
                var margin = new Thickness(10, 400, 10, 10);
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    margin = new Thickness(10, 420, 10, 10);
                }

                ShowTip(
                    FieldServiceTooltips.MasterDataFromMenu,
                    Translator.TranslateToDo("From the menu you can select ‘Master data’ to download the data needed to make changes to your service orders when working in local mode."),
                    horizontalAlignment: LayoutOptions.Center,
                    verticalAlignment: LayoutOptions.Start,
                    margin: margin);
                this.OpenMenu();
                return;
            }

            // Dismissing this tip needs nothing beyond recording it as read above.
            if (FieldServiceTooltips.MasterDataFromTodoList.Equals(identifier))
            {
                return;
            }
        }
        #endregion

        #region Bindable Properties

        public Stream RefreshIcon => SvgIconLoader.GetStream(CoreIcons.Refresh);

        /// <summary>
        /// Like the other bindable properties in this class, the setter raises PropertyChanged only
        /// when the value actually changes, so reassigning the same value causes no rebinding.
        /// </summary>
        public IconLabelButtonViewModel PreviousButton
        {
            get
            {
                return this._previousButton;
            }

            set
            {
                if (object.Equals(this._previousButton, value))
                {
                    return;
                }

                this._previousButton = value;
                this.NotifyPropertyChanged(nameof(PreviousButton));
            }
        }

        public IconLabelButtonViewModel NextButton
        {
            get
            {
                return this._nextButton;
            }

            set
            {
                if (object.Equals(this._nextButton, value))
                {
                    return;
                }

                this._nextButton = value;
                this.NotifyPropertyChanged(nameof(NextButton));
            }
        }

        public IconLabelButtonViewModel DateButton
        {
            get
            {
                return this._dateButton;
            }

            set
            {
                if (object.Equals(this._dateButton, value))
                {
                    return;
                }

                this._dateButton = value;
                this.NotifyPropertyChanged(nameof(DateButton));
            }
        }

        #region Header properties
        private StackOrientation _offlineTextOrientation;

        /// <summary>
        /// The private setter means only this class sets it, from OnInitialized, based on the
        /// device idiom.
        /// </summary>
        public StackOrientation OfflineTextOrientation
        {
            get { return this._offlineTextOrientation; }

            private set
            {
                if (this._offlineTextOrientation == value)
                {
                    return;
                }

                this._offlineTextOrientation = value;
                this.NotifyPropertyChanged(nameof(OfflineTextOrientation));
            }
        }

        private double _offlineTextSpacing;

        public double OfflineTextSpacing
        {
            get { return this._offlineTextSpacing; }

            private set
            {
                if (this._offlineTextSpacing == value)
                {
                    return;
                }

                this._offlineTextSpacing = value;
                this.NotifyPropertyChanged(nameof(OfflineTextSpacing));
            }
        }

        private bool _isRefreshVisible;

        /// <summary>
        /// Written only by HandleReachability: true in online mode and false in local mode.
        /// </summary>
        public bool IsRefreshVisible
        {
            get
            {
                return this._isRefreshVisible;
            }

            set
            {
                if (this._isRefreshVisible == value)
                {
                    return;
                }

                this._isRefreshVisible = value;
                this.NotifyPropertyChanged(nameof(IsRefreshVisible));
            }
        }

        private ConnectionTitlebarViewModel _titlebar;

        /// <summary>
        /// Created in the constructor. Its status is switched among Offline, Disconnected and
        /// Connected by HandleReachability.
        /// </summary>
        public ConnectionTitlebarViewModel Titlebar
        {
            get
            {
                return this._titlebar;
            }

            set
            {
                if (Equals(this._titlebar, value))
                {
                    return;
                }

                this._titlebar = value;
                this.NotifyPropertyChanged(nameof(Titlebar));
            }
        }

        private string _offlineText;

        /// <summary>
        /// Built in HandleReachability from _lastUpdated when local mode is active.
        /// </summary>
        public string OfflineText
        {
            get
            {
                return this._offlineText;
            }

            set
            {
                if (string.Equals(this._offlineText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._offlineText = value;
                this.NotifyPropertyChanged(nameof(OfflineText));
            }
        }

        private string _offlineSubText;

        public string OfflineSubText
        {
            get
            {
                return this._offlineSubText;
            }

            set
            {
                if (string.Equals(this._offlineSubText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._offlineSubText = value;
                this.NotifyPropertyChanged(nameof(OfflineSubText));
            }
        }

        private bool _isOfflineInfoVisible;

        public bool IsOfflineInfoVisible
        {
            get
            {
                return this._isOfflineInfoVisible;
            }

            set
            {
                if (this._isOfflineInfoVisible == value)
                {
                    return;
                }

                this._isOfflineInfoVisible = value;
                this.NotifyPropertyChanged(nameof(IsOfflineInfoVisible));
            }
        }

        private bool _isConnectionDroppedVisible;

        /// <summary>
        /// Turned on by HandleReachability when there is no internet access, and by GetData when
        /// synchronization fails with a non-authentication error.
        /// </summary>
        public bool IsConnectionDroppedVisible
        {
            get
            {
                return this._isConnectionDroppedVisible;
            }

            set
            {
                if (this._isConnectionDroppedVisible == value)
                {
                    return;
                }

                this._isConnectionDroppedVisible = value;
                this.NotifyPropertyChanged(nameof(IsConnectionDroppedVisible));
            }
        }

        private string _connectionDroppedText;

        /// <summary>
        /// Reset to the default limited-connectivity message on every GetData call. A failed
        /// synchronization replaces it with the exception's message.
        /// </summary>
        public string ConnectionDroppedText
        {
            get
            {
                return this._connectionDroppedText;
            }

            set
            {
                if (string.Equals(this._connectionDroppedText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._connectionDroppedText = value;
                this.NotifyPropertyChanged(nameof(ConnectionDroppedText));
            }
        }
        #endregion

        #region Header Hour Overview-ohvw

        public string PageTitle => Translator.Translate("219704", "Hour overview");

        public string NoResultsLabel => Translator.Translate("6450", "No Data Found");

        private bool _hasNoResults;

        /// <summary>
        /// Set at the end of UpdateList: true when no group was created, including when the
        /// overview returned null.
        /// </summary>
        public bool HasNoResults
        {
            get { return this._hasNoResults; }

            set
            {
                if (this._hasNoResults == value)
                {
                    return;
                }

                this._hasNoResults = value;
                this.NotifyPropertyChanged(nameof(HasNoResults));
            }
        }

        private bool _isEndOfList;

        public bool IsEndOfList
        {
            get { return this._isEndOfList; }

            set
            {
                if (this._isEndOfList == value)
                {
                    return;
                }

                this._isEndOfList = value;
                this.NotifyPropertyChanged(nameof(IsEndOfList));
            }
        }

        public string DateLabel => Translator.Translate("8516", "Date");

        /// <summary>
        /// The day whose hours are shown. Changing it starts a reload through the refresh command.
        /// That reload does not synchronize work and runs without being awaited.
        /// </summary>
        public DateTime DateValue
        {
            get
            {
                return this._selectedDate;
            }

            set
            {
                if (DateTime.Equals(this._selectedDate, value))
                {
                    return;
                }

                this._selectedDate = value;
                this.NotifyPropertyChanged(nameof(DateValue));

                // Called after notifying, so the page already shows the new date while the reload
                // for it is running.
                this.HandleRefreshCommand();
            }
        }

        public string HoursToBookLabel => Translator.Translate("219706", "Hours to be entered") + ":";

        private string _hoursToBookText;

        /// <summary>
        /// Filled by UpdateList with FormatHours output such as "07:15", and also copied into the
        /// planned group's header.
        /// </summary>
        public string HoursToBookText
        {
            get
            {
                return this._hoursToBookText;
            }

            set
            {
                if (string.Equals(this._hoursToBookText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._hoursToBookText = value;
                this.NotifyPropertyChanged(nameof(HoursToBookText));
            }
        }

        public string HoursBookedLabel => Translator.Translate("219705", "Entered hours") + ":";

        private string _hoursBookedText;

        public string HoursBookedText
        {
            get
            {
                return this._hoursBookedText;
            }

            set
            {
                if (string.Equals(this._hoursBookedText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._hoursBookedText = value;
                this.NotifyPropertyChanged(nameof(HoursBookedText));
            }
        }

        public string HoursPauseLabel => Translator.Translate("219747", "Break hours") + ":";

        private string _hoursPauseText;

        public string HoursPauseText
        {
            get
            {
                return this._hoursPauseText;
            }

            set
            {
                if (string.Equals(this._hoursPauseText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._hoursPauseText = value;
                this.NotifyPropertyChanged(nameof(HoursPauseText));
            }
        }

        private ObservableCollection<ZALREZOHourOverviewGroupingCollection<ZALREZOToDoCellModel>> _toDoList;

        /// <summary>
        /// Groups of cells built by UpdateList. Each ZALREZOGroupTypes value has at most one group,
        /// in the order the type first appears in the data.
        /// </summary>
        public ObservableCollection<ZALREZOHourOverviewGroupingCollection<ZALREZOToDoCellModel>> ToDoList
        {
            get
            {
                return this._toDoList;
            }

            set
            {
                if (Equals(this._toDoList, value))
                {
                    return;
                }

                this._toDoList = value;
                this.NotifyPropertyChanged(nameof(ToDoList));
            }
        }

        private bool _isRefreshing;

        /// <summary>
        /// Shared by GetData, HandleRefreshOfflineCommand, CheckConflicts and the online-switch
        /// handler. The switch handler reads it to avoid starting a second update while one is
        /// running.
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return this._isRefreshing;
            }

            set
            {
                if (this._isRefreshing == value)
                {
                    return;
                }

                this._isRefreshing = value;
                this.NotifyPropertyChanged(nameof(IsRefreshing));
            }
        }

        private string _dayLabel;

        public string DayLabel
        {
            get
            {
                return this._dayLabel;
            }

            set
            {
                if (string.Equals(this._dayLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._dayLabel = value;
                this.NotifyPropertyChanged(nameof(DayLabel));
            }
        }
        #endregion

        private Color _onlineColor;

        /// <summary>
        /// Set to the RedMedium resource colour when synchronization fails with a
        /// non-authentication error. It is not reset on later successful loads.
        /// </summary>
        public Color OnlineColor
        {
            get
            {
                return this._onlineColor;
            }

            set
            {
                if (this._onlineColor == value)
                {
                    return;
                }

                this._onlineColor = value;
                this.NotifyPropertyChanged(nameof(OnlineColor));
            }
        }
        #endregion

        #region Commands
        public ICommand RefreshOfflineCommand { get; }

        private IconLabelButtonViewModel _previousButton;

        private IconLabelButtonViewModel _nextButton;

        private IconLabelButtonViewModel _dateButton;

        /// <summary>
        /// Parameterless adapter for the Command, so the update runs with fromSwitch left false.
        /// </summary>
        private void HandleRefreshOffline()
        {
            this.HandleRefreshOfflineCommand();
        }

        /// <summary>
        /// Pushes local work and reloads the day behind a progress popup, then checks for
        /// conflicts. With fromSwitch true (the online-switch message), conflicts put the app back
        /// into local mode.
        /// </summary>
        private async void HandleRefreshOfflineCommand(bool fromSwitch = false)
        {
            IsRefreshing = true;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "RefreshAllTapped");

            // Recorded before the synchronization starts, so the banner shows when the update
            // began, even if it then fails.
            _lastUpdated = DateTime.Now;

            // Start popup with activity indicator
            ProgressViewModel viewModel = new ProgressViewModel(_workRepository, null);
            viewModel.SetTitle(Translator.TranslateToDo("Updating all work"));

            // The popup is shown and awaited before the load starts, so the progress view is up
            // for the whole synchronization.
            await this._navigationService.ShowPopUpAsync<IProgressViewModel>(viewModel, null, true);

            // Refresh and synchronize all current orders
            await GetData(true, string.Empty, true);

            // Close popup
            viewModel.SetDone();
            // ContinueWith runs on a background thread, so closing the popup is marshalled back to
            // the main thread. The one-second delay keeps the done state visible before the popup
            // closes.
            await Task.Delay(1000).ContinueWith(t =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    viewModel.Close(true);
                });
            });

            // CheckConflicts is async void, so the code below runs without waiting for the user's
            // answer to the conflict dialog.
            CheckConflicts();

            // Stay in local mode after switching, if there are conflicts.
            if (fromSwitch == true && _conflictsFound == true)
            {
                // Turning the setting back on undoes the switch to online. HandleReachability then
                // reads local mode again when it next runs.
                _settings.SetBoolValue("FieldServiceLocal", true);
            }

            // GetData has already cleared the flag, so this covers only the steps that follow it,
            // such as the conflict check.
            IsRefreshing = false;
        }

        public ICommand TapCommand { get; }

        private void HandleTapCommand(ZALREZOToDoCellModel cell)
        {
        }

        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Reloads the selected date with the refresh spinner, without synchronizing local work
        /// first.
        /// </summary>
        private async void HandleRefreshCommand()
        {
            await this.GetData(true, string.Empty, false);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Shortcut that always synchronizes work before loading. Whether the spinner or the
        /// loading indicator is shown depends on refreshing.
        /// </summary>
        private async Task<bool> GetData(bool refreshing)
        {
            return await this.GetData(refreshing, string.Empty, true);
        }

        /// <summary>
        /// Optionally synchronizes local work, then fetches the selected day's overview and
        /// rebuilds the list. Any exception is reported and swallowed. The indicators are cleared
        /// in every case, and the method always returns true.
        /// </summary>
        private async Task<bool> GetData(bool refreshing, string searchParameter, bool isSynchronize = false)
        {
            // Cleared on every call, so the flag reflects only this call's synchronization. A load
            // that does not synchronize leaves it false.
            this._conflictsFound = false;
            var part1 = Translator.Translate("43973", "Oops! Looks like you have limited connectivity.");
            var part2 = Translator.Translate("43974", "Your service orders and materials might not be up to date.");

            // The default banner text is set before any network work so a stale error message from
            // an earlier failure is not shown.
            this.ConnectionDroppedText = part1 + ", " + part2;

            try
            {
                // refreshing picks which indicator is shown: the pull-to-refresh spinner or the
                // general loading indicator.
                if (refreshing)
                {
                    IsRefreshing = true;
                }
                else
                {
                    IsLoading = true;
                }

                if (isSynchronize)
                {
                    // Synchronization runs before the fetch, so the overview includes work just
                    // pushed to the server.
                    var updateStatus = await this._workRepository.SynchronizeWork();
                    // Local and NoConnection results are expected in local mode or without a
                    // network and are not treated as errors. Only other results of type WithError
                    // are reported.
                    if (updateStatus.Status != RepositoryResultStatus.Local
                        && updateStatus.Status != RepositoryResultStatus.NoConnection
                        && updateStatus.Type == RepositoryResultType.WithError)
                    {
                        if (updateStatus.Exception is CalvetroAuthenticationException authException)
                        {
                            await Utilities.HandleException(authException);
                        }
                        else
                        {
                            // A non-authentication failure does not stop the load. The banner
                            // shows the exception text, and the overview is still fetched below.
                            this.OnlineColor = (Color)Application.Current.Resources["RedMedium"];
                            this.IsConnectionDroppedVisible = true;
                            this.IsOfflineInfoVisible = false;
                            this.ConnectionDroppedText = updateStatus.Exception.Message;
                        }
                    }

                    // If conflicts are found, we need to show the message.
                    // We cannot go online, so we should complete this function with message.
                    if (isSynchronize && updateStatus.Type == RepositoryResultType.WithWarning)
                    {
                        // A warning from the synchronization is treated as conflicts and read
                        // afterwards by CheckConflicts and HandleRefreshOfflineCommand.
                        this._conflictsFound = true;
                    }
                }

                // Always fetches for DateValue at the time of this call. If the date changes
                // during the await, a second load is started by the DateValue setter.
                this._data = await _hourOverviewRepository.GetHourOverview(_applicationInfo.UserInfo.ResourceId, DateValue, false);

                // A null result and an empty result are both treated as no data.
                NoDataFound = this._data == null || this._data.Any() == false;

                // Runs only after a successful fetch. After an exception the previous list and
                // totals stay as they were.
                UpdateList();
            }
            catch (Exception e)
            {
                // The exception goes to the shared handler first and is then also shown to the
                // user as a message.
                await Utilities.HandleException(e);
                await Utilities.ShowMessage(e.Message);
            }

            // Both indicators are cleared whichever one was set, so a load started with refreshing
            // false also stops a spinner set elsewhere.
            IsLoading = false;
            IsRefreshing = false;
            // Callers cannot tell success from failure by the result, since errors are only
            // reported through the UI.
            return true;
        }

        /// <summary>
        /// Sorts each item into exactly one group and sums its Quantity into the matching total. It
        /// then writes the formatted totals to the header texts and group headers, and sets
        /// HasNoResults.
        /// </summary>
        private void UpdateList()
        {
            double booked = 0;
            double toBook = 0;
            double breakTime = 0;

            // The list is cleared before _data is checked, so a null fetch leaves it empty.
            ToDoList.Clear();
            if (this._data != null)
            {
                foreach (var item in this._data)
                {
                    var type = ZALREZOGroupTypes.Planned;
                    var groupName = "";
                    var showDate = false;

                    // The break match is checked first. An item with the break code counts as
                    // break time even if it also has an actual realization.
                    if (item.ItemCode.Equals(this._breakItem))
                    {
                        type = ZALREZOGroupTypes.Break;
                        groupName = Translator.Translate("219747", "Break hours");
                        breakTime += item.Quantity;
                    }
                    else
                    {
                        // Any positive ActualRealization marks an item as entered. Zero or
                        // negative means it is still to be entered.
                        if (item.ActualRealization > 0)
                        {
                            type = ZALREZOGroupTypes.Realized;
                            groupName = Translator.Translate("219705", "Entered hours");
                            booked += item.Quantity;
                        }
                        else
                        {
                            type = ZALREZOGroupTypes.Planned;
                            groupName = Translator.Translate("219706", "Hours to be entered");
                            toBook += item.Quantity;
                        }
                    }

                    // Finds the existing group for this type. If none exists yet, one is created
                    // on first use, so the group order follows the order types first appear in
                    // _data.
                    var collectionForCell = this.ToDoList.Where(e => e.GroupType.Equals(type)).FirstOrDefault();
                    if (collectionForCell == null)
                    {
                        // The group's last-updated text and date come from the first item of that
                        // type. Later items in the same group do not change them.
                        collectionForCell = new ZALREZOHourOverviewGroupingCollection<ZALREZOToDoCellModel>(groupName, item.LastUpdated.GetUpdatedStringFromDate());
                        collectionForCell.date = item.StartDate.Date;
                        collectionForCell.ShowDateInCells = showDate;
                        // New groups take their refresh control from _online as last set by
                        // HandleReachability.
                        collectionForCell.RefreshVisible = !this._online;
                        collectionForCell.GroupType = type;
                        this.ToDoList.Add(collectionForCell);
                    }

                    collectionForCell.Add(new ZALREZOToDoCellModel(item));
                }
            }

            // Totals are formatted as hours:minutes. For example, to-be-entered items of 3 and
            // 4.25 hours sum to 7.25, shown as "07:15".
            HoursToBookText = FormatHours(toBook);
            HoursBookedText = FormatHours(booked);
            HoursPauseText = FormatHours(breakTime);

            // The group headers repeat the totals in parentheses, such as "(07:15)". A type with
            // no items has no group and gets no header.
            var planned = this.ToDoList.Where(e => e.GroupType.Equals(ZALREZOGroupTypes.Planned)).FirstOrDefault();
            if (planned != null)
            {
                planned.HoursHeader = $"({HoursToBookText})";
            }

            var realized = this.ToDoList.Where(e => e.GroupType.Equals(ZALREZOGroupTypes.Realized)).FirstOrDefault();
            if (realized != null)
            {
                realized.HoursHeader = $"({HoursBookedText})";
            }

            var breakItem = this.ToDoList.Where(e => e.GroupType.Equals(ZALREZOGroupTypes.Break)).FirstOrDefault();
            if (breakItem != null)
            {
                breakItem.HoursHeader = $"({HoursPauseText})";
            }

            // True when no item produced a group, which covers both a null and an empty _data.
            this.HasNoResults = !this.ToDoList.Any();
        }

        /// <summary>
        /// Shows a Yes/No warning only when the last load's synchronization flagged conflicts. It
        /// clears the busy indicators before navigating to the conflict list from the menu.
        /// </summary>
        private async void CheckConflicts()
        {
            if (this._conflictsFound == true)
            {
                var messageText = Translator.Translate("42520", "Conflicts occurred while updating your work") + " " + Translator.Translate("42521", "Show those conflicts now?");

                var choice = await Utilities.ShowDialog(Translator.Translate("3749", "Warning"), messageText, Translator.Translate("1015", "Yes"), Translator.Translate("1014", "No"));

                if (!choice)
                {
                    this.IsLoading = false;
                    this.IsRefreshing = false;
                    await this._navigationService.NavigateFromMenu(typeof(IConflictListViewModel), null, null);
                }
            }
        }

        /// <summary>
        /// Splits decimal hours into whole hours and rounded minutes, each padded to two digits.
        /// For example, 2.5 gives "02:30" and 0.1 gives "00:06", while 125.75 gives "125:45", since
        /// "00" pads without truncating.
        /// </summary>
        private string FormatHours(double quantity)
        {
            int iQuantity = (int)quantity;
            // The fraction is converted to minutes and rounded to the nearest minute. For example,
            // 1.2 hours gives 0.2 × 60 = 12 minutes.
            int dec = (int)Math.Round((quantity - (int)quantity) * 60);

            return $"{iQuantity.ToString("00")}:{dec.ToString("00")}";
        }
        #endregion
    }
}
