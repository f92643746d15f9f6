/*
 * Backs a web page screen that has a button leading elsewhere. Assigning Parameter copies the
 * title, button text and target view model type, and turns either the Uri or the HTML into the
 * WebView source. The navigate command then hands the stored type to the navigation service with a
 * null parameter. The navigation service is the only dependency; everything else arrives through
 * Parameter.
 */
using System;
using Xamarin.Forms;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;

namespace CyveTix.App.ViewModels.WebViewer
{
    public class NavigationWebViewerViewModel : BaseViewModel, INavigationWebViewerViewModel
    {
        private readonly INavigationService _navigationService;
        private TitlebarViewModel _titlebar;
        private WebViewSource _source;
        private string _navigationButtonText;
        private Type _navigationViewModel;

        public NavigationWebViewerViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // The title bar starts with an empty title, which Parameter fills in later.
            Titlebar = new TitlebarViewModel("", true, false);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            IsLoading = false;
        }

        /// <summary>
        /// Write-only; a null value is ignored and leaves all earlier state in place.
        /// </summary>
        public NavigationWebViewerNavigationParameter Parameter
        {
			set
			{
				if (value != null)
				{
					Titlebar.Title = value.Title;
					NavigationButtonText = value.NavigationButtonText;
					NavigationViewModel = value.NavigationViewModel;

					// Uri takes precedence, so any HTML is ignored when both are set; AbsoluteUri
					// throws for a relative Uri.
					if (value.Uri != null)
					{
						Source = new UrlWebViewSource { Url = value.Uri.AbsoluteUri };
					}
					else
					{
						Source = new HtmlWebViewSource { Html = value.Html };
					}
				}
			}
        }

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
	        set => SetProperty(ref _titlebar, value);
        }

        public WebViewSource Source
        {
            get => _source;
	        set => SetProperty(ref _source, value);
        }

        public string NavigationButtonText
        {
            get => _navigationButtonText;
	        set => SetProperty(ref _navigationButtonText, value);
        }

        public Type NavigationViewModel
        {
            get => _navigationViewModel;
	        set => SetProperty(ref _navigationViewModel, value);
        }

        /// <summary>
        /// A new Command is created each time the binding reads this property.
        /// </summary>
        public System.Windows.Input.ICommand NavigateCommand => new Command(OnNavigateCommand);

        private async void OnNavigateCommand()
        {
            // Navigates to whatever type Parameter last stored, passing no navigation parameter.
            await _navigationService.NavigateTo(NavigationViewModel, null);
        }
    }
}
