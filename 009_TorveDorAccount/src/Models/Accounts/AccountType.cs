namespace TorveDor.Account.Models.Accounts
{
    /// <summary>
    /// Account type a new account can be created with; TermId translates the description.
    /// </summary>
    public class AccountType
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string TermId { get; set; }
    }
}
