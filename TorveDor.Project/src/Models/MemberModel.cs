/*
 * Pairs a member's Guid id with a resource id string and a name.
 */
using System;

namespace TorveDor.Project.Models
{
    public class MemberModel
    {
        public Guid MemberId { get; set; }

        public string ResId { get; set; }

        public string MemberName { get; set; }
    }
}
