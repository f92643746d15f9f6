using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Themes
{
    public partial class FieldServiceLightTheme
    {
        /// <summary>
        /// Builds the light theme resources declared in the XAML, on top of the framework's light
        /// theme, which this dictionary replaces when the app sets its theme.
        /// </summary>
        public FieldServiceLightTheme()
        {
            InitializeComponent();
            foreach (var resource in new CyveTix.App.Themes.LightTheme())
            {
                this[resource.Key] = resource.Value;
            }
        }
    }
}
