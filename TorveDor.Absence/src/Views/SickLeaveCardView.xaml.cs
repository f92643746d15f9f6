/*
 * Code-behind for a Xamarin.Forms view whose XAML layout is compiled at build time.
 */
using TorveDor.Request;
using TorveDor.Request.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Absence.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SickLeaveCardView : ContentView {
		public SickLeaveCardView () {
			// Builds the controls declared in the XAML; without this call the view stays empty.
			InitializeComponent ();
		}
	}
}
