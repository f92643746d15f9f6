/*
 * Code-behind for a Xamarin.Forms content view built from its compiled XAML, with no logic of its
 * own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.UserSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensesView : ContentView
    {
        /// <summary>
        /// Calling InitializeComponent loads the elements declared in the XAML.
        /// </summary>
        public LicensesView() => InitializeComponent();
    }
}
