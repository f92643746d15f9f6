/*
 * Code-behind of a round button view; GetIcon hands out the icon element declared in its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoundButtonView : ContentView
    {
        public RoundButtonView()
        {
            InitializeComponent();
        }

        public View GetIcon()
        {
            return Icon;
        }
    }
}
