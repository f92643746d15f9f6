namespace CyveTix.App.Interfaces
{
    /// <summary>
    /// Sender of the "ThemeChanged" message, sent after a new theme has been applied.
    /// </summary>
    public interface IThemeChanged
    {
    }
}
