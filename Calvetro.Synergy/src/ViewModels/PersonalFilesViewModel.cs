/*
 * Backs a paged, searchable list of the user's personal documents. It loads items from the
 * documents repository into an observable collection of cell models and exposes commands for
 * refresh, next page and toggling a search overlay. Every load goes through GetData, which picks a
 * plain or search query depending on whether a search parameter is set. GetData either replaces
 * the list (first load, refresh, new search) or appends to it (next page), setting the shared busy
 * flags and IsEndOfList at the start and clearing them at the end. Tapping a cell navigates to
 * that document, and the cell's attachment callback opens an attachments flyout.
 */
using CyveTix.App;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Events;
using CyveTix.Exceptions;
using TorveDor.Document.Controls.CellModels;
using TorveDor.Document.Models;
using TorveDor.Document.ViewModels;
using Calvetro.Synergy.Repositories;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Calvetro.Synergy.ViewModels
{
    /// <summary>
    /// Also acts as the delegate passed into every cell model it creates, so cells report
    /// attachment taps back to AttachmentTapped.
    /// </summary>
    public class PersonalFilesViewModel : BaseViewModel, IPersonalFilesViewModel, IDocumentListCellDelegate
    {
        private readonly INavigationService _navigationService;
        private readonly ISynergyDocumentsRepository _documentRepository;
        

        public PersonalFilesViewModel(INavigationService navigationService, ISynergyDocumentsRepository documentRepository)
        {
            _navigationService = navigationService;
            _documentRepository = documentRepository;
            // Set before the search overlay is built below, because the overlay receives this
            // name.
            AnalyticsScreenName = "PersonalFilesList";

            // Created once here; GetData clears and refills this same instance rather than
            // assigning a new one.
            DocumentList = new ObservableCollection<DocumentListCellModel>();
            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            SearchCommand = new Command(HandleSearchCommand);

            SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(Constants.CoreIcons.Search), "") { Command = SearchCommand };
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("40505", "Search Document"), false, AnalyticsScreenName);
            // Subscribed so that starting a search in the overlay reloads the list with the new
            // parameter.
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay.SetSearchButton(SearchButton.View);

            Titlebar = new TitlebarViewModel(Translator.Translate("3220", "Personal Files"), false, true);
            Titlebar.AddRightButton(SearchButton);
        }

        #region IPersonalFilesViewModel
        private bool _isEndOfList;
        public bool IsEndOfList
        {
            get => _isEndOfList;
            set
            {
                if (_isEndOfList == value)
                    return;
                _isEndOfList = value;
                OnPropertyChanged();
            }
        }

        private TitlebarViewModel _titlebar;
        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value))
                    return;
                _titlebar = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<DocumentListCellModel> _documentList;
        public ObservableCollection<DocumentListCellModel> DocumentList
        {
            get => _documentList;
            set
            {
                if (Equals(DocumentList, value))
                    return;
                _documentList = value;
                OnPropertyChanged();
            }
        }

        private IconLabelButtonViewModel _searchButton;
        public IconLabelButtonViewModel SearchButton
        {
            get => _searchButton;
            set
            {
                if (Equals(_searchButton, value))
                    return;
                _searchButton = value;
                OnPropertyChanged();
            }
        }

        private SearchOverlayViewModel _searchOverlay;
        public SearchOverlayViewModel SearchOverlay
        {
            get => _searchOverlay;
            set
            {
                if (Equals(_searchOverlay, value))
                    return;
                _searchOverlay = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null means no search is active, and GetData then uses the unfiltered repository calls
        /// instead of the search ones.
        /// </summary>
        private CyveTix.App.Models.SearchParameter _searchParameter;

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                    return;
                _isRefreshing = value;
                OnPropertyChanged();
            }
        }

        private bool _isRetrievingNextPage;
        public bool IsRetrievingNextPage
        {
            get => _isRetrievingNextPage;
            set
            {
                if (_isRetrievingNextPage == value)
                    return;
                _isRetrievingNextPage = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Overrides
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // First load: neither refreshing nor isNext, so it shows the general loading state and
            // replaces the list.
            GetData();
        }
        #endregion

        #region Commands
        public ICommand NextPageCommand { get; }

        public ICommand SearchCommand { get; }
        private void HandleSearchCommand()
        {
            SearchOverlay?.ShowHide();
        }

        private void HandleSearchOverlaySearchStarted(object sender, Core.App.Models.SearchParameter newSearchParameter)
        {
            // Counts as unchanged only when both the old and the new parameter are null; any other
            // combination, including two non-null parameters, triggers a fresh load.
            var isSame = _searchParameter == null && newSearchParameter == null;
            _searchParameter = newSearchParameter;

            if (!isSame)
                GetData(refreshing: true);
        }

        private void HandleNextPageCommand()
        {
            // Skips the request while a next-page fetch is running or once the last batch has been
            // seen, so scrolling cannot start overlapping fetches.
            if (!IsEndOfList && !IsRetrievingNextPage)
                GetData(isNext: true);
        }

        public ICommand RefreshCommand { get; }

        private void HandleRefreshCommand()
        {
            GetData(refreshing: true);
        }
        #endregion

        #region Private methods
        private async void GetData(bool refreshing = false, bool isNext = false)
        {
            // Reset first so an earlier error or short batch does not keep blocking next-page
            // requests; only a short batch or the general catch below sets it back to true.
            IsEndOfList = false;

            try
            {
                // A refresh uses the pull-to-refresh indicator, a first load uses IsLoading, and a
                // next-page fetch uses IsRetrievingNextPage, set below.
                if (refreshing)
                    IsRefreshing = true;
                else if (!isNext)
                    IsLoading = true;

                System.Collections.Generic.List<DocumentListItem> results = null;

                if (isNext)
                {
                    IsRetrievingNextPage = true;
                    if (_searchParameter != null)
                        results = await _documentRepository.SearchNextPersonalFiles(_searchParameter.SearchTerm);
                    else
                        results = await _documentRepository.GetNextPersonalFiles();
                    IsRetrievingNextPage = false;
                }
                else
                {
                    if (_searchParameter != null)
                        results = await _documentRepository.SearchPersonalFiles(_searchParameter.SearchTerm);
                    else 
                        results = await _documentRepository.GetPersonalFiles();

                    // Cleared only after the new results arrive, so the old items stay on screen
                    // while the request is pending.
                    DocumentList.Clear();
                }

                if (results != null)
                {
                    // A batch of fewer than 20 items is taken as the last one: 20 results leave
                    // paging open, while 19 close it.
                    IsEndOfList = results.Count < 20;
                    
                    foreach (DocumentListItem item in results)
                    {
                        // Passing this as the delegate routes the cell's attachment taps to
                        // AttachmentTapped.
                        DocumentListCellModel cellModel = new DocumentListCellModel(item, this, Core.Helpers.SortingOption.DescendingTitle);
                        cellModel.Tapped += Cell_Tapped;

                        DocumentList.Add(cellModel);
                    }
                }
            }
            catch (CalvetroAuthenticationException ex)
            {
                // Authentication failures go to the shared handler and, unlike other errors, leave
                // IsEndOfList false.
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                // Marks the end of the list so the next-page command stops requesting more after
                // an error.
                IsEndOfList = true;
                await Utilities.ShowErrorMessage(ex.Message);
            }

            // These steps run after success and after either caught error, so every busy flag is
            // cleared and the overlay is released whichever path was taken.
            CheckNoDataFound(DocumentList.Count, "");
            SearchOverlay?.SetBusy(false);
            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
        }
        #endregion

        #region Cell
        private async void Cell_Tapped(object sender, EventArgs e)
        {
            // Ignores taps from a cell that is busy with an action.
            if (sender is DocumentListCellModel document && !document.IsDoingAction)
            {
                _itemTapped = true;

                Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");

                // Exceptions from navigation are discarded by the empty catch, so the flag reset
                // afterwards still runs.
                try
                {
                    await _navigationService.NavigateToEntity("Document", document.Id);
                }
                catch {  }

                _itemTapped = false;
            }
        }
        #endregion

        #region IDocumentListCellDelegate
        /// <summary>
        /// Called by cells through the delegate interface; opens the attachments flyout for the
        /// document with this id.
        /// </summary>
        public void AttachmentTapped(Guid id)
        {
            _navigationService.ShowFlyout<IDocumentAttachmentsViewModel>(id);
        }
        #endregion
    }

    /// <summary>
    /// Contract the view binds to, adding the list, paging flag, title bar and the three commands
    /// to the search overlay contract it extends.
    /// </summary>
    public interface IPersonalFilesViewModel : ISearchOverlayViewModel
    {
        bool IsEndOfList { get; set; }

        ICommand NextPageCommand { get; }
        ICommand RefreshCommand { get; }
        ICommand SearchCommand { get; }

        TitlebarViewModel Titlebar { get; set; }
        ObservableCollection<DocumentListCellModel> DocumentList { get; set; }
    }
}
