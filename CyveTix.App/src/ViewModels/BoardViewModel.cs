/*
 * Builds the tile home screens from the application menu. The abstract base holds the header and
 * the settings and notification centre commands, and calls the subclass's BuildMenu once on
 * initialization. BuildMenu uses GetGroups to turn the flat menu into captioned groups, and every
 * tile calls Open to navigate. SpringboardViewModel lays out all groups as tiles.
 * GroupedBoardViewModel shows the groups as selectable pills and only the selected group's tiles
 * in MenuItems.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.UserSettings;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels
{
    /// <summary>
    /// What the two tile home screens (springboard and grouped board) share: the user header,
    /// settings and the notification centre, and the menu split into groups at its separators.
    /// </summary>
    public abstract class BoardViewModel : BaseViewModel
    {
        protected readonly INavigationService _navigationService;
        protected readonly ICoreApplicationInfo _applicationInfo;
        protected readonly ICoreSettings _settings;

        protected BoardViewModel(INavigationService navigationService, ICoreApplicationInfo applicationInfo, IMenuHeader menuHeader, ICoreSettings settings)
        {
            _navigationService = navigationService;
            _applicationInfo = applicationInfo;
            _settings = settings;
            MenuHeader = menuHeader;
            // A get-only property, so it is read from the application info once at construction.
            IsNotificationCenterVisible = applicationInfo.ShowNotificationCenterInMenu;
            IsNavigationBarVisible = false;
            SettingsCommand = new Command(() => _navigationService.NavigateTo(typeof(ISettingsViewModel)));
            NotificationCenterCommand = new Command(() =>
            {
                // The unread flag is cleared before navigating, so the check in OnViewIsAppearing
                // sees the cleared flag when the board shows again.
                NotificationService.SetHasUnreadNotifications(false);
                _navigationService.NavigateTo(typeof(INotificationCenterViewModel));
            });
        }

        public IMenuHeader MenuHeader { get; }

        public Stream NotificationIcon => SvgIconLoader.GetStream(CoreIcons.Bell);

        public Stream SettingsIcon => SvgIconLoader.GetStream(CoreIcons.Settings);

        public Stream AllItemsIcon => SvgIconLoader.GetStream(CoreIcons.Hamburger);

        public string AllItemsCaption => Translator.Translate("37373", "View All");

        public bool IsNotificationCenterVisible { get; }

        public bool IsNotificationIndicatorVisible { get; set; }

        public string BadgeLabel { get; set; }

        public bool IsCompanySwitchVisible { get; set; }

        public object CompanySwitch { get; set; }

        public bool IsPreviewVisible { get; set; }

        public string PreviewCaption { get; set; }

        public Stream PreviewIcon { get; set; }

        public object AllItems { get; set; }

        public bool IsAllItemsVisible { get; set; }

        public bool AllItemsVisible => IsAllItemsVisible;

        public bool IsAllItemsButtonVisible { get; set; }

        public ICommand AllItemsCommand { get; set; }

        /// <summary>
        /// Tiles per row: 3 on phones, 5 on every other idiom.
        /// </summary>
        public int Span => Device.Idiom == TargetIdiom.Phone ? 3 : 5;

        public ICommand SettingsCommand { get; }

        public ICommand NotificationCenterCommand { get; }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // BuildMenu runs only from here in this class, after the base initialization has
            // completed.
            BuildMenu();
        }

        protected override void OnViewIsAppearing(object sender, System.EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            IsNotificationIndicatorVisible = IsNotificationCenterVisible && NotificationService.HasUnreadNotifications();
            // The badge label is always a single space here, never a count.
            BadgeLabel = " ";
        }

        protected abstract void BuildMenu();

        /// <summary>
        /// The menu's screens in order, split at its separators; each part keeps the separator's
        /// caption.
        /// </summary>
        protected List<KeyValuePair<string, List<NavigationMenuItem>>> GetGroups()
        {
            var groups = new List<KeyValuePair<string, List<NavigationMenuItem>>>();
            var current = new List<NavigationMenuItem>();
            string caption = null;
            // Separators split the menu; for example [A, Sep X, B, Sep Y, Sep Z, C] gives (null,
            // [A]), (X, [B]), (Z, [C]).
            foreach (var item in _applicationInfo.Menu)
            {
                if (item is SeperatorMenuItem)
                {
                    // Empty runs are never added, so a leading separator or two adjacent
                    // separators produce no empty group, and the earlier caption is dropped.
                    if (current.Any())
                    {
                        groups.Add(new KeyValuePair<string, List<NavigationMenuItem>>(caption, current));
                    }
                    // The caption is translated only when the separator has a term id; it labels
                    // the items that follow it.
                    caption = item.TermId != null ? Translator.Translate(item.TermId, item.Caption) : item.Caption;
                    current = new List<NavigationMenuItem>();
                }
                else if (item is NavigationMenuItem navigationMenuItem)
                {
                    current.Add(navigationMenuItem);
                }
            }
            // Items after the last separator form the final group; with no separators at all,
            // every item lands in one group with a null caption.
            if (current.Any())
            {
                groups.Add(new KeyValuePair<string, List<NavigationMenuItem>>(caption, current));
            }
            return groups;
        }

        protected void Open(NavigationMenuItem item)
        {
            // A null item or one without a view model type is ignored, so tapping such a tile does
            // nothing.
            if (item?.ViewModelType == null)
            {
                return;
            }

            // The analytics event is sent before navigation starts.
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped", item.AnalyticsEvent);
            _navigationService.NavigateTo(item.ViewModelType);
        }
    }

    /// <summary>
    /// The springboard home screen: the menu as tiles, in groups.
    /// </summary>
    public class SpringboardViewModel : BoardViewModel, ISpringboardViewModel
    {
        public SpringboardViewModel(INavigationService navigationService, ICoreApplicationInfo applicationInfo, IMenuHeader menuHeader, ICoreSettings settings)
            : base(navigationService, applicationInfo, menuHeader, settings)
        {
            AnalyticsScreenName = "Springboard";
        }

        public List<SpringboardGroup> MenuItems { get; private set; }

        protected override void BuildMenu()
        {
            // One command is shared by every tile; it receives the tapped TabItem and opens its
            // menu item.
            var tapped = new Command<TabItem>(item => Open(item?.NavigationMenuItem));
            MenuItems = GetGroups().Select((group, index) =>
            {
                // The second argument is true for every group except the first.
                var springboardGroup = new SpringboardGroup(group.Key, index > 0);
                foreach (var item in group.Value)
                {
                    springboardGroup.Add(new TabItem(item, tapped) { ShowCaption = true });
                }
                return springboardGroup;
            }).ToList();
        }
    }

    /// <summary>
    /// A group of the grouped board: its caption pill and its tiles.
    /// </summary>
    public class BoardGroup : Controls.BaseUserControl
    {
        public BoardGroup(string caption, List<MenuItemCellModel> items, ICommand tapCommand)
        {
            Caption = caption;
            Items = items;
            TapCommand = tapCommand;
        }

        public string Caption { get; }

        public List<MenuItemCellModel> Items { get; }

        public ICommand TapCommand { get; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// The selected pill gets white text; the others use the default colour.
        /// </summary>
        public Color TextColor => IsSelected ? Color.White : Color.Default;

        public double CaptionSize { get; set; } = 14;
    }

    /// <summary>
    /// The grouped board home screen: the groups as pills; the selected group's screens as tiles.
    /// </summary>
    public class GroupedBoardViewModel : BoardViewModel, IGroupedBoardViewModel
    {
        public GroupedBoardViewModel(INavigationService navigationService, ICoreApplicationInfo applicationInfo, IMenuHeader menuHeader, ICoreSettings settings)
            : base(navigationService, applicationInfo, menuHeader, settings)
        {
            AnalyticsScreenName = "GroupedBoard";
        }

        public List<BoardGroup> Tabs { get; private set; }

        public List<MenuItemCellModel> MenuItems { get; private set; }

        protected override void BuildMenu()
        {
            Tabs = new List<BoardGroup>();
            foreach (var group in GetGroups())
            {
                var cells = group.Value.Select(item => new MenuItemCellModel(item) { CellTapped = cell => Open(cell.NavigationMenuItem) }).ToList();
                // The variable is declared inside the loop before construction, so each command's
                // lambda captures its own group instance and selects that group.
                BoardGroup boardGroup = null;
                // A group with a null caption, such as the items before the first separator, is
                // labelled with the app display name.
                boardGroup = new BoardGroup(group.Key ?? _applicationInfo.AppDisplayName, cells, new Command(() => Select(boardGroup)));
                Tabs.Add(boardGroup);
            }
            // The first group starts selected; with no groups, Select receives null and MenuItems
            // becomes an empty list.
            Select(Tabs.FirstOrDefault());
        }

        private void Select(BoardGroup group)
        {
            foreach (var tab in Tabs)
            {
                // At most one tab ends up selected, and none when group is null.
                tab.IsSelected = tab == group;
            }
            MenuItems = group?.Items ?? new List<MenuItemCellModel>();
        }
    }
}
