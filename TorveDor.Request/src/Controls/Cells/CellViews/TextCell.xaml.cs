/*
 * Code-behind for a compiled-XAML cell deriving from NonTappableViewCell; its constructor only
 * builds the layout declared in markup.
 */
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextCell : CyveTix.App.Controls.NonTappableViewCell
    {
        public TextCell()
        {
            this.InitializeComponent();
        }
    }
}
