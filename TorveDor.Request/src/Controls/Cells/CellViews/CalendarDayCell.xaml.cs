/*
 * View cell deriving from BaseViewCell whose constructor only loads its XAML-declared layout.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarDayCell : BaseViewCell
    {
        #region constructores
        public CalendarDayCell()
        {
            // Builds the XAML-declared child views; without this call the cell has no content.
            InitializeComponent();
        }
        #endregion
    }
}
