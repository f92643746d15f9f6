/*
 * Plain data carrier for server-side information: identifiers, server version numbers, feature
 * switches such as push, PIN and offline flags, module names, and the mobile menu template with
 * its ForceMenu and LockMenu flags. ApplicationInfo copies ServerVersion from it and reads the
 * template and both flags when it builds the menu.
 */
using System.Collections.Generic;

namespace CyveTix.Models
{
    public class ServerInfo
    {
        public string CompanyGuid { get; set; }
        public string DivisionGuid { get; set; }
        public double ServerVersion { get; set; }
        public int ServerVersionMajor { get; set; }
        public int ServerVersionMinor { get; set; }
        public bool IsServiceEngineer { get; set; }
        public bool PushEnabled { get; set; }
        public bool PinEnforced { get; set; }
        public bool SocialPushEnabled { get; set; }
        public bool ChatPushEnabled { get; set; }
        public List<string> CSModules { get; set; }
        public bool EnableFieldServiceOffline { get; set; }
        public bool PSAShowAllMandatoryFields { get; set; }
        public List<MenuItemIdentifier> MobileMenuItems { get; set; }
        public bool ForceMenu { get; set; }
        public bool LockMenu { get; set; }
        public int SMSEvaluationScore { get; set; }
        public int PSANumberOfDays { get; set; }
    }
}
