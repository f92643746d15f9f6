/*
 * Code-behind for a view compiled from XAML at build time; its constructor only loads the
 * markup-defined layout.
 */
using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AccountTypeListView
	{
        public AccountTypeListView()
        {
            InitializeComponent();
        }
    }
}
