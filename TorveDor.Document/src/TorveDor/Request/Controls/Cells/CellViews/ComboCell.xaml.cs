/*
 * Code-behind for a cell whose layout is declared in its paired XAML markup.
 */
using CyveTix.App.Controls;
using CyveTix.App.Models;
using Xamarin.Forms;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    public partial class ComboCell : NonTappableViewCell
    {
        public ComboCell()
        {
            // Loads the XAML-declared content; without this call the cell shows nothing.
            InitializeComponent();
        }
    }
}
