namespace CyveTix.Helpers;

/// <summary>
/// None is the default value (0).
/// </summary>
public enum MenuType
{
    /// <summary>
    ///     The None menu.
    /// </summary>
    None,

    /// <summary>
    ///     The Flyout menu.
    /// </summary>
    FlyOut,

    /// <summary>
    ///     The Tabbed Menu.
    /// </summary>
    Tabbed,

    /// <summary>
    ///     The Springboard menu.
    /// </summary>
    Springboard,

    /// <summary>
    ///     The Grouped menu.
    /// </summary>
    Grouped,

    Extended,

    Bottom,

    SingleTab,

    SideTab,

    Top,

    Horizontal,

    Vertical
}
