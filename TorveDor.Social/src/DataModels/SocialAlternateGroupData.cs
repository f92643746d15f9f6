/*
 * Models a group as a tree of plain objects: the group holds its creator as a MemberInfo, a list
 * of MemberContainer entries that each wrap one MemberInfo with the group ID, admin flag and join
 * date, and a list of Policy entries tied to a GroupID. Dates and most IDs are strings; only the
 * group's own Id is a Guid, so matching a GroupID against it needs a string conversion.
 */
using System;
using System.Collections.Generic;
namespace TorveDor.Social.DataModels
{
    public class MemberInfo
    {
        public string IdentityKey { get; set; }
        public int IdentityType { get; set; }
        public object Metadata { get; set; }
        public string MetadataData { get; set; }
        public string Id { get; set; }
    }

    public class MemberContainer
    {
        public string GroupID { get; set; }
        public MemberInfo Member { get; set; }
        public bool IsAdmin { get; set; }
        public string DateJoined { get; set; }
        public string Id { get; set; }
    }

    public class Policy
    {
        public string GroupID { get; set; }
        public int PolicyType { get; set; }
        public string Value { get; set; }
        public string Id { get; set; }
    }

    public class SocialAlternateGroupData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public MemberInfo Creator { get; set; }
        public string CreatorID { get; set; }
        public string CreatedDate { get; set; }
        public object Modifier { get; set; }
        public object ModifierID { get; set; }
        public string ModifiedDate { get; set; }
        public List<MemberContainer> Members { get; set; }
        public List<Policy> Policy { get; set; }
        public object GroupPic { get; set; }
        public Guid Id { get; set; }
    }
}
