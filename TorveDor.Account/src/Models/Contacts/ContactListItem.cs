/*
 * Plain data holder for one contact row, with settable properties and no logic or defaults beyond
 * the language's, so strings start null, IsMain false and Id Guid.Empty until assigned.
 */
using System;

namespace TorveDor.Account.Models.Contacts
{
    /// <summary>
    /// Row shown in a contact list.
    /// </summary>
    public class ContactListItem
    {
        public Guid Id { get; set; }
        public String FullName { get; set; }
        public String JobDescription { get; set; }
        public String AccountName { get; set; }
        public String PersonId { get; set; }
        public bool IsMain { get; set; }
        public String MainSocialLink { get; set; }
        public String MainSocialType { get; set; }
        public String RoleDescription { get; set; }
    }
}
