/*
 * Code-behind for a cell view whose layout is defined in compiled XAML.
 */
namespace Calvetro.Synergy.Cells.CellViews
{
	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class OpportunityCellView : global::CyveTix.App.Controls.BaseViewCell
	{
		public OpportunityCellView ()
		{
			// Builds the XAML layout; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
