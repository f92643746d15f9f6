/*
 * Code-behind for a cell whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvoDex.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPersonCellView : CyveTix.App.Controls.BaseViewCell
    {
		public ContactPersonCellView ()
		{
			// Loads the XAML-declared content; named elements are unset before this call.
			InitializeComponent ();
		}
    }
}
