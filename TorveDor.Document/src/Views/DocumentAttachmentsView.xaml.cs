/*
 * Code-behind that only loads this view's compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentAttachmentsView : ContentView
    {
        public DocumentAttachmentsView()
        {
            // Creates the elements declared in the XAML.
            InitializeComponent();
        }
    }
}
