/*
 * Resource dictionary filled from its XAML, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlueTheme : ResourceDictionary
    {
        public BlueTheme()
        {
            // Without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
