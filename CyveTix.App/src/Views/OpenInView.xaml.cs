/*
 * Code-behind for a content view whose constructor only loads its XAML-declared layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    public partial class OpenInView : ContentView
    {
        public OpenInView() => InitializeComponent();
    }
}
