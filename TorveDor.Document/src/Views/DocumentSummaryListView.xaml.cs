/*
 * Code-behind for a XAML content view that adds no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentSummaryListView : ContentView
    {
        public DocumentSummaryListView()
        {
            // Builds the child views from the compiled XAML markup.
            InitializeComponent();
        }
    }
}
