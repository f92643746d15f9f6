/*
 * A menu entry that draws a captioned separator. It takes part in ordering and selection like the
 * other menu items, and BuildMenu inserts one at the top of a menu list when the first entry is
 * not a separator.
 */
using System.IO;

using CyveTix.App.Controls.CellModels;

using DryIoc;

namespace CyveTix.App.Models
{
    public sealed class SeperatorMenuItem : IMenuItem
    {
        private string _caption;
        /// <summary>
        /// Builds a new MenuSeparatorCellModel on every read from the current _caption.
        /// </summary>
        public IMenuCellModel Menu
        {
            get
            {
                return new MenuSeparatorCellModel { Caption = _caption};
            }
        }

        public SeperatorMenuItem(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }

        public Stream IconSource { get; set; }

        public int Order { get; set; }

        public int DefaultOrder { get; set; }

        public bool Selected { get; set; }

        public string TermId { get; set; }

        public string Caption
        {
            get
            {
                if (Menu is MenuSeparatorCellModel ms)
                    return ms.Caption;
                return _caption;
            }
            set
            {
                // _caption is the stored value that every later Menu read copies.
                _caption = value;
                if (Menu is MenuSeparatorCellModel ms)
                    ms.Caption = _caption;
            }
        }

        public int MenuItemIdentifier { get; set; }
        public bool ShowInEditMenu { get; set; } = true;
    }
}
