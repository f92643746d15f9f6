using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Project.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectCardView : ContentView
    {
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private StackLayout Monitor;

        public ProjectCardView()
        {
            InitializeComponent();
        }
    }
}
