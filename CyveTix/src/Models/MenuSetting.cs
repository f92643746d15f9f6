namespace CyveTix.Models;

/// <summary>
/// The user's choice for one menu item, stored under "menu_" and the item's identifier.
/// </summary>
public class MenuSetting
{
    public bool IsSelected { get; set; }

    /// <summary>
    /// 0 or less means unset.
    /// </summary>
    public int Order { get; set; }

    public string CustomCaption { get; set; }
}
