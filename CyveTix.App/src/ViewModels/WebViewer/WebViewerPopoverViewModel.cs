/*
 * Popup form of the web viewer. When Parameter receives a WebViewerNavigationParameter, it sets
 * the popup title only if ShowTitle is true and loads the URL, or the HTML when Uri is null, into
 * Source.
 */
using Xamarin.Forms;
using CyveTix.App.ViewModels.BaseClasses;

namespace CyveTix.App.ViewModels.WebViewer
{
    public class WebViewerPopoverViewModel : BasePopupViewModel, IWebViewerPopoverViewModel
    {
        private WebViewSource _source;

        public WebViewerPopoverViewModel()
        {
			AnalyticsScreenName = "WebViewer";
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

			IsLoading = false;
        }

        public object Parameter
		{
			set
			{
				// Any other object, including null, is ignored and leaves Source unchanged.
				if (value is WebViewerNavigationParameter parameter)
                {
                    if (parameter.ShowTitle)
                    {
                        SetTitle(parameter.Title);
                    }

					if (parameter.Uri != null)
					{
						Source = new UrlWebViewSource { Url = parameter.Uri.AbsoluteUri };
					}
					else
					{
						Source = new HtmlWebViewSource { Html = parameter.Html };
					}
				}
			}
		}

        public WebViewSource Source
        {
            get => _source;
	        set => SetProperty(ref _source, value);
        }
    }
}
