/*
 * Xamarin.Forms content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SynergyAccountView : ContentView
    {

        public SynergyAccountView()
        {
            // Builds the child controls declared in the XAML.
            InitializeComponent();
        }
    }
}
