/*
 * A resource dictionary filled from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContrastLightTheme : ResourceDictionary
    {
        public ContrastLightTheme()
        {
            // Loads the XAML resources; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
