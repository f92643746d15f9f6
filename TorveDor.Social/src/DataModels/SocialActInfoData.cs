/*
 * Adds Acc-prefixed title, link, image source, type, email and phone strings to the inherited
 * EntityValue, with IsDefaultImg as a flag beside the image.
 */
namespace TorveDor.Social.DataModels
{
    public class SocialActInfoData : EntityInfoBase
    {
        public string AccTitle { get; set; }
        public string AccLink { get; set; }
        public string AccImgSrc { get; set; }
        public bool IsDefaultImg { get; set; }
        public string AccType { get; set; }
        public string AccEmail { get; set; }
        public string AccPhone { get; set; }
    }
}
