/*
 * Code-behind for a XAML content view whose constructor only builds its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Absence.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeOffListView : ContentView {
        public TimeOffListView() {
            InitializeComponent();
        }
    }
}
