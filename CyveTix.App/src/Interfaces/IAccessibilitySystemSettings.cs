/*
 * Asks the platform whether the system is set to high contrast.
 */
namespace CyveTix.App.Interfaces
{
	public interface IAccessibilitySystemSettings
	{
		bool SystemIsHighContrast();
	}
}
