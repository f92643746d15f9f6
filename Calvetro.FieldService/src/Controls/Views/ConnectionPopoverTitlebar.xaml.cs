/*
 * Code-behind for a Xamarin.Forms view whose content is declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectionPopoverTitlebarView : ContentView
    {
        public ConnectionPopoverTitlebarView()
        {
            // Builds the XAML-declared content; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
