/*
 * Code-behind for a list cell whose XAML is compiled at build time instead of parsed at runtime.
 */
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;

namespace Calvetro.FieldService.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProblemBrowserCell : BaseViewCell
    {
        public ProblemBrowserCell()
        {
            // Builds the child views declared in XAML; without it the cell would show nothing.
            InitializeComponent();
        }
    }
}
