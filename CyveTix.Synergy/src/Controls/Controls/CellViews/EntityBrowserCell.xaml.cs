/*
 * Code-behind for a cell deriving from NonTappableViewCell, whose layout comes from XAML compiled
 * at build time.
 */
using CyveTix.App.Controls;
using CyveTix.App.Controls.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Controls.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntityBrowserCell : NonTappableViewCell
    {
        public EntityBrowserCell()
        {
            // Builds the cell's views from its XAML, so named child elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
