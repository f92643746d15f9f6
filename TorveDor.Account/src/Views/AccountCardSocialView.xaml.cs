/*
 * ContentView code-behind whose XAML is compiled at build time and loaded by InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class AccountCardSocialView : ContentView
	{
		public AccountCardSocialView ()
		{
			InitializeComponent ();
		}
	}
}
