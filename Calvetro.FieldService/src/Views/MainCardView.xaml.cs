/*
 * Code-behind for a content view whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainCardView : ContentView
    {
        public MainCardView()
        {
            // Builds the XAML-defined child elements; named elements stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
