/*
 * Code-behind for a Xamarin.Forms content view whose constructor only loads its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.HourEntry.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DurationPickerView : ContentView
    {
        public DurationPickerView()
        {
            InitializeComponent();
        }
    }
}
