using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Themes
{
    public partial class FieldServiceDarkTheme
    {
        /// <summary>
        /// Builds the dark theme resources declared in the XAML.
        /// </summary>
        public FieldServiceDarkTheme()
        {
            InitializeComponent();
        }
    }
}
