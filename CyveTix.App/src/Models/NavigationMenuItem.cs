/*
 * A menu entry that leads to a view model. It carries captions, icons, ordering, selection and
 * unread-badge state as settable properties, while Identifier is fixed at construction. BuildMenu
 * reads DefaultOrder, Order and Selected to decide whether the entry shows and where.
 */
using System;
using System.IO;

using CyveTix.App.Controls.CellModels;

using DryIoc;

namespace CyveTix.App.Models
{
	public sealed class NavigationMenuItem : IMenuItem
	{
        public bool ShowInEditMenu { get; set; } = true;
        public NavigationMenuItem(string identifier)
		{
            Identifier = identifier;
		}

        /// <summary>
        /// DefaultOrder is the fallback position. Order is the value the menu sorts by, and
        /// BuildMenu may overwrite it with a saved value.
        /// </summary>
        public int DefaultOrder
        {
            get;
            set;
        }

        public int Order
        {
            get;
            set;
        }

        /// <summary>
        /// Read-only after construction, since it also builds the settings key used to look up this
        /// item's saved state.
        /// </summary>
        public string Identifier
        {
            get;
        }

        public string ShortCaption
        {
            get;
            set;
        }

        public string Caption
        {
            get;
            set;
        }

        public string ShortTermId
        {
            get;
            set;
        }

        public Stream IconSource
        {
            get;
            set;
        }

        public Stream AltIconSource
        {
            get;
            set;
        }

        public Stream SelectedIconSource
        {
            get;
            set;
        }

        public Type ViewModelType
        {
            get;
            set;
        }

        public string AnalyticsEvent
        {
            get;
            set;
        }

        public bool HasUnreadCounter
        {
            get;
            set;
        }

        public int UnreadCount
        {
            get;
            set;
        }

        public bool AvailableForHomeView
        {
            get;
            set;
        }

        public Type CellType => typeof(MenuItemCellModel);

        public bool Selected
        {
            get;
            set;
        }

        /// <summary>
        /// Each read builds a new MenuItemCellModel wrapping this item, so two reads return
        /// different objects.
        /// </summary>
        public IMenuCellModel Menu => new MenuItemCellModel(this);

        public int MenuItemIdentifier { get; set; }

        public bool UseForBadge { get; set; }

        public string TermId { get; set; }
    }
}
