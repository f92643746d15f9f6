/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentActionsContainerView : ContentView
    {
        public DocumentActionsContainerView()
        {
            // Builds the elements declared in the XAML; without this call the view shows no
            // content.
            InitializeComponent();
        }
    }
}
