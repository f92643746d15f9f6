/*
 * Supplies the constructor for a Xamarin.Forms content view whose layout comes from XAML compiled
 * at build time.
 */
using CyveTix.App;
using TorveDor.Document.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentCardView : ContentView
    {
        public DocumentCardView()
        {
            // Builds the elements declared in XAML; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
