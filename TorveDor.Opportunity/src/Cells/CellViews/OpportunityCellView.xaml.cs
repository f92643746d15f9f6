/*
 * Builds a BaseViewCell subclass whose layout is declared in XAML and compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Cells.CellViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpportunityCellView : global::CyveTix.App.Controls.BaseViewCell
	{
		public OpportunityCellView()
		{
			InitializeComponent();
		}
	}
}
