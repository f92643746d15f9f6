/*
 * Bundles an account, a flag for new mode, an account type and the view model to go back to into
 * one object that callers fill through its settable properties.
 */
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Account.Accounts;
using TorveDor.Account.Models.Accounts;

namespace TorveDor.Account.ViewModels
{
    public class AccountParameter
    {
        public TorveDor.Account.Accounts.Account Account { get; set; }
        public bool IsNewMode { get; set; }
        public AccountType AccountType { get; set; }

        /// <summary>
        /// Backpage for SearchOverlay when we go back
        /// </summary>
        public BaseViewModel BackTo { get; set; }
    }
}
