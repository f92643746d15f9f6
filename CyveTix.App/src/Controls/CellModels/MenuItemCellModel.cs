/*
 * Wraps a NavigationMenuItem for a menu cell. The caption is translated once, at construction. The
 * icon, target view model type and analytics event are read straight from the item. The unread
 * badge reads the item's live counter, so callers change the counter on the item and then call
 * UpdateUnreadCount to refresh the bindings.
 */
using System;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Controls.CellViews;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using Xamarin.Forms;

namespace CyveTix.App.Controls.CellModels
{
    /// <summary>
    /// A menu row for a screen: its icon, its (custom) caption and its unread counter. A tap goes
    /// to CellTapped.
    /// </summary>
    public class MenuItemCellModel : BaseCellModel<MenuItemCell>, IMenuCellModel
    {
        private string _caption;
        private string _customCaption;

        public MenuItemCellModel(NavigationMenuItem menuItem)
        {
            NavigationMenuItem = menuItem;
            // Falls back to the item's own caption when the translator returns null for TermId.
            _caption = Translator.Translate(menuItem.TermId, menuItem.Caption) ?? menuItem.Caption;
            TapCommand = new Command(() => CellTapped?.Invoke(this));
        }

        public NavigationMenuItem NavigationMenuItem { get; }

        public Action<MenuItemCellModel> CellTapped;

        public ICommand TapCommand { get; }

        public string Identifier => NavigationMenuItem.Identifier;

        public Type ViewModelType => NavigationMenuItem.ViewModelType;

        public string AnalyticsEvent => NavigationMenuItem.AnalyticsEvent;

        public Stream Icon => NavigationMenuItem.IconSource;

        public string Caption
        {
            // A blank or whitespace custom caption counts as absent, so the translated or assigned
            // caption shows.
            get => string.IsNullOrWhiteSpace(_customCaption) ? _caption : _customCaption;
            set
            {
                // While a non-blank custom caption is set, this value is stored but Caption still
                // returns the custom one.
                _caption = value;
                OnPropertyChanged();
            }
        }

        public string CustomCaption
        {
            get => _customCaption;
            set
            {
                _customCaption = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Caption));
            }
        }

        /// <summary>
        /// Both the item's HasUnreadCounter flag and a count above zero are needed, so a zero count
        /// hides the badge.
        /// </summary>
        public bool HasUnread => NavigationMenuItem.HasUnreadCounter && NavigationMenuItem.UnreadCount > 0;

        /// <summary>
        /// Caps the badge text: a count of 150 gives "99+", and 99 gives "99".
        /// </summary>
        public string UnreadLabel => NavigationMenuItem.UnreadCount > 99 ? "99+" : NavigationMenuItem.UnreadCount.ToString();

        public void UpdateUnreadCount()
        {
            OnPropertyChanged(nameof(HasUnread));
            OnPropertyChanged(nameof(UnreadLabel));
        }
    }
}
