using System;

namespace TorveDor.Account.Models.Accounts
{
    /// <summary>
    /// A person's link to an account, either as the account itself (no contact) or as one of its
    /// contacts.
    /// </summary>
    public class PersonLink
    {
        public string AccountName { get; set; }
        public Guid? AccountId { get; set; }
        public Guid? ContactId { get; set; }
        public string AccountTypeCode { get; set; }
        public string AccountTypeDescription { get; set; }
        public string ContactJobDescription { get; set; }
    }
}
