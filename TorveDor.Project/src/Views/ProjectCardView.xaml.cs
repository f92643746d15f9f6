/*
 * Loads the card's XAML, then gives its Monitor layout an item template whose items each receive
 * this card.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Project.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectCardView : ContentView
    {
        public ProjectCardView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates Monitor.
            BindableLayout.SetItemTemplate(Monitor, new DataTemplate(() => new MonitorTemplate { parentValues = new object[] { this } }.LoadDataTemplate()));
        }

        private sealed partial class MonitorTemplate
        {
            internal object[] parentValues;
        }
    }
}
