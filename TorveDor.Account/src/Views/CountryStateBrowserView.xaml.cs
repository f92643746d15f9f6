/*
 * Code-behind of a Xamarin.Forms ContentView whose construction only loads the layout declared in
 * its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;

namespace TorveDor.Account.Views
{
    public partial class CountryStateBrowserView : ContentView
    {
        public CountryStateBrowserView()
        {
            InitializeComponent();
        }
	}
}
