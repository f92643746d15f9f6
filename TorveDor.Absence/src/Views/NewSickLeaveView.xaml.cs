/*
 * Code-behind for a XAML-compiled content view whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Absence.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSickLeaveView : ContentView
    {
        public NewSickLeaveView()
        {
            InitializeComponent();
        }
    }
}
