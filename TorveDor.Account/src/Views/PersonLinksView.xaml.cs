/*
 * Xamarin.Forms code-behind for a content view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PersonLinksView : ContentView
	{
		public PersonLinksView()
		{
			this.InitializeComponent();
		}
	}
}
