/*
 * Code-behind for a Xamarin.Forms content view whose layout is built from its XAML.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls.Views
{
    public partial class RatingView : ContentView
    {
        public RatingView()
        {
            this.InitializeComponent();
        }
    }
}
