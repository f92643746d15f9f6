using Xamarin.Forms;

namespace TorveDor.Account.Models.Accounts
{
    /// <summary>
    /// Account type a new account can be created with; TermId translates the description and Icon
    /// is the default picture of accounts of this type.
    /// </summary>
    public class AccountType
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string TermId { get; set; }
        public ImageSource Icon { get; set; }
    }
}
