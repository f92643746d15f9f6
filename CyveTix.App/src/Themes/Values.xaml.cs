/*
 * Resource dictionary whose entries come from compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Values : ResourceDictionary
    {
        public Values()
        {
            // Fills the dictionary from its markup when constructed.
            InitializeComponent();
        }
    }
}
