using System;
using TorveDor.Account.ViewModels;

namespace TorveDor.Account.Models.Contacts
{
    /// <summary>
    /// Opens the contact editor: Sender tells which screen asked, Contact is the contact to edit
    /// (null for a new one), and the account fields preset the account of a new contact. For a
    /// new account, Callback receives the contact that was filled in.
    /// </summary>
    public class EditContactParameter
    {
        public enum SendingViewmModel
        {
            Monitor,
            AccountCard,
            ContactCard,
            NewAccount
        }

        public SendingViewmModel Sender { get; set; }
        public Contact Contact { get; set; }
        public Guid? AccountId { get; set; }
        public string AccountName { get; set; }
        public string AccountTypeDescription { get; set; }
        public IEditAccountViewModel Callback { get; set; }
    }
}
