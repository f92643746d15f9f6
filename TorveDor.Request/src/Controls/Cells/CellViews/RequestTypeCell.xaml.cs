/*
 * A list cell whose layout is declared in XAML compiled at build time; its code-behind only builds
 * that layout on construction.
 */
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RequestTypeCell : BaseViewCell
	{
		public RequestTypeCell ()
		{
			// Creates the XAML-declared child elements; without this call the cell shows nothing.
			InitializeComponent ();
		}
	}
}
