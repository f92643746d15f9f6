/*
 * Code-behind for a view cell whose XAML layout is compiled at build time.
 */
using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicenseInfoCell : BaseViewCell
    {
        public LicenseInfoCell()
        {
            // Builds the XAML-declared views; without this call the cell has no content.
            InitializeComponent();
        }
    }
}
