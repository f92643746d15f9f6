/*
 * Code-behind for a XAML-defined content view, compiled at build time; it only loads its markup.
 */
using CyveTix.App.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpringboardView : ContentView {
        public SpringboardView() {
            // Builds the controls declared in the XAML; without this call the view renders empty.
            InitializeComponent();
        }
    }
}
