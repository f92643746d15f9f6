/*
 * Holds one receiver entry: display name, social identifier, receiver type and ResId, a Selected
 * flag and a LastUsed time kept on the object, plus a group image source and a project ID.
 */
using System;
using TorveDor.Social.Helpers;

namespace TorveDor.Social.Models
{
    public class SocialReceiver
    {
        public string Name
        {
            get;
            set;
        }

        public string SocialIdentifier
        {
            get;
            set;
        }

        public SocialReceiverType Type
        {
            get;
            set;
        }

        public int ResId
        {
            get;
            set;
        }

        public bool Selected
        {
            get;
            set;
        }

        public DateTime LastUsed
        {
            get;
            set;
        }

        public string GroupImageSource { get; set; }

        public string ProjectId {get; set;}
    }
}
