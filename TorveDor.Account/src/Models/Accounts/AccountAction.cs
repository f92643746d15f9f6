namespace TorveDor.Account.Models.Accounts
{
    /// <summary>
    /// Action the account flow offers for an account, such as Save.
    /// </summary>
    public class AccountAction
    {
        public string Name { get; set; }
        public string Caption { get; set; }
    }
}
