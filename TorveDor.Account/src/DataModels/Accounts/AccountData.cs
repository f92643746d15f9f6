namespace TorveDor.Account.DataModels.Accounts
{
    /// <summary>
    /// Account fields of servers that know the account code (version 262 on).
    /// </summary>
    public class AccountData : BaseAccountData
    {
        public string AccountCode { get; set; }
    }
}
