using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Themes
{
    public partial class FieldServiceLightTheme
    {
        /// <summary>
        /// Builds the light theme resources declared in the XAML.
        /// </summary>
        public FieldServiceLightTheme()
        {
            InitializeComponent();
        }
    }
}
