/*
 * Carries an account type as term id, code and description, all unchecked strings.
 */
namespace TorveDor.Account.DataModels.Accounts
{
    public class AccountTypeData
    {
        #region Properties

        public string TermId { get; set; }

        public string Description { get; set; }
        public string Code { get; set; }

        #endregion
    }
}
