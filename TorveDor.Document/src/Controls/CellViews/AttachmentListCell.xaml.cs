/*
 * Code-behind for a list cell whose layout is declared in XAML compiled at build time.
 */
using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentListCell : BaseViewCell
    {
        public AttachmentListCell()
        {
            // Builds the views declared in the paired XAML; without this call the cell shows
            // nothing.
            InitializeComponent();
        }
    }
}
