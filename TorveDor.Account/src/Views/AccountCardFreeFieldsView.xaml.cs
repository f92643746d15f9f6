using Xamarin.Forms;

namespace TorveDor.Account.Views
{
    /// <summary>
    /// Represents the AccountCardFreeFieldsView content view
    /// </summary>
    public partial class AccountCardFreeFieldsView : ContentView
    {
        public AccountCardFreeFieldsView()
        {
            // The free-field layout comes only from markup; this call creates its elements.
            InitializeComponent();
        }
    }
}
