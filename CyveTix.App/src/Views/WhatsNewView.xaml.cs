/*
 * A XAML-compiled content view whose code-behind only loads its markup.
 */
using System.Dynamic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WhatsNewView : ContentView
    {

        #region Constructors

        public WhatsNewView()
        {
            // Builds the controls declared in the paired XAML, so named elements stay null until
            // this runs.
            InitializeComponent();
        }

        #endregion
    }
}
