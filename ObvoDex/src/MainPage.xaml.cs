/*
 * Code-behind for a Xamarin.Forms content page whose layout comes from XAML.
 */
using Xamarin.Forms;

namespace ObvoDex
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            // Loads the XAML markup; named controls are unset before this call.
            InitializeComponent();
        }
    }
}
