namespace TorveDor.Account.Models.Accounts
{
    /// <summary>
    /// Country as shown in the country browser.
    /// </summary>
    public class Country
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
