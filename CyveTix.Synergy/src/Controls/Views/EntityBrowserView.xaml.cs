/*
 * Code-behind for a compiled XAML content view; its constructor only loads the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntityBrowserView : ContentView
    {
        public EntityBrowserView()
        {
            // Builds the elements declared in the XAML markup.
            InitializeComponent();
        }
    }
}
