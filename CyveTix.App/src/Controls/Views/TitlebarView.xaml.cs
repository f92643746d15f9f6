/*
 * Code-behind for a compiled XAML content view that only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitlebarView : ContentView
    {
        public TitlebarView()
        {
            // Creates the elements declared in the view's XAML.
            InitializeComponent();
        }
    }
}
