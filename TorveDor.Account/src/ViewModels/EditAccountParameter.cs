using CyveTix.App.Models;

namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Opens the account details editor on one section of the account (all fields when Section
    /// is null); NeedsBack2 makes saving go back two screens.
    /// </summary>
    public class EditAccountParameter
    {
        public Accounts.Account Account { get; set; }
        public MonitorItem Section { get; set; }
        public bool NeedsBack2 { get; set; }
    }
}
