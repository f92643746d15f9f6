/*
 * Plain data holder for server and company details: identifiers, version text, feature flags for
 * push, PIN, offline field service and menus, and two integers. It has no behaviour, and every
 * member is an auto-property that defaults to null, false or 0.
 */
namespace CyveTix.DataSources.DataModels.SystemInfo
{
    public class ServerInfoData
    {
        public string CompanyGuid { get; set; }

        public string DivisionGuid { get; set; }

        /// <summary>
        /// The version is held as text, while ISystemInfoRepository.GetUserInfo takes a double, so
        /// it must be parsed before it is passed there.
        /// </summary>
        public string ServerVersion { get; set; }

        public string ServerVersionMinor { get; set; }

        public bool IsServiceEngineer { get; set; }

        public bool PushEnabled { get; set; }

        public bool PINEnforced { get; set; }

        public bool SocialPushEnabled { get; set; }

        public bool ChatPushEnabled { get; set; }

        /// <summary>
        /// The customer modules, comma-separated.
        /// </summary>
        public string CSModules { get; set; }

        public bool EnableFieldServiceOffline { get; set; }

        public bool PSAShowAllMandatoryFields { get; set; }

        public bool ForceMenu { get; set; }

        public bool LockMenu { get; set; }

        /// <summary>
        /// The menu items the company allows, comma-separated.
        /// </summary>
        public string MobileMenuItems { get; set; }

        public int SMSEvaluationScore { get; set; }

        public int PSANumberOfDays { get; set; }
    }
}
