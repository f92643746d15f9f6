/*
 * A view cell whose layout comes from compiled XAML, built on NonTappableViewCell.
 */
using CyveTix.App.Controls;
using CyveTix.App.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NumericCell : NonTappableViewCell
	{
		public NumericCell()
		{
			// Loads the XAML-defined child views; named elements are null until this runs.
			InitializeComponent();
		}
	}
}
