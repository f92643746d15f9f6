/*
 * Changes the platform status bar to match the given theme.
 */
using CyveTix.App.Helpers;

namespace CyveTix.App.Interfaces
{
	public interface IStatusBar
	{
		void UpdateStatusBarForTheme(ThemeHelper.Theme theme);
	}
}
