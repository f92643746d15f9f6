using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.Synergy.ViewModels;
using CyveTix.Synergy.Interfaces;
using TorveDor.Report.Helpers;
using Xamarin.Forms;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;

namespace TorveDor.Report.ViewModels
{    
    public class ReportCardViewModel : BaseCardViewModel, IReportCardViewModel
    {
        private readonly IReportsHelper _reportsHelper;

        private int _currentPage = 1;
        private int _totalPages;

        /// <inheritdoc />
        public WebViewerNavigationParameter Parameter { get; set; }
        /// <inheritdoc />
        public TitlebarViewModel Titlebar { get; set; }
        /// <inheritdoc />
        public WebViewSource Source { get; set; }
        /// <inheritdoc />
        public Stream LeftIcon => SvgIconLoader.GetStream(CoreIcons.ChevronLeft);
        /// <inheritdoc />
        public Stream RightIcon => SvgIconLoader.GetStream(CoreIcons.ChevronRight);

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportCardViewModel"/> class.
        /// </summary>
        public ReportCardViewModel(INavigationService navigationService, IReportsHelper reportsHelper, IApplicationInfo applicationInfo) : base(navigationService, applicationInfo)
        {
            _reportsHelper = reportsHelper;

            Titlebar = new TitlebarViewModel(string.Empty, "");

            NextCommand = new Command(HandleNext);
            PreviousCommand = new Command(HandlePrevious);
            NavigationVisible = true;
            PreviousEnabled = false;
            // Provisional state; OnInitialized recalculates it through CheckButtonsEnabled once
            // the page count is known.
            NextEnabled = true;
        }

        /// <summary>
        /// Handles the previous command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void HandlePrevious(object obj)
        {
            // The command itself does not check bounds; the lower limit of 1 is kept only because
            // CheckButtonsEnabled disables Previous on page 1.
            _currentPage--;
            Source = new UrlWebViewSource() { Url = ReplacePageUri(Parameter.Uri, _currentPage).OriginalString };
            CheckButtonsEnabled();
        }

        /// <summary>
        /// Handles the next command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void HandleNext(object obj)
        {
            // Next relies on NextEnabled being false at _totalPages, so _currentPage never passes
            // the count read from rco:Numpages.
            _currentPage++;
            Source = new UrlWebViewSource() { Url = ReplacePageUri(Parameter.Uri, _currentPage).OriginalString };
            CheckButtonsEnabled();
        }

        /// <summary>
        /// Called when [back button pressed].
        /// </summary>
        /// <returns></returns>
        public override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Gets the web view.
        /// </summary>
        /// <returns></returns>
        private AuthenticatedWebView GetWebView()
        {
            if (_page != null)
            {
                var theView = _page.FindByName<ContentView>("TheView");
                return theView?.Content?.FindByName<VisualElement>("browser") as AuthenticatedWebView;
            }

            return null;
        }

        /// <summary>
        /// Checks the state of the buttons for when it's first or last page of reports.
        /// </summary>
        private void CheckButtonsEnabled()
        {
            // Check if first page so back button doesn't work
            if (_currentPage > 1)
            {
                // Both buttons stay off while NavigationVisible is false, even if the page numbers
                // would allow them.
                PreviousEnabled = NavigationVisible;
            }
            else
            {
                PreviousEnabled = false;
            }

            // Check if last page so next button doesn't work
            if (_currentPage < _totalPages)
            {
                NextEnabled = NavigationVisible;
            }
            else
            {
                NextEnabled = false;
            }

            // Write current page in titlebar
            if (NavigationVisible)
            {
                // Shown as current/total, e.g. "2/5"; with paging hidden the subtitle is cleared.
                Titlebar.SetSubTitle($"{_currentPage}/{_totalPages}");
            }
            else
            {
                Titlebar.SetSubTitle(string.Empty);
            }
        }

        /// <inheritdoc />
        protected override void HandleMonitorTapCommandForTablet(CyveTix.App.Models.MonitorItem item)
        {
        }

        /// <inheritdoc />
        protected override Dictionary<string, object> GetParametersForMonitor(CyveTix.App.Models.MonitorItem item)
        {
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Replaces the parameter in the url.
        /// </summary>
        /// <param name="original">The original url.</param>
        /// <param name="newPage">The new page number.</param>
        /// <returns></returns>
        private Uri ReplacePageUri(Uri original, int newPage)
        {
            // A null Uri gives null, and the Previous/Next handlers then throw on .OriginalString.
            if (original == null)
            {
                return null;
            }

            var collection = HttpUtility.ParseQueryString(original.Query);

            // Only URLs that already carry rc:StartPage are rewritten; any other report URL is
            // returned unchanged, so paging reloads the same page.
            if (!string.IsNullOrWhiteSpace(collection.Get("rc:StartPage")))
            {
                // Every paged request sends IsUsedAsBrowser=false, whatever the original URL held.
                collection.Set("IsUsedAsBrowser", "false");
                collection.Set("rc:StartPage", newPage.ToString());

                // UriBuilder keeps scheme, host and path and swaps only the query, e.g.
                // rc:StartPage=2 becomes rc:StartPage=3 after Next.
                var builder = new UriBuilder(original)
                {
                    Query = collection.ToString(),
                };

                return builder.Uri;
            }

            return original;
        }

        #region Lifecycle

        /// <summary>
        /// Called when [initialized].
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            Titlebar.Title = Parameter.Title;

            // Cookies for this report URI are removed before Source is set, so the first load does
            // not reuse them.
            _reportsHelper.RemoveCookiesForURI(Parameter.Uri);

            // Retrieve the num pages from uri
            var collection = HttpUtility.ParseQueryString(Parameter.Uri.Query);
            // rco:Numpages is read from the query part of Parameter.Uri, the same part paging rewrites.
            var numPages = collection.Get("rco:Numpages");
            // Only a positive page count turns paging on; zero, a missing value or a negative
            // number hide the arrows. A non-numeric value makes int.Parse throw here.
            if (!string.IsNullOrEmpty(numPages) && int.Parse(numPages) > 0)
            {
                _totalPages = int.Parse(numPages);
                _currentPage = 1;
                NavigationVisible = true;
            }
            else
            {
                NavigationVisible = false;
            }

            // The first load uses the URI as given, without rewriting rc:StartPage to 1.
            Source = new UrlWebViewSource { Url = Parameter.Uri.AbsoluteUri };

            // Runs after NavigationVisible and _totalPages are set, so the initial button and
            // subtitle state matches the page count.
            CheckButtonsEnabled();
        }

        #endregion

        #region Properties

        public bool NavigationVisible { get; set; }

        public bool NextEnabled { get; set; }

        public bool PreviousEnabled { get; set; }

        public ICommand NextCommand { get; set; }

        public ICommand PreviousCommand { get; set; }

        #endregion
    }
}
