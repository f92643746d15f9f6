/*
 * Code-behind for a ContentView with a build-time compiled XAML layout and no added logic.
 */
using CyveTix.App.Controls.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumericInputPickerView : ContentView
    {
        public NumericInputPickerView()
        {
            // This must run first so that fields named in the XAML are assigned.
            InitializeComponent();
        }
    }
}
