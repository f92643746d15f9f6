/*
 * Code-behind whose constructor only loads the view's XAML-declared layout through
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.HourEntry.Views
{
    public partial class AddCapacityView : ContentView
    {
        public AddCapacityView()
        {
            InitializeComponent();
        }
    }
}
