/*
 * Shows the theme list, hands itself to its ThemeSettingsViewModel on each binding-context change,
 * and on Init lays the list out as a three-column vertical grid, falling back to a horizontal row
 * on failure.
 */
using System.Threading.Tasks;
using CyveTix.App.ViewModels.UserSettings;
using Xamarin.Forms;

namespace CyveTix.App.Views.UserSettings
{
    public partial class ThemeSettingsView : ContentView
    {
        public ThemeSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The context must be a ThemeSettingsViewModel, or the cast throws.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ((ThemeSettingsViewModel)BindingContext).PassView(this);
        }

        public async Task Init()
        {
            try
            {
                await Task.Delay(100);
                // The grid is assigned through the main thread because it changes a UI control.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    ThemeList.ItemsLayout
                        = new GridItemsLayout(3, ItemsLayoutOrientation.Vertical);
                });
            }
            catch
            {
                // This fallback is not dispatched to the main thread.
                ThemeList.ItemsLayout
                    = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
            }
        }
    }
}
