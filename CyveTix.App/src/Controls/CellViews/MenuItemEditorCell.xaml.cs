/*
 * Code-behind for a XAML-compiled view cell deriving from NonTappableViewCell; it only loads its
 * markup-defined layout when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.CellViews
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuItemEditorCell : NonTappableViewCell
    {
        public MenuItemEditorCell()
        {
            // Builds the views declared in the paired XAML, so named elements stay null until this
            // call runs.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
