/*
 * Code-behind for a XAML-compiled view cell deriving from NonTappableViewCell, which adds nothing
 * beyond loading its markup.
 */
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecurityLevelCell : CyveTix.App.Controls.NonTappableViewCell
    {
        public SecurityLevelCell()
        {
            this.InitializeComponent();
        }
    }
}
