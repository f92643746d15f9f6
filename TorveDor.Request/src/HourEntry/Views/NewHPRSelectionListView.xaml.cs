/*
 * Xamarin.Forms content view with no logic beyond loading its paired XAML layout.
 */
using Xamarin.Forms;

namespace TorveDor.Request.HourEntry.Views
{
    public partial class NewHPRSelectionListView : ContentView
    {
        public NewHPRSelectionListView()
        {
            InitializeComponent();
        }
    }
}
