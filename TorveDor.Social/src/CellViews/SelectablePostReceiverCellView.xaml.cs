/*
 * A list cell whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms.Xaml;
namespace TorveDor.Social.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectablePostReceiverCellView : CyveTix.App.Controls.BaseViewCell
    {
        public SelectablePostReceiverCellView()
        {
            // Builds the XAML-defined layout, so named child elements exist only after this call.
            InitializeComponent();
        }
    }
}
