/*
 * Carries the display fields for a project shared in a post: title, link, image, manager and
 * status.
 */
namespace TorveDor.Social.DataModels
{
    public class SocialProjectInfoData: EntityInfoBase
    {
        public string ProjectTitle { get; set; }
        public string ProjectLink { get; set; }
        public string ProjectImgSrc { get; set; }
        public bool IsDefaultImg { get; set; }
        public string ProjectManager { get; set; }
        public string ProjectStatus { get; set; }
    }    
}
