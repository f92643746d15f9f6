/*
 * Code-behind for a content view whose XAML is compiled at build time.
 */
using CyveTix.App.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumericRangeInputView : ContentView
    {
        public NumericRangeInputView()
        {
            // Builds the child elements declared in the XAML.
            InitializeComponent();
        }
    }
}
