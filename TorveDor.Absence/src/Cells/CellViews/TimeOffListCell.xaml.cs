/*
 * Code-behind for a list cell whose layout comes from compiled XAML.
 */
using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;

namespace TorveDor.Absence.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeOffListCell : BaseViewCell
    {
        public TimeOffListCell()
        {
            // Builds the cell's XAML-defined layout; named elements are null before this.
            InitializeComponent();
        }
    }
}
