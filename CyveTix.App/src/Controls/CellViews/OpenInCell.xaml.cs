/*
 * Code-behind for a XAML-compiled cell view built on BaseViewCell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpenInCell : BaseViewCell
	{
		public OpenInCell()
		{
			// Builds the cell's XAML layout, so named elements exist only after this call.
			InitializeComponent();
		}
	}
}
