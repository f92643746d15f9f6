/*
 * Carries the display fields for a workspace shared in a post, extending EntityInfoBase.
 */
namespace TorveDor.Social.DataModels
{
    public class SocialWorkspaceInfoData : EntityInfoBase
    {
        public string WorkspaceTitle { get; set; }
        public string WorkspaceLink { get; set; }
        public string WorkspaceImgSrc { get; set; }
        public string WorkspaceDesc { get; set; }

    }
}
