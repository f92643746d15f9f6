/*
 * Declares a list cell view that derives from a non-tappable view cell base and only loads its
 * compiled XAML layout.
 */
using TorveDor.Document.Controls.CellModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentListCell : CyveTix.App.Controls.NonTappableViewCell
    {
        public DocumentListCell()
        {
            // Builds the elements declared in the paired XAML, so none of them exist before this
            // call returns.
            InitializeComponent();
        }
    }
}
