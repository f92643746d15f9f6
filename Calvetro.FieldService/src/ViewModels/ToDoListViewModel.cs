using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Repositories.Interfaces;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.DataSources;
using Calvetro.FieldService.Helpers;
using Calvetro.FieldService.Helpers.Collections;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using Calvetro.FieldService.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using MonitorItem = CyveTix.App.Models.MonitorItem;
using Settings = CyveTix.DataSources.Interfaces.ISettings;
using CalvetroAuthenticationException = CyveTix.Exceptions.CalvetroAuthenticationException;
using CyveTix.App.Constants;
using static Calvetro.FieldService.Models.Status;

namespace Calvetro.FieldService.ViewModels
{
    public class ToDoListViewModel : BaseFieldServiceViewModel, IToDoListViewModel
    {
        private readonly IWorkRepository _workRepository;
        private readonly INavigationService _navigationService;
        private readonly ISystemInfoRepository _systemInfoRepository;
        /// <summary>
        /// Obtained with an as-cast from the injected application info. The methods below
        /// dereference it without a null check, so the injected instance has to be of this type.
        /// </summary>
        private readonly FieldServiceApplicationInfo _applicationInfo;
        private readonly Settings _settings;
        private readonly ISettingsDataSource _settingsDataSource;
        private readonly IFieldServiceSettingsDataSource _fieldServiceSettingsDataSource;

        //fields
        private IEnumerable<ToDoItem> _data;
        private DateTime _selectedDate;
        /// <summary>
        /// Shown in the offline banner text. It is set at construction and again each time
        /// HandleRefreshOfflineCommand starts a full synchronization.
        /// </summary>
        private DateTime _lastUpdated;
        private readonly CyveTix.DataSources.Interfaces.IReachability _reachability;
        /// <summary>
        /// Cached inverse of the "FieldServiceLocal" setting, refreshed in HandleReachability.
        /// UpdateList copies it into each new group's RefreshVisible flag, so groups built while
        /// local get a refresh button.
        /// </summary>
        private bool _online;
        /// <summary>
        /// Reset at the start of GetData and Group_RefreshTapped and set when a synchronization
        /// returns WithWarning. CheckConflicts and HandleRefreshOfflineCommand read it after the
        /// synchronization finishes.
        /// </summary>
        private bool _conflictsFound;

        //handlers
        private void HandleAction(MenuFSOptionsCellModel obj)
        {

        }

        public ToDoListViewModel(IWorkRepository workRepository, INavigationService navigationService,
            ISystemInfoRepository systemInfoRepository, Settings settings, CyveTix.Synergy.Interfaces.IApplicationInfo applicationInfo,
            ISettingsDataSource settingsDataSource, IFieldServiceSettingsDataSource fieldServiceSettingsDataSource,
            CyveTix.DataSources.Interfaces.IReachability reachability)
        {
            _systemInfoRepository = systemInfoRepository;
            _applicationInfo = applicationInfo as FieldServiceApplicationInfo;
            _settings = settings;
            _settingsDataSource = settingsDataSource;
            _fieldServiceSettingsDataSource = fieldServiceSettingsDataSource;
            _reachability = reachability;

            _workRepository = workRepository;
            _navigationService = navigationService;

            AnalyticsScreenName = "ToDoList";
            ToDoList = new ObservableCollection<ToDoListGroupingCollection<ToDoCellModel>>();

            BackgroundTappedCommand = new Command(HandleBackgroundTapped);
            RefreshCommand = new Command(HandleRefreshCommand);
            CustomRefreshCommand = new Command(HandleCustomRefreshCommand);
            // RefreshCommand and CustomRefreshCommand both reload without synchronizing. The first
            // shows the refreshing indicator and the second the loading indicator.
            // RefreshOfflineCommand starts a full synchronization instead.
            RefreshOfflineCommand = new Command(HandleRefreshOffline);
            _selectedDate = DateTime.Today;
            _lastUpdated = DateTime.Now;

            //Search
            SearchCommand = new Command(HandleSearchCommand);

            SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Search), "", false, false, false, false, false) { Command = SearchCommand };
            // The search button runs SearchCommand, and the title bar refresh button runs
            // CustomRefreshCommand.
            RefreshButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Refresh), "", false, false, false, false, false) { Command = CustomRefreshCommand };

            // The title bar refresh button is shown only when the runtime platform string is
            // "UWP". It is set here once and never changed afterwards.
            RefreshButtonVisible = Device.RuntimePlatform.Equals("UWP");

            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), false, AnalyticsScreenName);
            // A search from the overlay reloads with the loading indicator. A null SearchParameter
            // passes a null term, which GetData treats like an empty one and applies no filter.
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay.SetSearchButton(SearchButton.View);
            // The title bar is created last, with the translated PageTitle. HandleReachability
            // later sets its connection status.
            Titlebar = new ConnectionTitlebarViewModel(PageTitle);
        }

        /// <summary>
        /// This is an async void event handler. GetData catches its own exceptions, so failures
        /// there go to the shared exception handler and are not raised from the event.
        /// </summary>
        private async void HandleSearchOverlaySearchStarted(object sender, CyveTix.App.Models.SearchParameter e)
        {
            await GetData(false, e?.SearchTerm);
        }

        public ICommand SearchCommand { get; }

        /// <summary>
        /// Opens the search overlay with the "my/all" switch hidden. On the first search only, it
        /// shows a tip explaining what can be searched.
        /// </summary>
        private void HandleSearchCommand()
        {
            if (SearchOverlay != null)
            {
                SearchOverlay.ShowHide(false);
                SearchOverlay.ShowMyAll = false;

                if (!_settingsDataSource.TipsRead.Contains(FieldServiceTooltips.SearchFromTodoList))
                {
                    // The tip is placed below the title bar. On iOS its top margin is 20 units
                    // larger, 80 instead of 60.
                    var margin = new Thickness(16, 60, 16, 16);
                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        margin = new Thickness(16, (80), 16, 16);
                    }
                    ShowTip(FieldServiceTooltips.SearchFromTodoList, Translator.Translate("43970", "In the service list, you can search on the account, the configuration and (Contoso Suite 265 and above) the serial number."), LayoutOptions.Center, LayoutOptions.Start, margin, TipHelper.TipDirection.Up);
                }
            }
        }

        /// <summary>
        /// Removes the same seven subscriptions that OnViewIsAppearing adds, so the messaging
        /// center no longer calls back into this view model once the view is gone.
        /// </summary>
        public override void OnViewDestroyed()
        {
            MessagingCenter.Unsubscribe<CyveTix.App.ViewModels.BaseClasses.BasePopupViewModel>(this, "LineSaved");
            MessagingCenter.Unsubscribe<IMainCardViewModel>(this, "CardChanged");
            MessagingCenter.Unsubscribe<ISignCardViewModel>(this, "Signed");
            MessagingCenter.Unsubscribe<IAddPhotoViewModel>(this, "PhotoAdded");
            MessagingCenter.Unsubscribe<ISynchronizeDataViewModel>(this, "DataSynchronized");
            MessagingCenter.Unsubscribe<MenuFSOptionsCellModel>(this, "GoOnlineWithoutUpload");
            MessagingCenter.Unsubscribe<MenuFSOptionsCellModel>(this, "GoLocal");

            base.OnViewDestroyed();
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);

            // Each appearance leaves conflict mode. The conflict list reached through
            // CheckConflicts works in that mode.
            _applicationInfo.IsConflictMode = false;

            // Unsubscribing before subscribing keeps handlers from stacking when the page appears
            // more than once. Without it, a single "CardChanged" message would trigger one GetData
            // call per earlier appearance.
            MessagingCenter.Unsubscribe<CyveTix.App.ViewModels.BaseClasses.BasePopupViewModel>(this, "LineSaved");
            MessagingCenter.Unsubscribe<IMainCardViewModel>(this, "CardChanged");
            MessagingCenter.Unsubscribe<ISignCardViewModel>(this, "Signed");
            MessagingCenter.Unsubscribe<IAddPhotoViewModel>(this, "PhotoAdded");
            MessagingCenter.Unsubscribe<ISynchronizeDataViewModel>(this, "DataSynchronized");
            MessagingCenter.Unsubscribe<MenuFSOptionsCellModel>(this, "GoOnlineWithoutUpload");
            MessagingCenter.Unsubscribe<MenuFSOptionsCellModel>(this, "GoLocal");

            // Switching online without upload reloads the list, without synchronizing, only when
            // no refresh is already running, and closes the menu first. The reachability state is
            // re-evaluated in every case, so the banners follow the changed setting.
            MessagingCenter.Instance.Subscribe<MenuFSOptionsCellModel>(this, "GoOnlineWithoutUpload", async (obj) =>
            {
                if (!IsRefreshing)
                {
                    IsRefreshing = true;
                    _navigationService.SetMenuOpen(false);
                    await GetData(true, string.Empty, false);
                }
                HandleReachability();
            });

            // Switching to local mode only re-evaluates the banners and title bar. The list is not
            // reloaded.
            MessagingCenter.Instance.Subscribe<MenuFSOptionsCellModel>(this, "GoLocal", async (obj) =>
            {
                HandleReachability();
            });

            // Each of these messages (photo added, signed, data synchronized, line saved, card
            // changed) reloads the list with the refreshing indicator and no search filter.
            MessagingCenter.Instance.Subscribe<IAddPhotoViewModel>(this, "PhotoAdded", async (obj) =>
            {
                await GetData(true);
            });

            MessagingCenter.Instance.Subscribe<ISignCardViewModel>(this, "Signed", async (obj) =>
            {
                await GetData(true);
            });

            MessagingCenter.Instance.Subscribe<ISynchronizeDataViewModel>(this, "DataSynchronized", async (obj) =>
            {
                await GetData(true);
            });

            MessagingCenter.Instance.Subscribe<CyveTix.App.ViewModels.BaseClasses.BasePopupViewModel>(this, "LineSaved", async (obj) =>
            {
                await GetData(true);
            });

            MessagingCenter.Instance.Subscribe<IMainCardViewModel>(this, "CardChanged", async (obj) =>
            {
                await GetData(true);
            });
            // Re-applied on every appearance, because the local-mode setting or the network may
            // have changed while another page was shown.
            HandleReachability();
        }

        /// <summary>
        /// Chooses one of three states. With the local setting on, it shows the offline banner with
        /// the last update time and per-group refresh buttons. When online without internet access,
        /// it shows the connection-dropped banner. When online with internet access, it shows
        /// connected and removes the first-time local tip.
        /// </summary>
        protected override void HandleReachability()
        {
            base.HandleReachability();
            // "Online" here means only that the local-mode setting is off. The actual network
            // state is checked separately in the else branch.
            _online = !_settings.GetBoolValue("FieldServiceLocal");

            IsRefreshVisible = _online;
            if (!_online)
            {
                Titlebar.SetStatus(ConnectionStatus.Offline);
                IsConnectionDroppedVisible = false;
                IsOfflineInfoVisible = true;
                // Builds text of the form "Date last updated <short date> at <short time>". The
                // short date and time use the current culture's formats applied to _lastUpdated.
                OfflineText = Translator.Translate("25594", "Date last updated") + " " + _lastUpdated.ToShortDateString() + " " + Translator.Translate("42604", "at") + " " + _lastUpdated.ToShortTimeString();
                OfflineSubText = Translator.Translate("34428", "Update now");

                // In local mode every existing group shows its own refresh button. Tapping it runs
                // Group_RefreshTapped, which synchronizes just that group.
                ToDoList.ForEach(t => t.RefreshVisible = true);

                // The first-time local tip appears until it is dismissed. TipDismissed then
                // records it as read and chains the master-data tip.
                if (!_online && !_settingsDataSource.TipsRead.Contains(FieldServiceTooltips.FirstTimeLocalTodoList))
                {
                    var margin = new Thickness(16, 100, 16, 16);
                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        margin = new Thickness(16, 120, 16, 16);
                    }

                    ShowTip(FieldServiceTooltips.FirstTimeLocalTodoList, Translator.Translate("43958", "Your service list shows your next service orders. You need to keep this list up-to-date by updating your work regularly. Tap on this bar to upload your work and to download your upcoming service orders.") + " " +
                        Translator.Translate("43959", "You will need to have an internet connection for this."),
                        LayoutOptions.Center, LayoutOptions.Start, margin, TipHelper.TipDirection.Up);
                }
            }
            else
            {
                // Any NetworkAccess value other than Internet (for example ConstrainedInternet or
                // Local) is treated as a dropped connection.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    Titlebar.SetStatus(ConnectionStatus.Disconnected);
                    IsConnectionDroppedVisible = true;
                    IsOfflineInfoVisible = false;

                    ToDoList.ForEach(t => t.RefreshVisible = false);

                }
                else
                {
                    Titlebar.SetStatus(ConnectionStatus.Connected);
                    IsConnectionDroppedVisible = false;
                    IsOfflineInfoVisible = false;

                    ToDoList.ForEach(t => t.RefreshVisible = false);

                    // Removed only in the fully connected state. In the disconnected state a tip
                    // that is already showing stays.
                    RemoveTip(FieldServiceTooltips.FirstTimeLocalTodoList);
                }
            }
        }

        /// <summary>
        /// Sets the banner layout for the device idiom, hides the search overlay, performs the
        /// first load with the loading indicator, and then shows the offline-mode menu tip once.
        /// </summary>
        protected async override void OnInitialized()
        {
            base.OnInitialized();
            _applicationInfo.IsConflictMode = false;

            if (Device.Idiom.Equals(TargetIdiom.Phone))
            {
                // On phones the banner text stacks vertically at double cell height so it can take
                // two lines. Other idioms lay it out horizontally at single cell height with 16
                // units of spacing.
                OfflineTextOrientation = StackOrientation.Vertical;
                OfflineTextSpacing = 0;

                //To show 2 lines of text
                OfflineTextHeight = Convert.ToDouble(Application.Current.Resources["DoubleCellHeight"]);
            }
            else
            {
                OfflineTextOrientation = StackOrientation.Horizontal;
                OfflineTextSpacing = 16;

                OfflineTextHeight = Convert.ToDouble(Application.Current.Resources["SingleCellHeight"]);
            }

            SearchOverlay.ShowMyAll = false;
            SearchOverlay.Hide(false, false);

            // The first load finishes before the menu tip is considered, so the tip and the opened
            // menu appear over a populated list.
            await GetData(false);

            if (!_settingsDataSource.TipsRead.Contains(FieldServiceTooltips.AboutOfflineInMenu))
            {
                var margin = new Thickness(16, 200, 16, 16);
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    margin = new Thickness(16, 220, 16, 16);
                }

                // The tip text depends on whether the server allows offline field service. One
                // version explains local mode and the other says an administrator has to enable
                // it.
                if (_applicationInfo.ServerInfo.EnableFieldServiceOffline)
                {
                    ShowTipInMenu(FieldServiceTooltips.AboutOfflineInMenu, Translator.Translate("43956", "With this app, you can switch to local mode if you expect to be working without an internet connection.") + "\n" + Translator.Translate("43957", "To work in local mode, you need to download master data to your device and make sure you have the latest service orders downloaded to your service list."), LayoutOptions.Center, LayoutOptions.Start, margin, TipHelper.TipDirection.Up, LayoutOptions.Center);
                }
                else
                {
                    ShowTipInMenu(FieldServiceTooltips.AboutOfflineInMenu, Translator.Translate("43686", "Your administrator has to enable the use of 'Local mode' in the Mobile settings in Contoso Suite in order to work in local mode in the Field Service H app."), LayoutOptions.Center, LayoutOptions.Start, margin, TipHelper.TipDirection.Up, LayoutOptions.Center);
                }

                // The menu is opened so that the tip, which points into the menu, is visible next
                // to its target.
                OpenMenu();
            }
        }

        /// <summary>
        /// Stores every dismissed tip as read so it is not shown again. Dismissing the first-time
        /// local tip immediately shows the master-data tip in the menu and opens the menu for it.
        /// </summary>
        public override void TipDismissed(string identifier)
        {
            base.TipDismissed(identifier);
            TipHelper.StoreReadSetting(identifier, _settingsDataSource);
            if (FieldServiceTooltips.FirstTimeLocalTodoList.Equals(identifier))
            {
                // Places the master-data tip far down the menu, at a top margin of 432, or 452 on
                // iOS, with its arrow pointing left.
                var margin = new Thickness(16, 432, 16, 16);
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    margin = new Thickness(16, 452, 16, 16);
                }
                ShowTipInMenu(FieldServiceTooltips.MasterDataFromMenu, Translator.Translate("43952", "You can select 'Master data' to download the data needed to make changes to your service orders when working in local mode."), LayoutOptions.Center, LayoutOptions.Start, margin, TipHelper.TipDirection.Left, LayoutOptions.Center);
                OpenMenu();
            }
        }

        #region More properties
        /// <summary>
        /// The More properties back the details popup that MoreTapped fills for one item. Like the
        /// other properties here, each setter returns early on an equal value, so no redundant
        /// PropertyChanged is raised.
        /// </summary>
        private bool isMoreVisible;
        public bool IsMoreVisible
        {
            get
            {
                return isMoreVisible;
            }

            set
            {
                if (isMoreVisible == value)
                {
                    return;
                }

                isMoreVisible = value;
                OnPropertyChanged("IsMoreVisible");
            }
        }

        private string moreAddress1;
        public string MoreAddress1
        {
            get
            {
                return moreAddress1;
            }

            set
            {
                // Uses an ordinal comparison, so a change in letter case alone still counts as a
                // change and raises a notification.
                if (string.Equals(moreAddress1, value, StringComparison.Ordinal))
                {
                    return;
                }

                moreAddress1 = value;
                OnPropertyChanged("MoreAddress1");
            }
        }

        private string moreAddress2;
        public string MoreAddress2
        {
            get
            {
                return moreAddress2;
            }

            set
            {
                if (string.Equals(moreAddress2, value, StringComparison.Ordinal))
                {
                    return;
                }

                moreAddress2 = value;
                OnPropertyChanged("MoreAddress2");
            }
        }

        private bool showSerialNumber;
        public bool ShowSerialNumber
        {
            get
            {
                return showSerialNumber;
            }

            set
            {
                if (showSerialNumber == value)
                {
                    return;
                }

                showSerialNumber = value;
                OnPropertyChanged("ShowSerialNumber");
            }
        }

        private string moreSerialNumberText;
        public string MoreSerialNumberText
        {
            get
            {
                return moreSerialNumberText;
            }

            set
            {
                if (string.Equals(moreSerialNumberText, value, StringComparison.Ordinal))
                {
                    return;
                }

                moreSerialNumberText = value;
                OnPropertyChanged("MoreSerialNumberText");
            }
        }

        private string moreConfigurationText;
        public string MoreConfigurationText
        {
            get
            {
                return moreConfigurationText;
            }

            set
            {
                if (string.Equals(moreConfigurationText, value, StringComparison.Ordinal))
                {
                    return;
                }

                moreConfigurationText = value;
                OnPropertyChanged("MoreConfigurationText");
            }
        }

        private string moreProblemText;
        public string MoreProblemText
        {
            get
            {
                return moreProblemText;
            }

            set
            {
                if (string.Equals(moreProblemText, value, StringComparison.Ordinal))
                {
                    return;
                }

                moreProblemText = value;
                OnPropertyChanged("MoreProblemText");
            }
        }

        private Color moreBorderColor;
        public Color MoreBorderColor
        {
            get
            {
                return moreBorderColor;
            }

            set
            {
                if (moreBorderColor == value)
                {
                    return;
                }

                moreBorderColor = value;
                OnPropertyChanged("MoreBorderColor");
            }
        }

        public Stream CloseIcon
        {
            get
            {
                // CloseIcon comes from the core icon set. ConfigIcon, ProblemIcon and SerialIcon
                // instead pass this view model's type along with a field-service icon name.
                return SvgIconLoader.GetStream(CoreIcons.Cancel);
            }
        }

        public Stream ConfigIcon
        {
            get
            {
                return SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Config);
            }
        }

        public Stream ProblemIcon
        {
            get
            {
                return SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Torchlight);
            }
        }

        public Stream SerialIcon
        {
            get
            {
                return SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Barcode);
            }
        }
        #endregion More properties

        #region Titlebar Icons

        private IconLabelButtonViewModel searchButton;
        public IconLabelButtonViewModel SearchButton
        {
            get
            {
                return searchButton;
            }

            private set
            {
                if (Equals(searchButton, value))
                {
                    return;
                }

                searchButton = value;
                OnPropertyChanged(nameof(SearchButton));
            }
        }

        /// <summary>
        /// Set only in the constructor, from the platform check.
        /// </summary>
        private bool refreshButtonVisible;
        public bool RefreshButtonVisible
        {
            get
            {
                return refreshButtonVisible;
            }

            private set
            {
                if (refreshButtonVisible == value)
                {
                    return;
                }

                refreshButtonVisible = value;
                OnPropertyChanged(nameof(RefreshButtonVisible));
            }
        }

        private IconLabelButtonViewModel refreshButton;
        public IconLabelButtonViewModel RefreshButton
        {
            get
            {
                return refreshButton;
            }

            private set
            {
                if (Equals(refreshButton, value))
                {
                    return;
                }

                refreshButton = value;
                OnPropertyChanged(nameof(RefreshButton));
            }
        }

        private SearchOverlayViewModel searchOverlay;
        public SearchOverlayViewModel SearchOverlay
        {
            get
            {
                return searchOverlay;
            }

            private set
            {
                if (Equals(searchOverlay, value))
                {
                    return;
                }

                searchOverlay = value;
                OnPropertyChanged(nameof(SearchOverlay));
            }
        }
        #endregion Titlebar Icons

        /// <summary>
        /// Passes typeof(FieldServiceIcons), unlike the More icons, which pass the view model's
        /// runtime type.
        /// </summary>
        public Stream RefreshIcon
        {
            get
            {
                return SvgIconLoader.GetStream(typeof(FieldServiceIcons), FieldServiceIcons.Sync);
            }
        }

        /// <summary>
        /// OfflineTextOrientation, OfflineTextSpacing and OfflineTextHeight are set once in
        /// OnInitialized from the device idiom.
        /// </summary>
        private StackOrientation offlineTextOrientation;
        public StackOrientation OfflineTextOrientation
        {
            get
            {
                return offlineTextOrientation;
            }

            private set
            {
                if (offlineTextOrientation == value)
                {
                    return;
                }

                offlineTextOrientation = value;
                OnPropertyChanged("OfflineTextOrientation");
            }
        }

        private double offlineTextSpacing;
        public double OfflineTextSpacing
        {
            get
            {
                return offlineTextSpacing;
            }

            private set
            {
                if (offlineTextSpacing == value)
                {
                    return;
                }

                offlineTextSpacing = value;
                OnPropertyChanged("OfflineTextSpacing");
            }
        }

        private double offlineTextHeight;
        public double OfflineTextHeight
        {
            get
            {
                return offlineTextHeight;
            }

            private set
            {
                if (offlineTextHeight == value)
                {
                    return;
                }

                offlineTextHeight = value;
                OnPropertyChanged("OfflineTextHeight");
            }
        }

        /// <summary>
        /// Mirrors _online. HandleReachability sets it, so refresh is offered only while the
        /// local-mode setting is off.
        /// </summary>
        private bool isRefreshVisible;
        public bool IsRefreshVisible
        {
            get
            {
                return isRefreshVisible;
            }

            set
            {
                if (isRefreshVisible == value)
                {
                    return;
                }

                isRefreshVisible = value;
                OnPropertyChanged("IsRefreshVisible");
            }
        }

        private ConnectionTitlebarViewModel titlebar;
        public ConnectionTitlebarViewModel Titlebar
        {
            get
            {
                return titlebar;
            }

            set
            {
                if (Equals(titlebar, value))
                {
                    return;
                }

                titlebar = value;
                OnPropertyChanged(nameof(Titlebar));
            }
        }

        private string offlineText;
        public string OfflineText
        {
            get
            {
                return offlineText;
            }

            set
            {
                if (string.Equals(offlineText, value, StringComparison.Ordinal))
                {
                    return;
                }

                offlineText = value;
                OnPropertyChanged(nameof(OfflineText));
            }
        }

        private string offlineSubText;
        public string OfflineSubText
        {
            get
            {
                return offlineSubText;
            }

            set
            {
                if (string.Equals(offlineSubText, value, StringComparison.Ordinal))
                {
                    return;
                }

                offlineSubText = value;
                OnPropertyChanged(nameof(OfflineSubText));
            }
        }

        private bool isOfflineInfoVisible;
        /// <summary>
        /// HandleReachability never sets this and IsConnectionDroppedVisible both to true. The
        /// GetData error path also shows the dropped banner and hides the offline one.
        /// </summary>
        public bool IsOfflineInfoVisible
        {
            get
            {
                return isOfflineInfoVisible;
            }

            set
            {
                if (isOfflineInfoVisible == value)
                {
                    return;
                }
                isOfflineInfoVisible = value;
                OnPropertyChanged(nameof(IsOfflineInfoVisible));
            }
        }

        private bool isConnectionDroppedVisible;
        public bool IsConnectionDroppedVisible
        {
            get
            {
                return isConnectionDroppedVisible;
            }

            set
            {
                if (isConnectionDroppedVisible == value)
                {
                    return;
                }

                isConnectionDroppedVisible = value;
                OnPropertyChanged(nameof(IsConnectionDroppedVisible));
            }
        }

        private string connectionDroppedText;
        /// <summary>
        /// GetData resets this to a generic limited-connectivity message on every call. It is
        /// replaced by the exception message when a non-authentication error comes back.
        /// </summary>
        public string ConnectionDroppedText
        {
            get
            {
                return connectionDroppedText;
            }

            set
            {
                if (string.Equals(connectionDroppedText, value, StringComparison.Ordinal))
                {
                    return;
                }

                connectionDroppedText = value;
                OnPropertyChanged(nameof(ConnectionDroppedText));
            }
        }

        public string PageTitle => Translator.Translate("40910", "Service List");

        public string NoResultsLabel => Translator.Translate("41855", "Nothing planned");


        private bool hasNoResults;
        /// <summary>
        /// Set by UpdateList when no group was built. It differs from NoDataFound, which GetData
        /// takes from the unfiltered data: a search with no matches gives HasNoResults true while
        /// NoDataFound stays false.
        /// </summary>
        public bool HasNoResults
        {
            get
            {
                return hasNoResults;
            }
            set
            {
                if (hasNoResults == value)
                {
                    return;
                }

                hasNoResults = value;
                OnPropertyChanged(nameof(HasNoResults));
            }
        }

        private bool isEndOfList;
        public bool IsEndOfList
        {
            get
            {
                return isEndOfList;
            }

            set
            {
                if (isEndOfList == value)
                {
                    return;
                }

                isEndOfList = value;
                OnPropertyChanged(nameof(IsEndOfList));
            }
        }

        private ObservableCollection<ToDoListGroupingCollection<ToDoCellModel>> toDoList;
        /// <summary>
        /// Holds at most one group per GroupType, because UpdateList reuses an existing group of
        /// the same type. Groups appear in the order their first item occurs in the data.
        /// </summary>
        public ObservableCollection<ToDoListGroupingCollection<ToDoCellModel>> ToDoList
        {
            get
            {
                return toDoList;
            }

            set
            {
                if (Equals(toDoList, value))
                {
                    return;
                }

                toDoList = value;
                OnPropertyChanged(nameof(ToDoList));
            }
        }

        private bool isRefreshing;
        /// <summary>
        /// Apart from driving the indicator, this serves as the guard in the GoOnlineWithoutUpload
        /// handler against starting a second reload.
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }

            set
            {
                if (isRefreshing == value)
                {
                    return;
                }

                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        private string dayLabel;
        public string DayLabel
        {
            get
            {
                return dayLabel;
            }

            set
            {
                if (string.Equals(dayLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                dayLabel = value;
                OnPropertyChanged("DayLabel");
            }
        }

        private Color onlineColor;
        /// <summary>
        /// Set to the "RedMedium" resource color when GetData receives a non-authentication error.
        /// </summary>
        public Color OnlineColor
        {
            get
            {
                return onlineColor;
            }

            set
            {
                if (onlineColor == value)
                {
                    return;
                }

                onlineColor = value;
                OnPropertyChanged("OnlineColor");
            }
        }

        private IconLabelButtonViewModel previousButton;
        public IconLabelButtonViewModel PreviousButton
        {
            get
            {
                return previousButton;
            }

            set
            {
                if (Equals(previousButton, value))
                {
                    return;
                }

                previousButton = value;
                OnPropertyChanged("PreviousButton");
            }
        }

        private IconLabelButtonViewModel nextButton;
        public IconLabelButtonViewModel NextButton
        {
            get
            {
                return nextButton;
            }

            set
            {
                if (Equals(nextButton, value))
                {
                    return;
                }

                nextButton = value;
                OnPropertyChanged("NextButton");
            }
        }

        private IconLabelButtonViewModel dateButton;
        public IconLabelButtonViewModel DateButton
        {
            get
            {
                return dateButton;
            }

            set
            {
                if (Equals(dateButton, value))
                {
                    return;
                }

                dateButton = value;
                OnPropertyChanged("DateButton");
            }
        }

        #region Command Handlers
        public ICommand RefreshOfflineCommand { get; }
        /// <summary>
        /// First checks the injected reachability service and shows a message when the network is
        /// not reachable. HandleRefreshOfflineCommand then checks again through the device
        /// connectivity API.
        /// </summary>
        private void HandleRefreshOffline()
        {
            var networkStatus = _reachability.GetNetworkStatus();
            if (networkStatus.Equals(CyveTix.Helpers.NetworkStatus.NotReachable))
            {
                CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("42072", "You don't have an internet connection"));
            }
            else
            {
                HandleRefreshOfflineCommand();
            }
        }

        /// <summary>
        /// Runs a full synchronization. It checks connectivity and rights, shows a progress popup,
        /// reloads through GetData in synchronize mode, then prompts about conflicts. With
        /// fromSwitch set and conflicts found, it turns the local-mode setting on.
        /// </summary>
        private async void HandleRefreshOfflineCommand(bool fromSwitch = false)
        {
            CyveTix.Helpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "RefreshAllTapped");
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("42072", "You don't have an internet connection"));
                return;
            }

            // The status fetched here supplies AdminLocalAllowed. Synchronizing is refused when
            // the administrator has not allowed local work.
            var statusSetting = await _workRepository.CheckStatus();
            #region check rights
            if (!_applicationInfo.ServerInfo.IsServiceEngineer)
            {
                await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("41030", "You have insufficient rights in Contoso Suite to use the Field Service app."));

                IsLoading = false;
                IsRefreshing = false;

                return;
            }

            if (!statusSetting.AdminLocalAllowed)
            {
                await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("42498", "Your administrator has to enable the use of working local in the mobile settings in Contoso Suite."));
                return;
            }

            #endregion check rights

            IsRefreshing = true;
            // The sliding menu stays locked from here until the end of this method. Each early
            // return above happens before the lock, so none of them leaves the menu locked.
            SetSlidingMenuLocked(true);
            _lastUpdated = DateTime.Now;

            var progressViewModel = new ProgressViewModel(_workRepository, null);
            progressViewModel.SetTitle(Translator.Translate("17136", "Updating all work"));
            await _navigationService.ShowPopUpAsync<IProgressViewModel>(progressViewModel);

            // Passing isSynchronize makes GetData call SynchronizeWork and skip its own rights
            // check, which this method has already done.
            await GetData(true, string.Empty, true);

            progressViewModel.SetDone();
            // Keeps the done state visible for one second. The continuation is not guaranteed to
            // run on the UI thread, so the close is marshalled there.
            await Task.Delay(1000).ContinueWith(t => { Device.BeginInvokeOnMainThread(() => { progressViewModel.Close(true); }); });

            // CheckConflicts is async void and is not awaited. The setting change, menu unlock and
            // IsRefreshing reset below can therefore run while the conflict dialog is still open.
            CheckConflicts();
            if (fromSwitch && _conflictsFound)
            {
                _settings.SetBoolValue("FieldServiceLocal", true);
            }

            SetSlidingMenuLocked(false);
            IsRefreshing = false;
        }

        public ICommand BackgroundTappedCommand { get; }
        private void HandleBackgroundTapped()
        {
            // Hides the details popup that MoreTapped opened.
            View.HidePopup();
        }

        public ICommand CustomRefreshCommand { get; }
        private async void HandleCustomRefreshCommand()
        {
            await GetData(false, string.Empty, false);
        }

        public ICommand RefreshCommand { get; }
        #endregion Command Handlers

        /// <summary>
        /// Assigned from outside this class. MoreTapped and HandleBackgroundTapped use it to show
        /// and hide the details popup.
        /// </summary>
        public ToDoListView View { get; internal set; }
        private async void HandleRefreshCommand()
        {
            await GetData(true, string.Empty, false);
        }

        /// <summary>
        /// Shortcut for a reload with no search filter and no synchronization.
        /// </summary>
        private async Task<bool> GetData(bool refreshing)
        {
            return await GetData(refreshing, string.Empty);
        }

        /// <summary>
        /// Returns false only when the rights check fails. It returns true otherwise, including
        /// after an exception has gone to the shared handler. The refreshing flag chooses which
        /// busy indicator is shown, and both indicators are cleared at the end.
        /// </summary>
        private async Task<bool> GetData(bool refreshing, string searchParameter, bool isSynchronize = false)
        {
            //Set default
            _conflictsFound = false;

            var Title = Translator.Translate("43973", "Oops! Looks like you have limited connectivity.");
            var Body = Translator.Translate("43974", "Your service orders and materials might not be up to date.");
            // Joined as "Title, Body" into the default dropped-connection text. The error branch
            // below can override it.
            ConnectionDroppedText = Title + ", " + Body;
            try
            {
                if (refreshing)
                {
                    IsRefreshing = true;
                }
                else
                {
                    IsLoading = true;
                }

                if (!isSynchronize)
                {
                    var statusSetting = await _workRepository.CheckStatus();
                    #region check rights
                    if (!_applicationInfo.ServerInfo.IsServiceEngineer)
                    {
                        await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("41030", "You have insufficient rights in Contoso Suite to use the Field Service app."));

                        IsLoading = false;
                        IsRefreshing = false;

                        return false;
                    }
                    #endregion check rights
                }

                RepositoryResult<IEnumerable<ToDoItem>> result = null;

                if (isSynchronize)
                {
                    result = await _workRepository.SynchronizeWork();
                }
                else
                {
                    // Servers older than the IntegratedWebserviceCall version get the plain to-do
                    // list call. Newer ones get the work list for all groups.
                    if (_applicationInfo.ServerVersion < FieldServiceConstants.IntegratedWebserviceCall)
                    {
                        result = await _workRepository.GetToDoList();
                    }
                    else
                    {
                        result = await _workRepository.GetWorkList(GroupTypes.All);
                    }
                }

                // Case-insensitive substring match on request description, account name, serial
                // number description, serial number and configuration description. The last three
                // are skipped when empty. For example, the term "AB12" matches serial number
                // "xab123".
                if (!string.IsNullOrEmpty(searchParameter))
                {
                    searchParameter = searchParameter.ToLowerInvariant();
                    _data = result.Data.Where(d =>
                        d.RequestDescription.ToLowerInvariant().Contains(searchParameter)
                        || d.AccountName.ToLowerInvariant().Contains(searchParameter)
                        || (!string.IsNullOrEmpty(d.SerialNumberDescription) && d.SerialNumberDescription.ToLowerInvariant().Contains(searchParameter))
                        || (!string.IsNullOrEmpty(d.SerialNumber) && d.SerialNumber.ToLowerInvariant().Contains(searchParameter))
                        || (!string.IsNullOrEmpty(d.ConfigurationDescription) && d.ConfigurationDescription.ToLowerInvariant().Contains(searchParameter)));
                }
                else
                {
                    _data = result.Data;
                }

                // Local and no-connection results are not reported as errors here. An
                // authentication exception goes to the shared handler. Any other error turns the
                // color red and shows the exception message in the dropped banner.
                if (result.Status != RepositoryResultStatus.Local
                    && result.Status != RepositoryResultStatus.NoConnection
                    && result.Type == RepositoryResultType.WithError)
                {
                    if (result.Exception is CalvetroAuthenticationException calvetroAuthenticationException)
                    {
                        await CyveTix.App.Helpers.Utilities.HandleException(calvetroAuthenticationException);
                    }
                    else
                    {
                        OnlineColor = (Color)Application.Current.Resources["RedMedium"];
                        IsConnectionDroppedVisible = true;
                        IsOfflineInfoVisible = false;
                        ConnectionDroppedText = result.Exception.Message;
                    }
                }

                // Only a synchronization can mark conflicts. A warning from a normal load is
                // ignored here.
                if (isSynchronize && result.Type == RepositoryResultType.WithWarning)
                {
                    _conflictsFound = true;
                }

                // Based on the unfiltered repository data, so it reports an empty source rather
                // than an empty search result.
                NoDataFound = result.Data == null ||
                              !result.Data.Any();

                // UpdateList is async void and is not awaited. In local mode its per-item
                // main-card lookups can still be running after this method has cleared the busy
                // indicators.
                UpdateList(result.Status);
            }
            catch (Exception e)
            {
                await CyveTix.App.Helpers.Utilities.HandleException(e);
            }

            // Ends the overlay's busy state after a search-triggered load. The null-conditional
            // covers calls when no overlay exists.
            SearchOverlay?.SetBusy(false);
            IsLoading = false;
            IsRefreshing = false;

            return true;
        }

        private async void UpdateList(RepositoryResultStatus resultStatus)
        {
            ToDoList.Clear();

            if (_data != null)
            {
                foreach (var item in _data)
                {
                    // Classification by start day, with today as day D: D+1 goes to Tomorrow, D-1
                    // to Yesterday, D-3 to Older and D+4 to Future. Only Older and Future cells
                    // show their date.
                    var groupType = GroupTypes.Today;
                    var key = "";
                    var showDateInCell = false;
                    if (item.StartDate.Date.Equals(DateTime.Today.Date))
                    {
                        groupType = GroupTypes.Today;
                        key = Translator.Translate("8182", "Today");
                    }
                    else if (item.StartDate.Date.Equals(DateTime.Today.Date.AddDays(1)))
                    {
                        groupType = GroupTypes.Tomorrow;
                        key = Translator.Translate("17919", "Tomorrow");
                    }
                    else if (item.StartDate.Date.Equals(DateTime.Today.Date.AddDays(-1)))
                    {
                        groupType = GroupTypes.YesterDay;
                        key = Translator.Translate("17866", "Yesterday");
                    }
                    else if (item.StartDate < DateTime.Today.Date)
                    {
                        groupType = GroupTypes.Older;
                        key = Translator.Translate("40848", "Older");
                        showDateInCell = true;
                    }
                    else
                    {
                        groupType = GroupTypes.Future;
                        key = Translator.Translate("40968", "Future");
                        showDateInCell = true;
                    }

                    var group = ToDoList.Where(e => e.GroupType.Equals(groupType)).FirstOrDefault();

                    if (group == null)
                    {
                        // The group's header text and date come from the first item that creates
                        // it. Later items in the same group do not change them.
                        group = new ToDoListGroupingCollection<ToDoCellModel>(key, Helpers.Utilities.GetUpdatedStringFromDate(item.LastUpdated))
                        {
                            date = item.StartDate.Date,
                            ShowDateInCells = showDateInCell,
                            RefreshVisible = !_online,
                            GroupType = groupType
                        };

                        // Groups are recreated on every rebuild, and each new group gets its own
                        // refresh handler.
                        group.RefreshTapped += Group_RefreshTapped;

                        ToDoList.Add(group);
                    }

                    var hasLocalChanges = false;
                    var hasMainCardData = true;
                    if (resultStatus == RepositoryResultStatus.Local)
                    {
                        // Loads the stored main card for each item one after another. An item has
                        // local changes when the card's status, or any of its lines' statuses,
                        // differs from NoChange. A missing card marks the cell as lacking
                        // main-card data.
                        var mainCard = await _workRepository.GetMainCard(item.JobDetailId, true);
                        if (mainCard.Data != null)
                        {
                            item.Status = mainCard.Data.Status;
                            hasLocalChanges = mainCard.Data.Status != Status.NoChange || mainCard.Data.Lines.Count(c => c.Status != Status.NoChange) > 0;
                        }
                        else
                        {
                            hasMainCardData = false;
                        }

                    }

                    var cell = new ToDoCellModel(item, hasLocalChanges, hasMainCardData, showDateInCell, ItemType.TODO);

                    cell.Tapped += Cell_Tapped;
                    cell.MoreTapped += MoreTapped;

                    group.Add(cell);
                }
            }

            HasNoResults = !ToDoList.Any();
        }

        /// <summary>
        /// Fills the details popup for one item. A non-blank service address takes priority;
        /// otherwise the account address is shown as "ZipCode City Country". For example, a blank
        /// ServiceAddress shows Address and then its zip code, city and country.
        /// </summary>
        private void MoreTapped(object sender, ToDoItem e)
        {
            MoreBorderColor = CyveTix.App.Helpers.Utilities.GetHexColor(e.RequestColor);
            if (e.ServiceAddress != null && !string.IsNullOrWhiteSpace(e.ServiceAddress))
            {
                MoreAddress1 = e.ServiceAddress;
                MoreAddress2 = e.ServiceZipCode + " " + e.ServiceCity;
            }
            else
            {
                MoreAddress1 = e.Address;
                MoreAddress2 = e.ZipCode + " " + e.City + " " + e.Country;
            }

            MoreProblemText = Translator.Translate("22010", "Problem") + " " + e.ProblemDescription;
            // The serial row is shown only when a serial number exists, although its text is built
            // in every case.
            ShowSerialNumber = !string.IsNullOrEmpty(e.SerialNumber);
            MoreSerialNumberText = Translator.Translate("6057", "Serial number") + " " + e.SerialNumber + " " + e.SerialNumberDescription;
            MoreConfigurationText = Translator.Translate("16797", "Configuration") + " " + e.ConfigurationHeader + " - " + e.ConfigurationDescription;
            IsMoreVisible = true;

            // Anchors the popup to the tapped cell, obtained with an as-cast on the sender.
            View.ShowPopup(sender as ViewCell);
        }

        #region Events
        private void Cell_Tapped(object sender, ToDoItem e)
        {
            if (e == null)
            {
                return;
            }

            CyveTix.Helpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

            // Navigates to the main card for the tapped item. A null item is ignored.
            _navigationService.NavigateTo<IMainCardViewModel>(new MainCardParameter { Item = e });
        }

        /// <summary>
        /// Synchronizes one day group and then replaces that group's cells with the returned items.
        /// Those cells are built with no local changes and with main-card data present. The group's
        /// last-updated text ends up taken from the final returned item.
        /// </summary>
        private async void Group_RefreshTapped(object sender, ToDoListGroupingCollection<ToDoCellModel> e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("42072", "You don't have an internet connection"));
                return;
            }

            var statusSetting = await _workRepository.CheckStatus();

            #region check rights
            if (!_applicationInfo.ServerInfo.IsServiceEngineer)
            {
                await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("41030", "You have insufficient rights in Contoso Suite to use the Field Service app."));

                IsLoading = false;
                IsRefreshing = false;

                return;
            }

            var servierVersion = _applicationInfo.ServerInfo.ServerVersion;
            if (!statusSetting.AdminLocalAllowed)
            {
                await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("42498", "Your administrator has to enable the use of working local in the mobile settings in Contoso Suite."));
                return;
            }

            #endregion check rights

            _conflictsFound = false;

            var groupType = e.GroupType;

            CyveTix.Helpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "RefreshDayTapped", e.date.ToLongDateString());

            var progressViewModel = new ProgressViewModel(_workRepository, null);
            await _navigationService.ShowPopUpAsync<IProgressViewModel>(progressViewModel);

            // The title is set after the popup is shown and combines the updating text with the
            // group header.
            progressViewModel.SetTitle(Translator.Translate("17136", "Updating...") + " " + e.GroupHeader);

            var result = await _workRepository.SynchronizeWorkForGroup(groupType);
            if (result.Type == RepositoryResultType.WithWarning)
            {
                _conflictsFound = true;
            }

            foreach (var item in ToDoList)
            {
                // When the synchronization returns no data, the matching group is left as it was
                // instead of being emptied.
                if (item.GroupType.Equals(e.GroupType) && result.Data != null)
                {
                    item.Clear();
                    foreach (var dataItem in result.Data)
                    {
                        item.LastUpdatedText = Helpers.Utilities.GetUpdatedStringFromDate(dataItem.LastUpdated);
                        var itemModel = new ToDoCellModel(dataItem, false, true, item.ShowDateInCells, ItemType.TODO);
                        itemModel.Tapped += Cell_Tapped;
                        itemModel.MoreTapped += MoreTapped;
                        item.Add(itemModel);
                    }
                }
            }

            progressViewModel.SetDone();
            // Shows the done state for one second, then closes the popup on the UI thread before
            // the conflict check.
            await Task.Delay(1000)
                .ContinueWith(t =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        progressViewModel.Close(true);
                    });
                });

            CheckConflicts();
        }

        /// <summary>
        /// Does nothing unless the last synchronization set _conflictsFound. Otherwise it asks a
        /// yes/no question. When ShowDialog returns false, it clears the busy indicators and
        /// navigates through the menu to the conflict list.
        /// </summary>
        private async void CheckConflicts()
        {
            if (_conflictsFound)
            {
                var message = Translator.Translate("42520", "Conflicts occurred while updating your work") + " " + Translator.Translate("42521", "Show those conflicts now?");

                var result = await CyveTix.App.Helpers.Utilities.ShowDialog(Translator.Translate("3749", "Warning"),
                    message,
                    Translator.Translate("1015", "Yes"),
                    Translator.Translate("1014", "No"));

                if (!result)
                {
                    IsLoading = false;
                    IsRefreshing = false;
                    await _navigationService.NavigateFromMenu(typeof(IConflictListViewModel));
                }
            }
        }
        #endregion Events
    }
}
