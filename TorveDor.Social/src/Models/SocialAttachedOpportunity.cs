using TorveDor.Social.Helpers;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social attached opportunity
    /// </summary>
    public class SocialAttachedOpportunity : BaseSocialAttachedObject
    {
        /// <summary>
        /// Opportunity description
        /// </summary>
        public string OppDesc { get; set; }

        /// <summary>
        /// Opportunity code
        /// </summary>
        public string OppCode { get; set; }

        /// <summary>
        /// Opportunity source id
        /// </summary>
        public string OppImgSrc { get; set; }

        /// <summary>
        /// Is Defualt image
        /// </summary>
        public bool IsDefaultImg { get; set; }

        /// <summary>
        /// Opportunity owner
        /// </summary>
        public string OppOwner { get; set; }

        /// <summary>
        /// Opportunity account
        /// </summary>
        public string OppAcct { get; set; }

        /// <summary>
        /// Opportunity deal
        /// </summary>
        public string OppDeal { get; set; }

        /// <summary>
        /// Opportunity Link
        /// </summary>
        public string OppLink { get; set; }

        /// <summary>
        /// Opportunity deal CSS
        /// </summary>
        public string OppDealCss { get; set; }

        /// <summary>
        /// Opportunity owner caption
        /// </summary>
        public string OppOwnerCaption { get; set; }

        /// <summary>
        /// Opportunity deal caption
        /// </summary>
        public string OppDealCaption { get; set; }

        /// <summary>
        /// Opportunity title
        /// </summary>
        public string OppTitle { get; set; }

        /// <summary>
        /// Opportunity value
        /// </summary>
        public string EntityValue { get; set; }
    }
}
