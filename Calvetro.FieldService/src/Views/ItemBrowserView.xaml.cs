/*
 * Content view whose constructor only builds its child elements from the matching XAML markup.
 */
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Calvetro.FieldService.Views
{
    public partial class ItemBrowserView : ContentView
    {
        public ItemBrowserView()
        {
            InitializeComponent();
        }
    }
}
