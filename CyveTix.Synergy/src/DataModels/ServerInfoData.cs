/*
 * Holds server and company settings as plain settable properties with no logic: identifiers,
 * server version parts, push and feature flags, menu options and two integer settings.
 */
namespace CyveTix.Synergy.DataModels
{
    public class ServerInfoData
    {
		public string CompanyGuid { get; set; }
		public string DivisionGuid { get; set; }
		public string ServerVersion { get; set; }
		public string ServerVersionMinor { get; set; }
		public bool IsServiceEngineer { get; set; }
		public bool PushEnabled { get; set; }
		public bool PINEnforced { get; set; }
		public bool SocialPushEnabled { get; set; }
		public bool ChatPushEnabled { get; set; }
		public string CSModules { get; set; }
		public bool EnableFieldServiceOffline { get; set; }
		public bool PSAShowAllMandatoryFields { get; set; }
		public bool ForceMenu { get; set; }
		public bool LockMenu { get; set; }
		public string MobileMenuItems { get; set; }
		public int SMSEvaluationScore { get; set; }
		public int PSANumberOfDays { get; set; }
	}
}
