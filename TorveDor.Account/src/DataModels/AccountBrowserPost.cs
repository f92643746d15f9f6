using CyveTix.Synergy.DataModels;
using System;

namespace TorveDor.Account.DataModels
{
    /// <summary>
    /// Body of an account flow Browse for one browseable field of an account of the given type.
    /// </summary>
    public class AccountBrowserPost : BrowserPost
    {
        public AccountBrowserPost(IEntityProperty property, string type, Guid id, int sessionId, string search) : base(property, sessionId, search)
        {
            AccountType = type;
            // An empty Guid is sent as an empty string, not as the all-zero Guid.
            AccountID = id.Equals(Guid.Empty) ? string.Empty : id.ToString();
        }

        public string AccountType { get; set; }
        public string AccountID { get; set; }
    }
}
