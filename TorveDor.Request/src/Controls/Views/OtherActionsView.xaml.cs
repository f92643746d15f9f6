/*
 * Code-behind for a Xamarin.Forms view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyveTix.App.Controls;

namespace TorveDor.Request.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OtherActionsView : ContentView
	{
		#region Constructor

		public OtherActionsView()
		{
            // Builds the XAML-declared child elements; before this call the view has no content.
            InitializeComponent();
        }

        #endregion
    }
}
