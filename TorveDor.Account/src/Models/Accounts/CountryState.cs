namespace TorveDor.Account.Models.Accounts
{
    /// <summary>
    /// State within a country, as shown in the state browser.
    /// </summary>
    public class CountryState
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
