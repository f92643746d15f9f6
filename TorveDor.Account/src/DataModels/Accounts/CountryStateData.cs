/*
 * Pairs a state code with its name; nothing here ties it to a country.
 */
namespace TorveDor.Account.DataModels.Accounts
{
    public class CountryStateData
    {
        #region Properties

        public string Name { get; set; }

        public string StateCode { get; set; }

        #endregion
    }
}
