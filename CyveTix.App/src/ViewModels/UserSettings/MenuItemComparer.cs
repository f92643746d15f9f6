using System.Collections.Generic;
using CyveTix.App.Controls.CellModels;

namespace CyveTix.App.ViewModels.UserSettings
{
    /// <summary>
    /// Menu editor rows are the same when they show the same menu item.
    /// </summary>
    public class MenuItemComparer : IEqualityComparer<MenuEditorItemCellModel>
    {
        public bool Equals(MenuEditorItemCellModel x, MenuEditorItemCellModel y)
        {
            return x?.MenuItem?.Identifier != null && x.MenuItem.Identifier == y?.MenuItem?.Identifier;
        }

        public int GetHashCode(MenuEditorItemCellModel obj)
        {
            return obj?.MenuItem?.Identifier?.GetHashCode() ?? 0;
        }
    }
}
