/*
 * A group's member list with its caption, group Guid, social identity Guid and list-level admin
 * and owner flags; each MemberData adds owner and manager flags to one MemberInfoData.
 */
using System;
using System.Collections.Generic;

namespace TorveDor.Social.DataModels
{
    public class MemberListData
    {
        public List<MemberData> MembersList { get; set; }
        public string MemberCaption { get; set; }
        public Guid SocialIdentity { get; set; }
        public Guid GroupId { get; set; }
        public bool GroupAdmin { get; set; }
        public bool GroupOwner { get; set; }
    }

    public class MemberData
    {
        public bool IsOwner { get; set; }
        public bool IsManager { get; set; }
        public MemberInfoData MemberInfo { get; set; }
    }
}
