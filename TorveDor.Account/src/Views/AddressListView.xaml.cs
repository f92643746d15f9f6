/*
 * Code-behind for a view whose constructor only builds its XAML layout.
 */
using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
	public partial class AddressListView
    {
        public AddressListView()
        {
            InitializeComponent();
        }
    }
}
