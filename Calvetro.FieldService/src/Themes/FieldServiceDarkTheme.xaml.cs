using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Themes
{
    public partial class FieldServiceDarkTheme
    {
        /// <summary>
        /// Builds the dark theme resources declared in the XAML, on top of the framework's dark
        /// theme, which this dictionary replaces when the app sets its theme.
        /// </summary>
        public FieldServiceDarkTheme()
        {
            InitializeComponent();
            foreach (var resource in new CyveTix.App.Themes.DarkTheme())
            {
                this[resource.Key] = resource.Value;
            }
        }
    }
}
