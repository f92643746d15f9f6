/*
 * Code-behind for a XAML view cell that derives from NonTappableViewCell, with its XAML compiled
 * ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class CheckViewCell : CyveTix.App.Controls.NonTappableViewCell
	{
		public CheckViewCell ()
		{
			// Builds the XAML layout, so named child elements are only usable after this call.
			InitializeComponent ();
		}
	}
}
