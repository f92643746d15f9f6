/*
 * Holds the dotted paths of the CRM SVG icons as static string fields, each built as
 * ObvoDex.Assets.Icons, then the icon name, then .svg.
 */
namespace ObvoDex.Constants
{
    public static class CRMIcons
    {
        public static string Opportunity = "ObvoDex.Assets.Icons.Opportunity.svg";

        /// <summary>
        /// The won and lost variants sit beside the plain Opportunity icon, giving one path for
        /// each opportunity state.
        /// </summary>
        public static string OpportunityWon = "ObvoDex.Assets.Icons.OpportunityWon.svg";

        public static string OpportunityLost = "ObvoDex.Assets.Icons.OpportunityLost.svg";

        public static string Account = "ObvoDex.Assets.Icons.Account.svg";

        public static string Owner = "ObvoDex.Assets.Icons.Owner.svg";

        public static string Pricetag = "ObvoDex.Assets.Icons.Pricetag.svg";

        public static string Request = "ObvoDex.Assets.Icons.Request.svg";

        public static string Overdue = "ObvoDex.Assets.Icons.Overdue.svg";

        public static string FollowUpDate = "ObvoDex.Assets.Icons.FollowUpDate.svg";

        public static string EndDate = "ObvoDex.Assets.Icons.EndDate.svg";

        public static string Mandatory = "ObvoDex.Assets.Icons.Mandatory.svg";

        public static string Remark = "ObvoDex.Assets.Icons.Remark.svg";
    }
}
