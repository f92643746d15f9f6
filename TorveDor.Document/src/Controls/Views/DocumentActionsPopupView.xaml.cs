/*
 * Code-behind for a XAML-defined view that is compiled at build time; its constructor only loads
 * that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentActionsPopupView : ContentView
    {
        public DocumentActionsPopupView()
        {
            // Builds the elements declared in the XAML, so named elements are not set before this
            // call.
            InitializeComponent();
        }
    }
}
