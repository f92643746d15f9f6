/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using CyveTix;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;
using CyveTix.App.Constants;
using CyveTix.App.ViewModels;

namespace Calvetro.SelfService.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalFilesView : ContentView
    {
        public PersonalFilesView()
        {
            // Builds the controls declared in the XAML; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
