/*
 * Two filter values for account lists, with All at zero and thus the default.
 */
namespace TorveDor.Account.ViewModels
{
    public enum AccountListFilter
    {
        All = 0,
        My = 1
    }
}
