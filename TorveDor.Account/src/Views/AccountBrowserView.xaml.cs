using Xamarin.Forms;
namespace TorveDor.Account.Views
{
    /// <summary>
    /// Represents the AccountBrowserView Content View.
    /// </summary>
    public partial class AccountBrowserView : ContentView
    {
        public AccountBrowserView()
        {
            // Builds the layout from the XAML file; named elements stay null until then.
            InitializeComponent();
        }
    }
}
