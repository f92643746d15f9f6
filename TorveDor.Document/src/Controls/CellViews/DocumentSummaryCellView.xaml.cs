/*
 * Code-behind for a XAML-compiled view cell whose constructor only builds its markup-defined
 * layout.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Controls.CellViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DocumentSummaryCellView : CyveTix.App.Controls.BaseViewCell
{
    public DocumentSummaryCellView ()
    {
        // Creates the controls declared in the XAML, so named elements exist only after this call.
        InitializeComponent ();
    }
}
