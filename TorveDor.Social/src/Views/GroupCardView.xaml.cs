/*
 * Code-behind for a content view whose layout comes from its paired XAML, compiled at build time.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupCardView : ContentView
    {
        public GroupCardView()
        {
            // Builds the elements declared in XAML; any named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
