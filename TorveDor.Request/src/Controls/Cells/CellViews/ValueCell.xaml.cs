/*
 * Cell code-behind whose XAML is compiled at build time and loaded by the constructor.
 */
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValueCell : CyveTix.App.Controls.BaseViewCell
    {
        public ValueCell()
        {
            // Creates the controls declared in the XAML markup.
            InitializeComponent();
        }
    }
}
