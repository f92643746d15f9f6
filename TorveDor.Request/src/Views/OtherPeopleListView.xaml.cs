/*
 * Code-behind for a XAML-defined Xamarin.Forms content view whose constructor only builds the
 * compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyveTix.App.Helpers;

namespace TorveDor.Request.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OtherPeopleListView : ContentView
    {
        public OtherPeopleListView()
        {
            // Builds the child controls declared in the paired XAML; without it the view stays
            // empty.
            this.InitializeComponent();
        }
    }
}
