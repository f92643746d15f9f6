/*
 * Holds one account list row as plain settable properties, with no logic or checks of its own.
 */
using System;

namespace TorveDor.Account.Models.Accounts
{
    /// <summary>
    /// Row shown in an account list, built from AccountListItemData or ProjectAccountListItemData.
    /// </summary>
    public class AccountListItem
    {
        public Guid Id { get; set; }
        public string AccountName { get; set; }
        public string CustomerType { get; set; }
        public string CustomerTypeDescription { get; set; }
        public string ContactFullName { get; set; }
        public string City { get; set; }
        public string MailingStateDescription { get; set; }
        public string MainSocialLink { get; set; }
        public string MainSocialType { get; set; }
        /// <summary>
        /// Nullable where Id is not, so a row can exist without a linked person, and callers must
        /// check HasValue before using it.
        /// </summary>
        public Guid? PersonId { get; set; }
    }
}
