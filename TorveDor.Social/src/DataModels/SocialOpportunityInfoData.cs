/*
 * Carries the display fields for an opportunity shared in a post, extending EntityInfoBase.
 */
namespace TorveDor.Social.DataModels
{
    public class SocialOpportunityInfoData : EntityInfoBase
    {
        public string OppDesc { get; set; }
        public string OppCode { get; set; }
        public string OppImgSrc { get; set; }
        public bool IsDefaultImg { get; set; }
        public string OppOwner { get; set; }
        public string OppAcct { get; set; }    
        public string OppDeal { get; set; }
        public string OppLink { get; set; }
        /// <summary>
        /// OppAcct, OppDeal and OppOwner are plain text, and nothing here ties a value to its Css
        /// or Caption companion.
        /// </summary>
        public string OppDealCss { get; set; }
        public string OppOwnerCaption { get; set; }
        public string OppDealCaption { get; set; }
        public string OppTitle { get; set; }
    }
}
