/*
 * Carries the display fields for a person shared in a post: name, link, image, job title and
 * division.
 */
namespace TorveDor.Social.DataModels
{
    public class SocialPersonInfoData : EntityInfoBase
    {
        public string PersonTitle { get; set; }
        public string PersonLink { get; set; }
        public string PersonImgSrc { get; set; }
        public bool IsDefaultImg { get; set; }
        public string PersonJobTitle { get; set; }
        public string PersonDivision { get; set; }

    }
}
