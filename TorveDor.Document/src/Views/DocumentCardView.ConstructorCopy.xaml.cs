/*
 * Code-behind for a card view whose XAML is compiled at build time and loaded by its constructor.
 */
using CyveTix.App.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentCardView : ContentView
    {
        public DocumentCardView()
        {
            // Builds the elements declared in the XAML; without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
