/*
 * Code-behind for a compiled XAML view that only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppointmentCardView : ContentView
	{
		public AppointmentCardView()
		{
			// Named XAML elements stay null until this runs.
			InitializeComponent();
		}
	}
}
