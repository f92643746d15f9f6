/*
 * Code-behind for a list cell whose layout lives in XAML, compiled at build time.
 */
using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestStepView : BaseViewCell
    {
        public RequestStepView()
        {
            // Creates the controls declared in the XAML; they stay unset until this runs.
            InitializeComponent();
        }
    }
}
