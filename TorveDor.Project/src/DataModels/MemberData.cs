/*
 * One project member row from the ProjectMember endpoint, copied field for field into a MemberItem
 * by MemberItemFromData.
 */
namespace TorveDor.Project.DataModels
{
    public class MemberData
    {
        public int ResourceID { get; set; }
        public string ResourceFullName { get; set; }
        public string ResourceJobTitle { get; set; }
        public bool IsProjectManager { get; set; }
        public bool IsVisibleMember { get; set; }
    }
}
