/*
 * Plain data carrier for a user's identity, language, optional timezone and optional social
 * identity. It also has a flag that records whether retrieving that social identity was tried.
 */
using System;

namespace CyveTix.Models
{
    public class UserInfo
    {
        public int ResourceId { get; set; }
        public string FullName { get; set; }
        public string UserName { get; set; }
        public string Language { get; set; }
        public int? Timezone { get; set; }
        public string JobDescription { get; set; }
        public Guid? SocialIdentity { get; set; }
        public bool HasTriedRetrievingSocialId { get; set; }
    }
}
