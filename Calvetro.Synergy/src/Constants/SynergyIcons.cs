/*
 * Lists the embedded SVG resource names that the Synergy screens load their icons from.
 */
namespace Calvetro.Synergy.Constants
{
    public static class SynergyIcons
    {
        /// <summary>
        /// Embedded resource names: namespace, folder path and file name joined by dots.
        /// </summary>
        public static string Opportunity = "Calvetro.Synergy.Assets.Icons.Opportunity.svg";
        /// <summary>
        /// The name encodes the folder path and file name, so moving or renaming an icon file means
        /// changing its string here as well.
        /// </summary>
        public static string Payroll = "Calvetro.Synergy.Assets.Icons.Payroll.svg";
        public static string PersonalFiles = "Calvetro.Synergy.Assets.Icons.PersonalFiles.svg";
        public static string CRMLogo = "Calvetro.Synergy.Assets.Icons.CRMLogo.svg";
        public static string ESSLogo = "Calvetro.Synergy.Assets.Icons.ESSLogo.svg";
        public static string HourEntryLogo = "Calvetro.Synergy.Assets.Icons.HourEntryLogo.svg";
        public static string SynergyLogo = "Calvetro.Synergy.Assets.Icons.SynergyLogo.svg";
    }
}
