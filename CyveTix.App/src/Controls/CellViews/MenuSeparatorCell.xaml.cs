/*
 * XAML-compiled list cell, derived from NonTappableViewCell, whose layout comes entirely from its
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuSeparatorCell : NonTappableViewCell
    {
        /// <summary>
        /// InitializeComponent builds the markup-declared controls; without it the cell stays
        /// empty.
        /// </summary>
        public MenuSeparatorCell() => InitializeComponent();
    }
}
