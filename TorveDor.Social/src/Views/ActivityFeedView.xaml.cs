/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from XAML compiled at build
 * time.
 */
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.Synergy;
using TorveDor.Social.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActivityFeedView : ContentView
	{
		public ActivityFeedView()
		{
			// Builds the XAML-defined elements, so named elements exist only after this call.
			InitializeComponent();
		}
	}
}
