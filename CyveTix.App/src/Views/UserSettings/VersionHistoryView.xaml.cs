/*
 * Code-behind for a Xamarin.Forms view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.UserSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VersionHistoryView : ContentView
    {
        public VersionHistoryView()
        {
            // Builds the XAML-defined child elements, which stay unset until this runs.
            InitializeComponent();
        }
    }
}
