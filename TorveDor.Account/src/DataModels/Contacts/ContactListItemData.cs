using System;

namespace TorveDor.Account.DataModels.Contacts
{
    /// <summary>
    /// Contact row of the ContactPerson and RecentContactList entity sets; the recent list keys
    /// its rows by ID, the contact set by ContactID.
    /// </summary>
    public class ContactListItemData
    {
        public Guid ID { get; set; }
        public Guid ContactID { get; set; }
        public string FullName { get; set; }
        public string ContactFullName { get; set; }
        public string JobDescription { get; set; }
        public string AccountName { get; set; }
        public string PersonID { get; set; }
        public bool MainContact { get; set; }
        public string MainSocialLink { get; set; }
        public string MainSocialType { get; set; }
        public string RoleDescription { get; set; }
    }
}
