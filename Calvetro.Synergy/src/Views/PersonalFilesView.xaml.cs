/*
 * Code-behind for a compiled XAML content view; construction only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalFilesView : ContentView
    {
        public PersonalFilesView()
        {
            // Builds the XAML-declared elements; named fields stay null until this runs.
            InitializeComponent();
        }
    }
}
