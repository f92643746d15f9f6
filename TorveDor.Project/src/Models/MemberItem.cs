/*
 * App-side copy of a project member row, filled field for field from MemberData by
 * MemberItemFromData.
 */
namespace TorveDor.Project.Models
{
    public class MemberItem
    {
        public int ResourceID { get; set; }
        public string ResourceFullName { get; set; }
        public string ResourceJobTitle { get; set; }
        public bool IsProjectManager { get; set; }
        public bool IsVisibleMember { get; set; }
    }
}
