/*
 * Holds two request shapes: SocialRequestInfoData, the request details a post carries in
 * RequestInfo, and SocialEntityRequestInfoData, the display card for a request, which extends
 * EntityInfoBase.
 */
namespace TorveDor.Social.DataModels
{
    public class SocialRequestInfoData
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public string TypeDescription { get; set; }
        public string Link { get; set; }
        public string Type { get; set; }
        public string Action { get; set; }
        /// <summary>
        /// Creator is an int while CreatorName and CreatorLink are text, so the id and its display
        /// values are filled separately.
        /// </summary>
        public int Creator { get; set; }
        public string CreatorName { get; set; }
        public string CreatorLink { get; set; }
        public string StatusDescription { get; set; }
        public string Status { get; set; }
        public string StatusClass { get; set; }
        /// <summary>
        /// DocumentLink is typed object, unlike Link, so it needs a cast before use.
        /// </summary>
        public object DocumentLink { get; set; }
        public string NextActionButtonCaption { get; set; }

    }

    public class SocialEntityRequestInfoData : EntityInfoBase
    {
        public string RequestTitle { get; set; }
        public string RequestLink { get; set; }
        public string RequestImgSrc { get; set; }
        public bool IsDefaultImg { get; set; }
        public string RequestType { get; set; }
        public string RequestStatus { get; set; }
        public string RequestStatusCss { get; set; }
        public string RequestCreator { get; set; }
        public string RequestStatusCaption { get; set; }
        public string RequestByCaption { get; set; }
    }
}
