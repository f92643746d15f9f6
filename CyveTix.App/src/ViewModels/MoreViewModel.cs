using System;
using System.Collections.Generic;
using System.Linq;
using CyveTix.App.Constants;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.UserSettings;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Stream = System.IO.Stream;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.Models;
using Plugin.DeviceOrientation;
using Xamarin.Essentials;

namespace CyveTix.App.ViewModels
{
    /// <summary>
    /// Backs the "more" menu: builds cells from the menu list sent over "MoreMenuChanged", pulls
    /// the company switch out of that list, refreshes unread counters and the notification badge,
    /// and shows the switch-company and settings tips in turn.
    /// </summary>
    public class MoreViewModel : BaseViewModel, IMoreViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ICoreApplicationInfo _applicationInfo;
        private readonly ICoreSettings _coreSettings;
        private bool _isRetrievingMenuCounters;
        private bool _isAllItemsButtonVisible;
        private IMenuCellModel _companySwitch;
        private bool _isCompanySwitchVisible;
        private bool _isAllItemsVisible;
        private List<IMenuItem> _parameter;
        private IMenuHeader _menuHeader;
        private ObservableCollection<IMenuCellModel> _menuItems;
        private bool _isNotificationIndicatorVisible;
        private string _badgeLabel;
        private bool _isNotificationCenterVisible;
        private AllMenuItemsViewModel _allItems;

        public bool IsAllItemsButtonVisible
        {
            get => _isAllItemsButtonVisible;
            set
            {
                if (_isAllItemsButtonVisible == value)
                {
                    return;
                }

                _isAllItemsButtonVisible = value;

                OnPropertyChanged(nameof(IsAllItemsButtonVisible));
            }
        }
        
        public IMenuCellModel CompanySwitch
        {
            get => _companySwitch;
            set
            {
                if (Equals(_companySwitch, value))
                {
                    return;
                }

                _companySwitch = value;

                OnPropertyChanged(nameof(CompanySwitch));
            }
        }

        public bool IsCompanySwitchVisible
        {
            get => _isCompanySwitchVisible;
            set
            {
                if (_isCompanySwitchVisible == value)
                {
                    return;
                }

                _isCompanySwitchVisible = value;

                OnPropertyChanged(nameof(IsCompanySwitchVisible));
            }
        }

        public bool IsAllItemsVisible
        {
            get => _isAllItemsVisible;
            private set
            {
                if (_isAllItemsVisible == value)
                {
                    return;
                }

                _isAllItemsVisible = value;

                // AllItemsCommand is re-raised too, so bindings that read the command refresh
                // along with the visibility.
                OnPropertyChanged(nameof(AllItemsCommand));
                OnPropertyChanged(nameof(IsAllItemsVisible));
            }
        }

        public List<IMenuItem> Parameter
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
        /// View model for our "Menu Header"
        /// </summary>
        public IMenuHeader MenuHeader
        {
            get => _menuHeader;
            set
            {
                if (Equals(_menuHeader, value))
                {
                    return;
                }

                _menuHeader = value;

                OnPropertyChanged(nameof(MenuHeader));
            }
        }
        public ObservableCollection<IMenuCellModel> MenuItems
        {
            get => _menuItems;
            set
            {
                if (Equals(_menuItems, value))
                {
                    return;
                }

                _menuItems = value;

                OnPropertyChanged(nameof(MenuItems));
            }
        }
        public Stream NotificationIcon => SvgIconLoader.GetStream(CoreIcons.Bell);
        public Stream SettingsIcon => SvgIconLoader.GetStream(CoreIcons.Settings);
        public bool IsNotificationIndicatorVisible
        {
            get => _isNotificationIndicatorVisible;
            set
            {
                if (_isNotificationIndicatorVisible == value) { return; }

                _isNotificationIndicatorVisible = value;

                OnPropertyChanged(nameof(IsNotificationIndicatorVisible));
            }
        }
        public string BadgeLabel
        {
            get => _badgeLabel;
            set
            {
                if (string.Equals(_badgeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _badgeLabel = value;

                OnPropertyChanged(nameof(BadgeLabel));
            }
        }

        public bool IsNotificationCenterVisible
        {
            get => _isNotificationCenterVisible;
            set
            {
                if (_isNotificationCenterVisible == value)
                {
                    return;
                }

                _isNotificationCenterVisible = value;

                OnPropertyChanged(nameof(IsNotificationCenterVisible));
            }
        }
        public Stream AllItemsIcon => SvgIconLoader.GetStream(CoreIcons.Hamburger);
        public string AllItemsCaption => Translator.Translate("37373", "View All");

        public AllMenuItemsViewModel AllItems
        {
            get => _allItems;
            set
            {
                if (Equals(_allItems, value))
                {
                    return;
                }

                _allItems = value;

                OnPropertyChanged(nameof(AllItemsCommand));
                OnPropertyChanged(nameof(AllItems));
            }
        }

        /// <summary>
        /// A new Command is created on each read; the tap toggles the all-items panel depending on
        /// IsAllItemsVisible.
        /// </summary>
        public ICommand AllItemsCommand => new Command(HandleAllItemsCommand);
        private void HandleAllItemsCommand()
        {
            if (IsAllItemsVisible)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "AllItemsTappedWhileAlreadyOpen");
                // IsAllItemsVisible is not cleared here; it turns false only when AllItems reports
                // closing through OnAllItemsClosed.
                AllItems.Close();
            }
            else
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "AllItemsTappedWhileClosed");
                // Set before Open so a second tap during opening goes to the close branch.
                IsAllItemsVisible = true;
                AllItems.Open();
            }
        }

        public ICommand SettingsCommand => new Command(HandleSettingsCommand);

        private void HandleSettingsCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SettingsTapped");

            // Close tooltip
            var settings = IoC.Container.Resolve<ICoreSettings>();
            // The tip is stored as read before the view is told to close it, so tapping settings
            // also stops the tip from coming back.
            TipHelper.StoreReadSetting(CoreTooltips.SettingsFromMoreMoreMenu, settings);
            MessagingCenter.Send<BaseViewModel, string>(this, "CloseTooltip", CoreTooltips.SettingsFromMoreMoreMenu);

            _navigationService.NavigateTo(typeof(ISettingsViewModel));
        }
        public ICommand NotificationCenterCommand => new Command(HandleNotificationCenterCommand);
        private void HandleNotificationCenterCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "NotificationCenterTapped");
            _navigationService.NavigateTo(typeof(INotificationCenterViewModel));
            // The unread flag is cleared after navigation starts; the numeric BadgeCount
            // preference is reset by NotificationCenterViewModel when its view appears.
            NotificationService.SetHasUnreadNotifications(false);
        }

        public MoreViewModel(INavigationService navigationService, ICoreApplicationInfo applicationInfo, IMenuHeader menuHeader, ICoreSettings coreSettings)
        {
            _navigationService = navigationService;
            _applicationInfo = applicationInfo;
            _coreSettings = coreSettings;
            MenuHeader = menuHeader;
            AnalyticsScreenName = "MenuMore";

            // Read once at construction; later changes to the application setting are not picked
            // up by this instance.
            IsNotificationCenterVisible = _applicationInfo.ShowNotificationCenterInMenu;

            MenuItems = new ObservableCollection<IMenuCellModel>();

            // The menu stays empty until this message supplies Parameter, because BuildMenu
            // returns early while Parameter is null.
            MessagingCenter.Subscribe<TabMenuViewModel, List<IMenuItem>>(this, "MoreMenuChanged", (sender, newMenu) =>
            {
                Parameter = newMenu;
                BuildMenu();
            }, null);

            MessagingCenter.Subscribe<IThemeChanged>(this, "ThemeChanged", sender =>
            {
                BuildMenu();
            }, null);

            MessagingCenter.Subscribe<IDivisionChanged>(this, "DivisionChanged", async sender =>
            {
                BuildMenu();
            }, null);

            // The all-items panel and its button exist only when edit menu is enabled and an
            // editable menu is present; otherwise AllItems stays null.
            if (applicationInfo.IsEditMenuVisible && applicationInfo.EditableMenu != null)
            {
                AllItems = new AllMenuItemsViewModel(applicationInfo, false);
                AllItems.CloseTapped = OnAllItemsClosed;
                AllItems.ItemTapped = OnAllItemsItemTapped;

                IsAllItemsButtonVisible = true;
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            IsLoading = false;
            BuildMenu();
        }

        /// <summary>
        /// The tips are chained: dismissing the switch-company tip shows the settings tip next.
        /// </summary>
        public override void TipDismissed(string identifier)
        {
            base.TipDismissed(identifier);

            if (identifier.Equals(CoreTooltips.SwitchCompany))
            {
                OpenSettingsTooltip();
            }
        }

        protected override async void OnViewIsAppearing(object sender, System.EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            // Not awaited; counters load in the background while the tips below are shown.
            SetMenuCounters();

            await Device.InvokeOnMainThreadAsync(() =>
            {
                // Switch company if visible
                if (!_coreSettings.TipsRead.Contains(CoreTooltips.SwitchCompany) && IsCompanySwitchVisible)
                {
                    ShowTip(CoreTooltips.SwitchCompany,
                        Translator.Translate("44095", "Switch your company here."),
                        LayoutOptions.Center,
                        LayoutOptions.Start,
                        new Thickness(16, 264, 16, 16),
                        TipHelper.TipDirection.Up,
                        LayoutOptions.Center);
                }
                else
                {
                    OpenSettingsTooltip();
                }
            });           
        }

        private void OpenSettingsTooltip()
        {
            if (!_coreSettings.TipsRead.Contains(CoreTooltips.SettingsFromMoreMoreMenu))
            {
                ShowTip(CoreTooltips.SettingsFromMoreMoreMenu,
                    Translator.Translate("44096", "Tap for more settings, such as home page, menu order, and theme."),
                    LayoutOptions.End,
                    LayoutOptions.Start,
                    new Thickness(16, 48, 16, 16),
                    TipHelper.TipDirection.Custom,
                    LayoutOptions.End);
            }
        }

        /// <summary>
        /// Guarded by _isRetrievingMenuCounters so overlapping appearances do not fetch counters
        /// twice; the flag is cleared only at the end, so an exception outside the per-item try
        /// would leave it set and block later refreshes.
        /// </summary>
        private async void SetMenuCounters()
        {
            if (_isRetrievingMenuCounters)
            {
                return;
            }

            _isRetrievingMenuCounters = true;
            var ioc = (CalvetroApplication)Application.Current;

            foreach (var menuItem in _applicationInfo.Menu)
            {
                if (menuItem is NavigationMenuItem navItem && navItem.HasUnreadCounter)
                {
                    try
                    {
                        var counter = await ioc.GetMenuCounter(navItem.Identifier);
                        navItem.UnreadCount = counter;
                        // Only the matching MenuItemCellModel is refreshed; cells of other types
                        // or with no identifier are skipped.
                        var vm = MenuItems.FirstOrDefault(x => x.Identifier != null && x.Identifier.Equals(navItem.Identifier)) as MenuItemCellModel;
                        vm?.UpdateUnreadCount();
                    }
                    catch (Exception)
                    {
                        // A failed counter fetch shows zero instead of a stale value.
                        navItem.UnreadCount = 0;
                    }
                }
            }

            if (IsNotificationCenterVisible)
            {
                // A positive stored count shows the number; otherwise a bare unread flag shows the
                // indicator with a single space as label, e.g. count 3 gives "3", count 0 with
                // unread gives " ".
                var count = Preferences.Get("BadgeCount", 0);

                if (count > 0)
                {
                    IsNotificationIndicatorVisible = true;
                    BadgeLabel = $"{count}";
                }
                else if (NotificationService.HasUnreadNotifications())
                {
                    BadgeLabel = " ";
                    IsNotificationIndicatorVisible = true;
                }
                else
                {
                    IsNotificationIndicatorVisible = false;
                }
            }

            _isRetrievingMenuCounters = false;
        }

        /// <summary>
        /// Rebuilds the whole collection on every call, so CellTapped and custom captions are
        /// reapplied after menu, theme or division changes.
        /// </summary>
        public void BuildMenu()
        {
            if (Parameter == null)
            {
                return;
            }

            MenuItems = new ObservableCollection<IMenuCellModel>();

            if (Parameter != null)
            {
                foreach (var item in Parameter)
                {
                    var menuSetting = _coreSettings.GetMenuInfo("menu_" + item.Identifier);
                    var menu = item.Menu;

                    // IsCompanySwitch may have been changed from the switch we included on startup
                    if (!IsCompanySwitchVisible && item.Identifier != null && (item.Identifier.Equals("CompanySwitch") || item.Identifier.Equals("LocalSwitch")))
                    {
                        CompanySwitch = item.Menu;
                        IsCompanySwitchVisible = true;
                        continue;
                    }

                    if (menu is MenuItemCellModel navigationMenu)
                    {
                        if (menuSetting != null && !string.IsNullOrWhiteSpace(menuSetting.CustomCaption))
                        {
                            navigationMenu.CustomCaption = menuSetting.CustomCaption;
                        }

                        navigationMenu.CellTapped = CellTapped;
                        MenuItems.Add(navigationMenu);    
                    }
                    else if (menu is MenuSeparatorCellModel separatorMenu)
                    {
                        // A stored custom caption overrides both the translated and the raw
                        // caption.
                        var caption = item.TermId != null ? Translator.Translate(item.TermId, item.Caption) : item.Caption;

                        if (menuSetting != null && !string.IsNullOrWhiteSpace(menuSetting.CustomCaption))
                        {
                            caption = menuSetting.CustomCaption;
                        }

                        separatorMenu.Caption = caption;
                        MenuItems.Add(separatorMenu);
                    }

                }
            }
        }

        /// <summary>
        /// _itemTapped blocks further taps until navigation finishes, so double taps do not push
        /// the page twice.
        /// </summary>
        private async void CellTapped(MenuItemCellModel itm)
        {
            if (itm == null || _itemTapped)
            {
                return;
            }

            _itemTapped = true;

            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped", itm.AnalyticsEvent);

            await _navigationService.NavigateTo(itm.ViewModelType);
            _itemTapped = false;

            // The all-items panel closes after navigation, whether the tap came from it or from
            // the menu list.
            AllItems?.Close();

        }

        private async void OnAllItemsClosed()
        {
            IsAllItemsVisible = false;
        }

        private void OnAllItemsItemTapped(MenuItemCellModel cell)
        {
            CellTapped(cell);
        }
    }
}
