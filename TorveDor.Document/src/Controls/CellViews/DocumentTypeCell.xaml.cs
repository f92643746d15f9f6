/*
 * Code-behind for a list cell defined in XAML that only loads its build-time-compiled layout.
 */
using CyveTix.App;
using TorveDor.Document.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;

namespace TorveDor.Document.Controls.CellViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DocumentTypeCell : BaseViewCell
	{
		public DocumentTypeCell()
		{
			// Builds the cell's child views from the XAML markup; it must run before they can be
			// used.
			InitializeComponent();
		}
	}
}
