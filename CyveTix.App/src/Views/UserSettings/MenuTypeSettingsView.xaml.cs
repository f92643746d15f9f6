/*
 * Hands itself to its view model through PassView whenever the binding context changes; Init later
 * waits 100 ms, then sets TypeList to a four-column vertical grid on the main thread.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.UserSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuTypeSettingsView : ContentView
    {
        public MenuTypeSettingsView()
        {
            InitializeComponent();
        }
     
        /// <summary>
        /// The cast throws if the binding context is null or another type.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ((ViewModels.UserSettings.MenuTypeSettingsViewModel)BindingContext).PassView(this);
        }

        public async Task Init()
        {
            try
            {
                await Task.Delay(100);
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    TypeList.ItemsLayout = new GridItemsLayout(4, ItemsLayoutOrientation.Vertical);
                });
            }
            catch
            {
                // Any exception falls back to a horizontal linear layout.
                TypeList.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
            }
        }
    }
}
