/*
 * Code-behind for a Xamarin.Forms view whose layout is defined in compiled XAML.
 */
namespace TorveDor.Project.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectListView : ContentView
    {
        public ProjectListView()
        {
            // Builds the elements declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
