/*
 * Code-behind for a XAML-defined content view that adds no behaviour beyond loading its markup.
 */
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Calvetro.FieldService.Views
{
    public partial class GenericBrowserView : ContentView
    {
        public GenericBrowserView()
        {
            InitializeComponent();
        }
    }
}
