/*
 * Code-behind for a ContentView whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestPushSettingsView : ContentView
    {
        /// <summary>
        /// InitializeComponent builds the elements declared in the matching XAML.
        /// </summary>
        public RequestPushSettingsView() => InitializeComponent();
    }
}
