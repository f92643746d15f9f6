/*
 * Code-behind for a Xamarin.Forms view whose content comes entirely from its XAML.
 */
using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
    public partial class SynchronizeDataView : ContentView
    {
        #region Constructors

        public SynchronizeDataView()
        {
            // Builds the children declared in XAML; without this call the view shows nothing.
            InitializeComponent();
        }

        #endregion
    }
}
