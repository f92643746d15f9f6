/*
 * Code-behind for a list cell derived from BaseViewCell, whose look is defined entirely in the
 * paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;

namespace Calvetro.FieldService.Controls.Cells
{
    public partial class MainCardLineCell : BaseViewCell
    {
        public MainCardLineCell()
        {
            InitializeComponent();
        }
    }
}
