/*
 * Adds a settable BrowserID string to the generic EntityProperty and implements IAccountProperty.
 */
namespace TorveDor.Account.Accounts
{
    using CyveTix.Synergy.DataModels;

    public class AccountProperty<T> : EntityProperty<T>, IAccountProperty
    {
        public string BrowserID { get; set; }
    }
}
