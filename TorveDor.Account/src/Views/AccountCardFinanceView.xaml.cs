using Xamarin.Forms;

namespace TorveDor.Account.Views
{
    /// <summary>
    /// Represents the AccountCardFinanceView content view.
    /// </summary>
    public partial class AccountCardFinanceView : ContentView
    {
        public AccountCardFinanceView()
        {
            // Any constructor code using named elements from the markup must follow this.
            InitializeComponent();
        }
    }
}
