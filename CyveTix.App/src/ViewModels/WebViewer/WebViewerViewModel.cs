/*
 * Full-page web viewer plus the parameter type used to open it. Setting Parameter with a
 * WebViewerNavigationParameter shows the title only when ShowTitle is true and fills Source from
 * the Uri, falling back to the HTML when Uri is null. Objects of any other type are ignored.
 */
using System;
using Xamarin.Forms;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;

namespace CyveTix.App.ViewModels.WebViewer
{
	public class WebViewerViewModel : BaseViewModel, IWebViewerViewModel
    {
        private TitlebarViewModel _titlebar;
        private WebViewSource _source;

        public WebViewerViewModel()
        {
	        // The title starts empty, so a parameter with ShowTitle false leaves the title bar
	        // blank.
	        Titlebar = new TitlebarViewModel("", true, false);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

			IsLoading = false;
        }

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set => SetProperty(ref _titlebar, value);
        }

        public object Parameter
		{
			set
			{
				if (value is WebViewerNavigationParameter parameter)
                {
                    if (parameter.ShowTitle)
                    {
                        // Titlebar is created in the constructor, so it is never null at this
                        // point.
                        Titlebar.Title = parameter.Title;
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

	/// <summary>
	/// Carries either an HTML string or a Uri, plus a title, to the web viewer view models; they
	/// check Uri first.
	/// </summary>
	public class WebViewerNavigationParameter
	{
		/// <summary>
		/// HTML pages always show their title.
		/// </summary>
		public WebViewerNavigationParameter(string html, string title)
		{
			Html = html;
			Title = title;
			ShowTitle = true;
		}

		/// <summary>
		/// URL pages hide the title unless the caller passes showTitle true.
		/// </summary>
		public WebViewerNavigationParameter(Uri uri, string title, bool showTitle = false)
		{
			Uri = uri;
			Title = title;
			ShowTitle = showTitle;
		}

		public string Title { get; }
		public string Html { get; set; }
		public bool ShowTitle { get; set; }
		public Uri Uri { get; }
	}
}
