/*
 * Holds the resource names of the module's SVG icons as static strings, one per icon, so code can
 * refer to an icon by field rather than by its full resource path.
 */
namespace TorveDor.Opportunity.Constants
{
    /// <summary>
    /// Paths of embedded SVG resources. Each must match the assembly's resource name exactly, or
    /// the icon will not load.
    /// </summary>
    public static class OpportunityIcons
    {
        /// <summary>
        /// Each name is built as the assembly namespace, then the Assets.Icons folder, then the
        /// file name, so moving or renaming an SVG changes the string it needs here.
        /// </summary>
        public static string Opportunity = "TorveDor.Opportunity.Assets.Icons.Opportunity.svg";
        public static string OpportunityWon = "TorveDor.Opportunity.Assets.Icons.OpportunityWon.svg";
        public static string OpportunityLost = "TorveDor.Opportunity.Assets.Icons.OpportunityLost.svg";
        public static string Pricetag = "TorveDor.Opportunity.Assets.Icons.Pricetag.svg";
        public static string FollowUpDate = "TorveDor.Opportunity.Assets.Icons.FollowUpDate.svg";
        public static string EndDate = "TorveDor.Opportunity.Assets.Icons.EndDate.svg";
        public static string Overdue = "TorveDor.Opportunity.Assets.Icons.Overdue.svg";
        public static string Account = "TorveDor.Opportunity.Assets.Icons.Account.svg";
        public static string Owner = "TorveDor.Opportunity.Assets.Icons.Owner.svg";
        public static string Request = "TorveDor.Opportunity.Assets.Icons.Request.svg";
        public static string Remark = "TorveDor.Opportunity.Assets.Icons.Remark.svg";
    }
}
