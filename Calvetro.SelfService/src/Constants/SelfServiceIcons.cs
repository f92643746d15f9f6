/*
 * Resource names for the self-service icons, each pointing at an embedded SVG asset.
 */
namespace Calvetro.SelfService.Constants
{
    public static class SelfServiceIcons
    {
        public static string Payroll = "Calvetro.SelfService.Assets.Icons.Payroll.svg";
        public static string PersonalFiles = "Calvetro.SelfService.Assets.Icons.PersonalFiles.svg";
    }
}
