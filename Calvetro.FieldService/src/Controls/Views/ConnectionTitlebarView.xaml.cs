/*
 * Code-behind for a view whose layout is declared in XAML, compiled at build time rather than
 * parsed at runtime.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectionTitlebarView : ContentView
    {
        public ConnectionTitlebarView()
        {
            // Builds the XAML-declared content; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
