/*
 * Only loads this view's XAML layout, compiled at build time, and adds no behaviour of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSocialPostSelectReceiversView : ContentView
    {
        public NewSocialPostSelectReceiversView()
        {
            InitializeComponent();
        }
    }
}
