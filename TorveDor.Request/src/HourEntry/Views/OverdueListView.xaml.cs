/*
 * Content view that only loads the layout declared in its XAML.
 */
using Xamarin.Forms;

namespace TorveDor.Request.HourEntry.Views
{
    public partial class OverdueListView : ContentView
    {
        public OverdueListView()
        {
            InitializeComponent();
        }
    }
}
