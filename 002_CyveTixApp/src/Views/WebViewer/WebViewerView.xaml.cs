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
	public partial class WebViewerView : ContentView
	{			
		/// <summary>
		/// Binds Titlebar, Source and IsLoading from a caller-assigned binding context; children
		/// exist only after InitializeComponent.
		/// </summary>
		public WebViewerView ()
		{
				InitializeComponent();
		}
	}
}
