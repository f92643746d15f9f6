using System;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.Views;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// The search bar above a list. It opens from a title bar button (or stays open), and raises
    /// SearchStarted with the term and whether to search all items or only the user's own. The
    /// list clears the busy state with SetBusy(false) once its results are in.
    /// </summary>
    public class SearchOverlayViewModel : BaseUserControl<SearchOverlayView>
    {
        private readonly bool _showMyAllOptions;
        private string _analyticsScreenName;
        private bool _isPermanent;
        private bool _hasSearched;

        public event EventHandler<SearchParameter> SearchStarted;

        public SearchOverlayViewModel(string title, bool showMyAll = false, string analyticsScreenName = null, bool showCancel = true)
        {
            Title = title;
            _showMyAllOptions = showMyAll;
            _analyticsScreenName = analyticsScreenName;
            ShowCancel = showCancel;

            SearchCommand = new Command(() => Search());
            EnterCommand = new Command(() => Search());
            SearchAllCommand = new Command(() => StartSearch(SearchOption.SearchAll));
            SearchMyCommand = new Command(() => StartSearch(SearchOption.SearchMy));
            TextChangedCommand = new Command(HandleTextChanged);
            CancelCommand = new Command(HandleCancel);
        }

        public string Title { get; set; }

        public string SearchText { get; set; }

        public bool Visible { get; set; }

        public bool IgnoreTaps => !Visible;

        public bool IsBusy { get; set; }

        public double IsBusyOpacity => IsBusy ? 0.5 : 1;

        public double ControlHeight { get; set; } = -1;

        public bool ShowTopSeparator { get; set; } = true;

        public bool ShowCancel { get; set; }

        public bool ShowMyAll { get; set; }

        public bool SearchWhileTypeing { get; set; }

        public bool IsInMonitorTab { get; private set; }

        public Page Page { get; set; }

        public View SearchButton { get; private set; }

        public System.IO.Stream SearchIcon => SvgIconLoader.GetStream(CoreIcons.Search);

        public System.IO.Stream CancelIcon => SvgIconLoader.GetStream(CoreIcons.Cancel);

        public System.IO.Stream SearchAllIcon => SvgIconLoader.GetStream(CoreIcons.Search);

        public System.IO.Stream SearchMyIcon => SvgIconLoader.GetStream(CoreIcons.Role);

        /// <summary>
        /// The labels of the two ways to search; a screen whose second way means something else
        /// (exact match, search in the content) sets its own.
        /// </summary>
        public string SearchAllLabel { get; set; } = Translator.TranslateToDo("Search all");

        public string SearchMyLabel { get; set; } = Translator.TranslateToDo("Search mine");

        public ICommand SearchCommand { get; }

        public ICommand EnterCommand { get; }

        public ICommand SearchAllCommand { get; }

        public ICommand SearchMyCommand { get; }

        public ICommand TextChangedCommand { get; }

        public ICommand CancelCommand { get; set; }

        public void SetAnalyticsScreenName(string analyticsScreenName)
        {
            _analyticsScreenName = analyticsScreenName;
        }

        public void SetBusy(bool busy)
        {
            IsBusy = busy;
        }

        /// <summary>
        /// The title bar button that opens the search.
        /// </summary>
        public void SetSearchButton(View searchButton)
        {
            SearchButton = searchButton;
        }

        public void SetInMonitorTab(bool inMonitorTab)
        {
            IsInMonitorTab = inMonitorTab;
            ShowTopSeparator = !inMonitorTab;
        }

        /// <summary>
        /// Keeps the search bar open; cancelling only clears the term.
        /// </summary>
        public void ShowPermanent()
        {
            _isPermanent = true;
            Show(false);
        }

        public void ShowHide(bool animate = true)
        {
            if (Visible)
            {
                Hide(animate);
            }
            else
            {
                Show(animate);
            }
        }

        public void Show(bool animate = true)
        {
            Visible = true;
            if (SearchButton != null)
            {
                SearchButton.IsVisible = false;
            }
            SetFocus();
        }

        public void Hide(bool animate = true, bool forceHide = false)
        {
            if (_isPermanent && !forceHide)
            {
                return;
            }

            Visible = false;
            ShowMyAll = false;
            if (SearchButton != null)
            {
                SearchButton.IsVisible = true;
            }
        }

        public void SetFocus()
        {
            _baseContentView?.FindByName<Entry>("SearchBox")?.Focus();
        }

        /// <summary>
        /// With the all/mine choice, entering a term shows the choice; otherwise it searches all.
        /// </summary>
        private void Search()
        {
            if (_showMyAllOptions && !string.IsNullOrWhiteSpace(SearchText))
            {
                ShowMyAll = true;
                return;
            }

            StartSearch(SearchOption.SearchAll);
        }

        private void StartSearch(SearchOption option)
        {
            ShowMyAll = false;
            _hasSearched = true;
            IsBusy = true;
            AnalyticsCore.SendEvent(_analyticsScreenName, option == SearchOption.SearchMy ? "SearchMy" : "SearchAll");
            SearchStarted?.Invoke(this, new SearchParameter { SearchTerm = SearchText?.Trim() ?? string.Empty, Option = option });
        }

        private void HandleTextChanged()
        {
            if (SearchWhileTypeing || (string.IsNullOrEmpty(SearchText) && _hasSearched))
            {
                StartSearch(SearchOption.SearchAll);
            }
        }

        /// <summary>
        /// Clears the term; a list that was searched is shown unfiltered again.
        /// </summary>
        private void HandleCancel()
        {
            AnalyticsCore.SendEvent(_analyticsScreenName, "SearchCancelled");
            var hadSearched = _hasSearched;
            _hasSearched = false;
            SearchText = string.Empty;
            if (hadSearched)
            {
                StartSearch(SearchOption.SearchAll);
                _hasSearched = false;
            }
            Hide();
        }
    }
}
