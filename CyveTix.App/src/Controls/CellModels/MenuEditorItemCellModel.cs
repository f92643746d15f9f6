using System;
using System.IO;
using CyveTix.App.Controls.CellViews;
using CyveTix.App.Helpers;
using CyveTix.App.Models;

namespace CyveTix.App.Controls.CellModels
{
    /// <summary>
    /// A row of the menu editor: a menu item with the check that keeps it in the menu. Changing
    /// the check reports it through UpdateMenuFilter.
    /// </summary>
    public class MenuEditorItemCellModel : BaseCellModel<MenuItemEditorCell>
    {
        private bool _filterMenu;

        public event EventHandler<bool> UpdateMenuFilter;

        public MenuEditorItemCellModel(IMenuItem menuItem, bool selected, bool editable, Stream icon)
        {
            MenuItem = menuItem;
            _filterMenu = selected;
            IsEnabled = editable;
            Icon = icon;
        }

        public IMenuItem MenuItem { get; private set; }

        public Stream Icon { get; private set; }

        public string Caption => MenuItem is NavigationMenuItem navigationMenuItem
            ? Translator.Translate(navigationMenuItem.TermId, MenuItem.Caption) ?? MenuItem.Caption
            : MenuItem.Caption;

        public string CustomCaption { get; set; }

        public bool IsIconVisible => Icon != null;

        public bool IsCaptionVisible => !string.IsNullOrEmpty(Caption);

        public bool IsSeperatorVisible => MenuItem is SeperatorMenuItem;

        public bool FilterMenu
        {
            get => _filterMenu;
            set
            {
                if (_filterMenu == value)
                {
                    return;
                }

                _filterMenu = value;
                OnPropertyChanged();
                UpdateMenuFilter?.Invoke(this, value);
            }
        }

        /// <summary>
        /// Takes over the item and state of another row for the same menu item.
        /// </summary>
        public void LoadData(MenuEditorItemCellModel update)
        {
            MenuItem = update.MenuItem;
            Icon = update.Icon;
            CustomCaption = update.CustomCaption;
            FilterMenu = update.FilterMenu;
            OnPropertyChanged(nameof(Caption));
            OnPropertyChanged(nameof(Icon));
        }
    }
}
