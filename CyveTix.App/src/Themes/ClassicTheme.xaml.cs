/*
 * Resource dictionary backed by compiled XAML; constructing it loads the paired markup's
 * resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClassicTheme : ResourceDictionary
    {
        public ClassicTheme()
        {
            // Without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
