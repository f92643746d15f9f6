/*
 * Request body wrapping a device identifier and a settings string inside InputMessage.
 */
namespace CyveTix.Synergy.DataModels
{
	public class UserSettingsPostData
	{
		public UserSettingsPostDataInner InputMessage { get; set; }
	}

	public class UserSettingsPostDataInner
	{
		public string DeviceID { get; set; }
		public string Settings { get; set; }
	}
}
