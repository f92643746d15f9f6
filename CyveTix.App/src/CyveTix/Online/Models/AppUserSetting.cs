/*
 * Holds one named user setting with its base type name and untyped value.
 */
namespace CyveTix.Online.Models
{
	public class AppUserSetting
	{
		public string SettingName { get; set; }

		public string BaseType { get; set; }

		public object Value { get; set; }
	}
}
