/*
 * A deserializable list of groups. Each SocialGroupData carries visibility and membership flags,
 * the owner name, a Guid Id, ready-made Label strings for display, and a nested
 * SocialGroupInfoData with title, link, descriptions and image.
 */
using System;
using System.Collections.Generic;
namespace TorveDor.Social.DataModels
{
    public class SocialGroupListData : List<SocialGroupData>
    {
    }

    public class SocialGroupData
    {
        public bool IsPublic { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsUserMember { get; set; }
        public bool IsUserOwner { get; set; }
        public string OwnerName { get; set; }
        public Guid Id { get; set; }
        public string LabelOwner { get; set; }
        public string LabelMemberCount { get; set; }
        public string LabelJoinAction { get; set; }
        public string LabelJoinedAction { get; set; }
        public string LabelLeaveAction { get; set; }
        public string LabelGroupType { get; set; }
        public SocialGroupInfoData GroupInfo { get; set; }
        public bool IsAdmin { get; set; }
    }

    public class SocialGroupInfoData
    {
        public string GroupTitle { get; set; }
        public string GroupLink { get; set; }
        /// <summary>
        /// GroupShortDesc is untyped while GroupFullDesc is a string; IsLongDesc sits beside them.
        /// </summary>
        public object GroupShortDesc { get; set; }
        public string GroupFullDesc { get; set; }
        public bool IsLongDesc { get; set; }
        public string GroupImgSrc { get; set; }
        public string GroupImgClass { get; set; }
        public bool IsDefaultImage { get; set; }
        /// <summary>
        /// The member count is kept as text, so sorting or arithmetic on it needs parsing first.
        /// </summary>
        public string GroupMembersCount { get; set; }
    }
}
