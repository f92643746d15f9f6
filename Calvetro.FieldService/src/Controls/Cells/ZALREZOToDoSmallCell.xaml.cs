/*
 * Code-behind for a view cell whose layout is declared in XAML, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;

namespace Calvetro.FieldService.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZALREZOToDoSmallCell: BaseViewCell
    {
        #region Constructor

        public ZALREZOToDoSmallCell()
        {
            // Builds the cell's XAML-declared elements; without it the cell stays empty.
            InitializeComponent();
        }

        #endregion
    }
}
