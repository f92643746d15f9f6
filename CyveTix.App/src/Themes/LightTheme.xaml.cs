/*
 * Resource dictionary backed by compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            // Loads the markup's entries into this dictionary.
            InitializeComponent();
        }
    }
}
