/*
 * Pairs a setting name with two value holders, each holding result strings.
 */
namespace CyveTix.Synergy.DataModels
{
    public class SettingData
    {
		public string SettingName { get; set; }
		public SettingValueData SettingValue1 { get; set; }
		public SettingValueData SettingValue2 { get; set; }
	}
}
