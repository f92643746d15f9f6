/*
 * Popup page that hosts one swappable content view in a grid with a close icon; callers assign the
 * view and may fix the grid's size.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyveTix.App.Constants;
using CyveTix.App.Helpers;

namespace CyveTix.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FlyoutContainerView : PopupPage
	{
		public FlyoutContainerView()
		{
			InitializeComponent();

			CloseIcon.IconStream = SvgIconLoader.GetStream(CoreIcons.Cancel);
		}
		
		// PROPERTIES

		public ContentView CurrentView
		{
			// Write-only: each assignment replaces what the inner view shows.
			set => TheView.Content = value;
		}

		// METHODS

		public void SetSize(double width, double height)
		{
			// Passing -1 leaves that dimension alone, so SetSize(300, -1) fixes only the width.
			if (width != -1)
			{
				MainGrid.WidthRequest = MainGrid.MinimumWidthRequest = width;
			}

			if (height != -1)
			{
				MainGrid.HeightRequest = MainGrid.MinimumHeightRequest = height;
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}
	}
}
