/*
 * Pairs a country code with its description; both are unchecked strings.
 */
namespace TorveDor.Account.DataModels.Accounts
{
    public class CountryData
    {
        #region Properties

        public string Description { get; set; }
        public string Code { get; set; }

        #endregion
    }
}
