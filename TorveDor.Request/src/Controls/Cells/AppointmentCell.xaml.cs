/*
 * Code-behind for a content view whose layout is declared in XAML compiled at build time.
 */
using CyveTix.App.Controls;
using TorveDor.Request.ViewModels;

using FormsSvgImage = CyveTix.App.Controls.CalvetroSvgIcon;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyveTix.Synergy;

namespace TorveDor.Request.Controls.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppointmentCell : ContentView
	{
		public AppointmentCell ()
		{
			// Builds the XAML-declared elements; fields for named elements stay null until this
			// call runs.
			InitializeComponent ();
		}
	}
}
