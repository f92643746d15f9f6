/*
 * Callback contract through which a chosen AccountType reaches its implementer.
 */
using TorveDor.Account.Models.Accounts;

namespace TorveDor.Account.ViewModels
{
    public interface IAccountTypeSelection
    {
        void OnSelected(AccountType type);
    }
}
