/*
 * Code-behind for a XAML content view; its whole layout comes from markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentTypeListView : ContentView
    {
        public DocumentTypeListView()
        {
            // Creates the views declared in the XAML.
            InitializeComponent();
        }
    }
}
