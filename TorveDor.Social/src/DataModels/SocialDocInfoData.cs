/*
 * Document details on top of the inherited EntityValue: title, link, text and image source, all as
 * strings.
 */
namespace TorveDor.Social.DataModels
{
    public class SocialDocInfoData : EntityInfoBase
    {
        public string DocTitle { get; set; }
        public string DocLink { get; set; }
        public string DocText { get; set; }
        public string DocImgSrc { get; set; }
    }
}
