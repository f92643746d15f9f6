/*
 * Code-behind for a XAML-defined view whose markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Controls.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckViewCell
    {
        public CheckViewCell()
        {
            // Builds the elements declared in the paired XAML before anything uses them.
            this.InitializeComponent();
        }
    }
}
