/*
 * Renders the PushOptions layout's items through a template loader that is handed this view as its
 * parent value.
 */
using CyveTix.Synergy.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeveloperSettingsView : ContentView
    {
        public DeveloperSettingsView()
        {
            InitializeComponent();
            // Runs after InitializeComponent so PushOptions exists, and each template use creates
            // a new loader that holds this view.
            BindableLayout.SetItemTemplate(PushOptions, new DataTemplate(() => new PushOptionsTemplateLoader { parentValues = new object[] { this } }.LoadDataTemplate()));
        }

        private sealed partial class PushOptionsTemplateLoader
        {
            internal object[] parentValues;
        }
    }
}
