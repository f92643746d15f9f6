/*
 * Extends the entity property contract with a settable BrowserID string.
 */
using CyveTix.Synergy.DataModels;

namespace TorveDor.Account.Accounts
{
    public interface IAccountProperty : IEntityProperty
    {
        string BrowserID { get; set; }
    }
}
