/*
 * Code-behind for a list cell whose layout comes from XAML compiled at build time.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VmCell = TorveDor.Request.Controls.Cells.CellModels.SelectableRequestTypeCellModel;

namespace TorveDor.Request.Controls.Cells.CellViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectableRequestTypeCell : BaseViewCell
    {
		public SelectableRequestTypeCell()
		{
			// Builds the XAML layout; named elements stay null before this call.
			InitializeComponent();
		}
	}
}
