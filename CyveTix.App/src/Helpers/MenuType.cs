/*
 * Lists the menu layouts: none, flyout or tabbed.
 */
namespace CyveTix.App.Helpers
{
    public enum MenuType { None = 0, FlyOut = 1, Tabbed = 2 }
}
