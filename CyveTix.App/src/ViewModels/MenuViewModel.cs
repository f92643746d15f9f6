/*
 * Drives the side menu. It builds MenuItems from the application menu and the user's stored menu
 * settings. The list is rebuilt at construction, on every "UpdateMenu" or "ThemeChanged" message,
 * and each time the shell reports the menu opening. Row taps from the list and from the all items
 * panel both go through CellTapped, which ignores further taps while a navigation is under way.
 * The class also holds an optional all items panel, a single tip balloon laid over the menu, and a
 * notification badge read from stored preferences.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.UserSettings;
using CyveTix.App.Views;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels
{
    /// <summary>
    /// The side menu of the shell: the user header, the app's menu in its order (with the user's
    /// own captions, hiding what the user switched off), settings and the notification centre. A
    /// row opens its screen as the new root.
    /// </summary>
    public class MenuViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ICoreApplicationInfo _applicationInfo;
        private readonly ICoreSettings _coreSettings;

        public MenuViewModel(INavigationService navigationService, ICoreApplicationInfo applicationInfo, IMenuHeader menuHeader, ICoreSettings coreSettings)
        {
            AnalyticsScreenName = "Menu";
            _navigationService = navigationService;
            _applicationInfo = applicationInfo;
            _coreSettings = coreSettings;
            MenuHeader = menuHeader;
            IsNotificationCenterVisible = applicationInfo.ShowNotificationCenterInMenu;

            SettingsCommand = new Command(HandleSettingsCommand);
            NotificationCenterCommand = new Command(HandleNotificationCenterCommand);
            CloseMenuCommand = new Command(() => _navigationService.SetMenuOpen(false));
            AllItemsCommand = new Command(HandleAllItemsCommand);

            // The all items panel exists only when menu editing is enabled and an editable menu is
            // present; otherwise AllItems stays null and its button stays hidden.
            if (applicationInfo.IsEditMenuVisible && applicationInfo.EditableMenu != null)
            {
                AllItems = new AllMenuItemsViewModel(applicationInfo, false);
                AllItems.CloseTapped = () => IsAllItemsVisible = false;
                // Taps in the all items panel share the menu's tap handler and its guard against
                // repeated taps.
                AllItems.ItemTapped = CellTapped;
                IsAllItemsButtonVisible = true;
            }

            // Either message rebuilds the whole row list, for instance so icons follow a theme
            // change.
            MessagingCenter.Subscribe<BaseViewModel>(this, "UpdateMenu", sender => BuildMenu());
            MessagingCenter.Subscribe<IThemeChanged>(this, "ThemeChanged", sender => BuildMenu());
            BuildMenu();
        }

        public IMenuHeader MenuHeader { get; }

        public ObservableCollection<IMenuCellModel> MenuItems { get; private set; }

        public Stream NotificationIcon => SvgIconLoader.GetStream(CoreIcons.Bell);

        public Stream SettingsIcon => SvgIconLoader.GetStream(CoreIcons.Settings);

        public Stream CloseMenuIcon => SvgIconLoader.GetStream(CoreIcons.Cancel);

        public Stream AllItemsIcon => SvgIconLoader.GetStream(CoreIcons.Hamburger);

        public string AllItemsCaption => Translator.Translate("37373", "View All");

        public bool IsNotificationCenterVisible { get; }

        public bool IsNotificationIndicatorVisible { get; set; }

        public string BadgeLabel { get; set; }

        public AllMenuItemsViewModel AllItems { get; }

        public bool IsAllItemsVisible { get; set; }

        public bool IsAllItemsButtonVisible { get; }

        public TipBalloonViewModel TipBalloon { get; set; }

        /// <summary>
        /// True whenever a balloon is set; ShowTip and RemoveTip switch it by replacing TipBalloon.
        /// </summary>
        public bool TipVisible => TipBalloon != null;

        public Thickness TipMargin { get; set; }

        public ICommand SettingsCommand { get; }

        public ICommand NotificationCenterCommand { get; }

        public ICommand CloseMenuCommand { get; }

        public ICommand AllItemsCommand { get; }

        /// <summary>
        /// Lays a tip balloon over the menu; dismissing it removes it and tells the owner.
        /// </summary>
        public void ShowTip(BaseViewModel owner, string identifier, string text, LayoutOptions horizontalAlignment, LayoutOptions verticalAlignment,
            Thickness margin, TipHelper.TipDirection direction, LayoutOptions iconAlignment, int rotation)
        {
            // The balloon is created with a zero margin; the given margin is applied through
            // TipMargin instead.
            var tip = PageView.CreateTip(identifier, text, horizontalAlignment, verticalAlignment, new Thickness(0), direction, iconAlignment, rotation);
            tip.DismissTapped += (sender, e) =>
            {
                // The balloon is removed before the owner is told of the dismissal.
                RemoveTip(identifier);
                owner?.TipDismissed(identifier);
            };
            TipMargin = margin;
            TipBalloon = tip;
        }

        /// <summary>
        /// Takes the menu's tip away (whichever it is for null) without reporting it as dismissed.
        /// </summary>
        public void RemoveTip(string identifier)
        {
            // A tip for another identifier is left in place, while a null identifier removes
            // whatever tip is shown.
            if (identifier == null || identifier == TipBalloon?.Identifier)
            {
                TipBalloon = null;
            }
        }

        /// <summary>
        /// Called by the shell when the menu opens or closes; opening refreshes the rows, the
        /// header and the badge.
        /// </summary>
        public void OnIsPresentedChanged(bool isPresented)
        {
            // Closing the menu does nothing; all refresh work happens on open.
            if (!isPresented)
            {
                return;
            }

            AnalyticsCore.SendEvent(AnalyticsScreenName, "MenuOpened");
            BuildMenu();
            MenuHeader?.Refresh();
            SetBadge();
        }

        /// <summary>
        /// Rows in the menu's order; a row the user switched off in the menu editor is left out,
        /// and a custom caption replaces the row's own.
        /// </summary>
        public void BuildMenu()
        {
            var items = new ObservableCollection<IMenuCellModel>();
            foreach (var item in _applicationInfo.Menu)
            {
                // Settings are looked up under "menu_" plus the item identifier; an item with no
                // stored setting is shown.
                var menuSetting = _coreSettings.GetMenuInfo("menu_" + item.Identifier);
                if (menuSetting != null && !menuSetting.IsSelected)
                {
                    continue;
                }

                // The cell models come from the menu items, and this loop sets their custom
                // caption and tap handler again on every rebuild.
                var menu = item.Menu;
                if (menu is MenuItemCellModel navigationMenu)
                {
                    // A blank custom caption leaves any caption set earlier unchanged; it is never
                    // cleared here.
                    if (!string.IsNullOrWhiteSpace(menuSetting?.CustomCaption))
                    {
                        navigationMenu.CustomCaption = menuSetting.CustomCaption;
                    }
                    navigationMenu.CellTapped = CellTapped;
                }
                else if (menu is MenuSeparatorCellModel separatorMenu)
                {
                    separatorMenu.Caption = item.TermId != null ? Translator.Translate(item.TermId, item.Caption) : item.Caption;
                }
                items.Add(menu);
            }

            // A new collection is assigned each time rather than the existing one being edited.
            MenuItems = items;
        }

        private void SetBadge()
        {
            if (!IsNotificationCenterVisible)
            {
                return;
            }

            // A stored count above zero is shown as the badge, so a count of 3 shows "3". With a
            // count of 0 the label is a single space, and the indicator shows only if there are
            // unread notifications.
            var count = Xamarin.Essentials.Preferences.Get("BadgeCount", 0);
            IsNotificationIndicatorVisible = count > 0 || NotificationService.HasUnreadNotifications();
            BadgeLabel = count > 0 ? count.ToString() : " ";
        }

        private async void CellTapped(MenuItemCellModel cell)
        {
            // A second tap is dropped while _itemTapped is set; the flag is reset only after
            // NavigateFromMenu completes.
            if (cell == null || _itemTapped)
            {
                return;
            }

            _itemTapped = true;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped", cell.AnalyticsEvent);
            // The all items panel is hidden before navigation starts.
            IsAllItemsVisible = false;
            await _navigationService.NavigateFromMenu(cell.ViewModelType);
            _itemTapped = false;
        }

        private void HandleAllItemsCommand()
        {
            // Each press flips the panel; opening calls Open, while closing starts Close without
            // awaiting it.
            IsAllItemsVisible = !IsAllItemsVisible;
            if (IsAllItemsVisible)
            {
                AllItems.Open();
            }
            else
            {
                _ = AllItems.Close();
            }
        }

        private void HandleSettingsCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SettingsTapped");
            // The menu is closed before navigating to settings.
            _navigationService.SetMenuOpen(false);
            _navigationService.NavigateTo(typeof(ISettingsViewModel));
        }

        private void HandleNotificationCenterCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "NotificationCenterTapped");
            _navigationService.SetMenuOpen(false);
            _navigationService.NavigateTo(typeof(INotificationCenterViewModel));
            // The unread flag is cleared after the navigation call.
            NotificationService.SetHasUnreadNotifications(false);
        }
    }
}
