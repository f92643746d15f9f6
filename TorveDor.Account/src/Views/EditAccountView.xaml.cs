/*
 * Code-behind of a Xamarin.Forms ContentView whose constructor only calls InitializeComponent to
 * build the XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyveTix.App.Constants;
using CyveTix.App.Controls;

namespace TorveDor.Account.Views
{
    public partial class EditAccountView : ContentView
    {
        public EditAccountView()
        {
            InitializeComponent();
        }
	}
}
