/*
 * Code-behind for a XAML content view that only loads its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Absence.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewTimeOffView : ContentView
    {
        public NewTimeOffView()
        {
            // Creates the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
