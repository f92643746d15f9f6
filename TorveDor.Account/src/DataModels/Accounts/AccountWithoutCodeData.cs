/*
 * Gives the abstract BaseAccountData a concrete type that can be created, adding no members.
 */
namespace TorveDor.Account.DataModels.Accounts
{
    public class AccountWithoutCodeData : BaseAccountData
    {
        #region Constructors

        public AccountWithoutCodeData() : base()
        {
        }

        #endregion
    }
}
