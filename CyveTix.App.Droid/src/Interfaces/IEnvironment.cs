using System.Threading.Tasks;

namespace CyveTix.App.Interfaces
{
    /// <summary>
    /// The device's own settings that the app follows.
    /// </summary>
    public interface IEnvironment
    {
        /// <summary>
        /// True when the system is set to its dark theme.
        /// </summary>
        bool IsDarkTheme();

        Task<bool> IsDarkThemeAsync();
    }
}
