/*
 * Holds one account row as plain settable properties with no behaviour of its own.
 */
using System;

namespace TorveDor.Account.DataModels.Accounts
{
    /// <summary>
    /// Account row of the account and recent-account entity sets.
    /// </summary>
    public class AccountListItemData
    {
        public Guid ID { get; set; }
        public string AccountName { get; set; }
        public string CustomerType { get; set; }
        public string CustomerTypeDescription { get; set; }
        public string ContactFullName { get; set; }
        public string MailingCity { get; set; }
        /// <summary>
        /// Mailing and visit city arrive as separate fields.
        /// </summary>
        public string VisitCity { get; set; }
        public string MailingStateDescription { get; set; }
        public string MainSocialLink { get; set; }
        public string MainSocialType { get; set; }
        /// <summary>
        /// Nullable, so a row with no linked person carries no id at all.
        /// </summary>
        public Guid? PersonID { get; set; }
    }
}
