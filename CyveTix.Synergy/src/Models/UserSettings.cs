/*
 * Settings held in memory by the app: selected menu items, preferred apps, startup item, separator
 * captions and menu type.
 */
using System.Collections.Generic;

namespace CyveTix.Synergy.Models
{
	public class UserSettings
	{
		public string MenuItems { get; set; }
		public string MailApp { get; set; }
		public string NavigationApp { get; set; }
		public string StartupMenuItem { get; set; }
		public List<SeparatorCaption> SeparatorCaptions { get; set; }
		public int MenuType { get; set; }
	}
}
