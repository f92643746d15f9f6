/*
 * Code-behind for a list cell whose layout is defined in compiled XAML; the constructor builds
 * that layout.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncDataCell : BaseViewCell
    {
        public SyncDataCell()
        {
            InitializeComponent();
        }
    }
}
