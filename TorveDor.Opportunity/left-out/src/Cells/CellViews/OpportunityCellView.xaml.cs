/*
 * Code-behind for a BaseViewCell whose layout comes from compiled XAML and is loaded when the cell
 * is constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyveTix.App.Controls;
using CyveTix.App.Constants;

namespace TorveDor.Opportunity.Cells.CellViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpportunityCellView : BaseViewCell
	{
		public OpportunityCellView()
		{
			InitializeComponent();
		}
	}
}
