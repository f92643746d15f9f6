/*
 * Plain data shape for stored user settings, carrying menu, app, startup and settings values.
 */
namespace CyveTix.Synergy.DataModels
{
	public class UserSettingsData
	{
		public string MenuItems { get; set; }
		public string EmailApp { get; set; }
		public string NavigationApp { get; set; }
		public string StartupMenuItem { get; set; }
		public int MenuType { get; set; }
		public string Settings { get; set; }
	}
}
