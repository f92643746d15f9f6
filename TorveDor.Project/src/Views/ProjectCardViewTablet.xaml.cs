/*
 * Tablet card view that loads its compiled XAML, then gives the Monitor layout its item template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Project.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectCardViewTablet : ContentView
    {
		public ProjectCardViewTablet ()
        {
            InitializeComponent();
            // Must come after InitializeComponent, which loads the XAML that sets Monitor and
            // MonitorTemplate.
            BindableLayout.SetItemTemplate(Monitor, MonitorTemplate);
        }
    }
}
