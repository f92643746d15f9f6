/*
 * Code-behind for a Xamarin.Forms content view whose XAML markup is compiled at build time.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemBrowserView : ContentView
    {
        public ItemBrowserView()
        {
            // Builds the XAML-defined children; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
