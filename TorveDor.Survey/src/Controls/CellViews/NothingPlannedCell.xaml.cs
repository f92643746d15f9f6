/*
 * Supplies no behavior of its own; its content comes from the paired XAML.
 */
using CyveTix.App.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Controls.CellViews
{
	public partial class NothingPlannedCell : BaseViewCell
	{
		public NothingPlannedCell (
			)
			: base ()
		{
			// Builds the XAML content; named elements stay null until this runs.
			InitializeComponent ();
		}

	}
}
