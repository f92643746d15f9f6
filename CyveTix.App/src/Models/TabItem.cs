/*
 * Wraps a navigation menu item as a bindable tab, reading its identifier, icon and unread counter
 * from that item on each access. Because IconSource, HasUnread and UnreadLabel are computed on
 * every read, the view only refreshes when the owner calls SetSelected, UpdateUnreadCount or
 * RefreshTheme. Those methods raise the matching property change notifications. Only Caption
 * raises its own notification when set.
 */
using System.IO;
using System.Windows.Input;
using CyveTix.App.Helpers;
using CyveTix.App.Controls;

namespace CyveTix.App.Models
{
    /// <summary>
    /// A tab of the tab bar: a menu screen with its icon, caption and unread counter.
    /// </summary>
    public class TabItem : BaseUserControl
    {
        private string _caption;

        public TabItem(NavigationMenuItem navigationMenuItem, ICommand tappedCommand)
        {
            NavigationMenuItem = navigationMenuItem;
            TappedCommand = tappedCommand;
            // The short term id and short caption are preferred over the full ones; if translation
            // yields null, the full caption is used.
            _caption = Translator.Translate(navigationMenuItem.ShortTermId ?? navigationMenuItem.TermId, navigationMenuItem.ShortCaption ?? navigationMenuItem.Caption)
                ?? navigationMenuItem.Caption;
        }

        public NavigationMenuItem NavigationMenuItem { get; }

        public ICommand TappedCommand { get; }

        public ICommand OnLongPressCommand { get; set; }

        public string Identifier => NavigationMenuItem.Identifier;

        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                OnPropertyChanged();
            }
        }

        public string TooltipCaption => NavigationMenuItem.Caption;

        public bool ShowCaption { get; set; }

        public bool IsSelected { get; private set; }

        /// <summary>
        /// The selected icon is used only while the tab is selected and only if the item has one;
        /// otherwise the normal icon is returned.
        /// </summary>
        public Stream IconSource => IsSelected && NavigationMenuItem.SelectedIconSource != null
            ? NavigationMenuItem.SelectedIconSource
            : NavigationMenuItem.IconSource;

        public bool HasUnread => NavigationMenuItem.HasUnreadCounter && NavigationMenuItem.UnreadCount > 0;

        /// <summary>
        /// Counts above 99 collapse to "99+", so 150 shows "99+" while 7 shows "7".
        /// </summary>
        public string UnreadLabel => NavigationMenuItem.UnreadCount > 99 ? "99+" : NavigationMenuItem.UnreadCount.ToString();

        public void SetSelected(bool selected)
        {
            IsSelected = selected;
            // IconSource is raised too because its value depends on IsSelected.
            OnPropertyChanged(nameof(IsSelected));
            OnPropertyChanged(nameof(IconSource));
        }

        public void UpdateUnreadCount()
        {
            OnPropertyChanged(nameof(HasUnread));
            OnPropertyChanged(nameof(UnreadLabel));
        }

        /// <summary>
        /// The theme changed: the icon is read again.
        /// </summary>
        public void RefreshTheme()
        {
            OnPropertyChanged(nameof(IconSource));
        }
    }
}
