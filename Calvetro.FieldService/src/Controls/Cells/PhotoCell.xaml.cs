/*
 * Code-behind for a BaseViewCell list cell whose constructor only builds the layout declared in
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;

namespace Calvetro.FieldService.Controls.Cells
{
    public partial class PhotoCell : BaseViewCell
    {
        public PhotoCell()
        {
            InitializeComponent();
        }
    }
}
