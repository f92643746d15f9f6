/*
 * Three small models: SocialType names a type by int ID, type string and request description, with
 * a per-type count and a multiple-entry flag; BlockedSocialType adds a blocked flag and its text;
 * VoteResult reports a vote count, whether a vote was already cast, and an error flag.
 */
namespace TorveDor.Social.Models
{
    public class SocialType
    {
        public string RequestTypeDescription { get; set; }
        public int ID
        {
            get;
            set;
        }

        public string Type
        {
            get;
            set;
        }

        public int CountPerType
        {
            get;
            set;
        }

        public bool SupportMultipleEntry
        {
            get;
            set;
        }

        public SocialType() { }

        /// <summary>
        /// Sets only these three values; CountPerType stays 0 and SupportMultipleEntry stays false.
        /// </summary>
        public SocialType(int id, string type, string requestTypeDescription)
        {
            ID = id;
            Type = type;
            RequestTypeDescription = requestTypeDescription;
        }
    }

    public class BlockedSocialType : SocialType
    {
        public bool Blocked { get; set; }
        public string BlockedText { get; set; }
    }


    public class VoteResult
    {
        public int VoteCount { get; set; }
        public bool VotedAlready { get; set; }

        public bool VoteError { get; set; }
    }
}
