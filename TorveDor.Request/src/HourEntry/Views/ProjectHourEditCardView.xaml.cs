/*
 * Xamarin.Forms view whose constructor does nothing but load its XAML-declared layout.
 */
using Xamarin.Forms;

namespace TorveDor.Request.HourEntry.Views
{
    public partial class ProjectHourEditCardView : ContentView
    {
        public ProjectHourEditCardView()
        {
            InitializeComponent();
        }
    }
}
