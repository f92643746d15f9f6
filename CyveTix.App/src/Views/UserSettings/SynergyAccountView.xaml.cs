/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.UserSettings
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SynergyAccountView : ContentView
    {
        public SynergyAccountView()
        {
            // Loads the XAML-declared controls; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
