/*
 * Code-behind for a XAML content view; construction just loads the markup and creates its
 * elements.
 */
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Calvetro.FieldService.Views
{
    public partial class HourTypeBrowserView : ContentView
    {
        public HourTypeBrowserView()
        {
            InitializeComponent();
        }
    }
}
