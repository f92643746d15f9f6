/*
 * Code-behind for a compiled XAML view that hands itself to an InboxViewModel binding context, so
 * the view model can reach its ModePanel grid.
 */
using Xamarin.Forms;

using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.ViewModels;
using Xamarin.Forms.Xaml;
using CyveTix.App;
using System.Linq;
using TorveDor.Request.Constants;

namespace TorveDor.Request.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InboxView : ContentView
    {
        //to access modePanel in inboxViewModel for close modePanel leftmenu 
        public Grid GetModePanel()
        {
            return ModePanel;
        }

        public InboxView()
		{
			// Builds the XAML tree and assigns named elements such as ModePanel, which
			// GetModePanel returns.
			InitializeComponent();

		}

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A null or non-InboxViewModel context is ignored, and a previously assigned View is
            // not cleared.
            var vm = this.BindingContext as InboxViewModel;

            if (vm != null)
            {
                //to access from VM
                vm.View = this;
            }

        }
    }
}
