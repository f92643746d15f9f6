using CyveTix.App;

using CyveTix.App.Views.Common;
using CyveTix.App.Components.Utilities;
using CyveTix.App.Components.Services;
using CyveTix.App.Views.DocumentApproval;
using CyveTix.App.Views.MasterDetail;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Shell.Services.FirstPartyAccountService;
using CyveTix.App.Components.ViewModels;
using CyveTix.App.Shell.Services.Authentication;

namespace CyveTix.App.Views.WebViewer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationWebViewerView : ContentView
	{
		/// <summary>
		/// Expects a binding context supplying Titlebar, Source, IsLoading, NavigationButtonText
		/// and NavigateCommand, assigned by the caller.
		/// </summary>
		public NavigationWebViewerView ()
		{
			// Child controls exist only after this call.
			InitializeComponent();
		}
	}
}
