/*
 * Describes a chat participant: Guid identity, name, link, image source with class and default,
 * integer identity type, status text, identity key, and whether they can be mentioned.
 */
using System;

namespace CyveTix.App.DataModels.Chat
{
    public class ChatPersonData
    {
        public Guid IdentityID { get; set; }
        public string Name { get; set; }
        public string RefLink { get; set; }
        public string ImageSource { get; set; }
        public string ImageClass { get; set; }
        public int IdentityType { get; set; }
        public string Status { get; set; }
        public string DefaultImage { get; set; }
        public string IdentityKey { get; set; }
        public bool CanMention { get; set; }
    }

}
