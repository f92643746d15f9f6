/*
 * Code-behind for a ContentView whose layout InitializeComponent loads from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
	public partial class AccountCardMarketingView : ContentView
	{
		public AccountCardMarketingView ()
		{
			InitializeComponent ();
		}
	}
}
