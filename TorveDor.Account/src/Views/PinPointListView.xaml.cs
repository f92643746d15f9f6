/*
 * Code-behind for a content view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PinPointListView : ContentView
	{
		public PinPointListView()
		{
			// Named XAML elements exist only after this call.
			InitializeComponent();
		}
	}
}
