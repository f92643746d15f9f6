/*
 * Code-behind for a content view defined entirely in XAML, with no logic of its own.
 */
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryView : ContentView
    {
        public HistoryView()
        {
            // Loads the markup, which is compiled at build time.
            InitializeComponent();
        }
    }
}
