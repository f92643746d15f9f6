/*
 * Code-behind for a card view built from compiled XAML; its constructor only loads the XAML
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Project.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectCardView : ContentView
    {


		public ProjectCardView ()
        {
            InitializeComponent();
        }
    }
}
