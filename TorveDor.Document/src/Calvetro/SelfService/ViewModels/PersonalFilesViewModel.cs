/*
 * Shows a flat, paged list of personal file documents, optionally filtered by a search term
 * entered in a search overlay. OnInitialized, refresh and search changes reload the first page,
 * and the next-page command appends further pages. All of them go through GetData, which picks its
 * repository call by whether a search parameter is held and whether a next page is wanted. Each
 * row is a DocumentListCellModel that receives this view model as its delegate, and its Tapped
 * event leads to document navigation, while AttachmentTapped opens the attachments flyout.
 * Indicator flags and IsEndOfList are set during a load and reset once it finishes.
 */
using System;
using Xamarin.Forms;
using CyveTix.App.Constants;
using TorveDor.Document.Controls.CellModels;
using TorveDor.Document.Models;
using System.Collections.Generic;
using CyveTix.App.Helpers;
using CyveTix.Exceptions;
using TorveDor.Document.ViewModels;
using CyveTix.App.Models;
using Calvetro.SelfService.Repositories;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace Calvetro.SelfService.ViewModels
{
    public class PersonalFilesViewModel : BaseViewModel, IPersonalFilesViewModel, IDocumentListCellDelegate
    {
        private readonly INavigationService _navigationService;
        private readonly IESSDocumentRepository _essDocumentRepository;
        /// <summary>
        /// The active search, where null means the unfiltered list. While it is set, both first and
        /// next pages are fetched with its SearchTerm, so paging stays within the search results.
        /// </summary>
        private SearchParameter _searchParameter = null;

        #region Bindable Properties
        /// <summary>
        /// Set when the last page had fewer than 20 items or a load failed. While it is set, the
        /// next-page command does nothing.
        /// </summary>
        private bool _isEndOfList;
        public bool IsEndOfList
        {
            get => _isEndOfList;
            set
            {
                if (_isEndOfList == value)
                {
                    return;
                }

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
                {
                    return;
                }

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
                {
                    return;
                }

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
                {
                    return;
                }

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
                {
                    return;
                }

                _searchOverlay = value;
                OnPropertyChanged();
            }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                {
                    return;
                }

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
                {
                    return;
                }

                _isRetrievingNextPage = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Constructor

        public PersonalFilesViewModel(INavigationService navigationService, IESSDocumentRepository essDocumentRepository)
        {
            _navigationService = navigationService;
            _essDocumentRepository = essDocumentRepository;

            Titlebar = new TitlebarViewModel(Translator.Translate("3220", "Personal Files"), Translator.Translate("36367", "Recently created"));

            //Page Properties
            AnalyticsScreenName = "PersonalFilesList";

            DocumentList = new ObservableCollection<DocumentListCellModel>();

            NextPageCommand = new Command(HandleNextPageCommand);

            RefreshCommand = new Command(HandleRefreshCommand);

            SearchCommand = new Command(HandleSearchCommand);

            // The search button's command toggles the overlay, and the overlay is given the
            // button's view through SetSearchButton.
            SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Search));
            SearchButton.Command = SearchCommand;

            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("40505", "Search Document"), false, AnalyticsScreenName);
            // Starting a search in the overlay raises SearchStarted, whose handler stores the new
            // parameter and reloads.
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay.SetSearchButton(SearchButton.View);
        }
        #endregion

        #region Overridden

        //Initialize
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Neither refreshing nor next page is set, so the first page loads with IsLoading
            // shown.
            GetData(false, false);
        }

        #endregion

        #region NextPageCommand

        public ICommand NextPageCommand { get; }

        private void HandleNextPageCommand()
        {
            // Nothing more is fetched once IsEndOfList is set. Otherwise the next page is appended
            // to DocumentList.
            if (IsEndOfList)
                return;

            GetData(false, true);
        }

        #endregion


        #region SearchCommand

        public ICommand SearchCommand { get; }

        private void HandleSearchCommand()
        {
            SearchOverlay?.ShowHide();
        }

        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
        {
            // A reload is skipped only when there was no search before and there is still none.
            // Clearing an active search (old set, new null) reloads the unfiltered list, and any
            // new parameter reloads the filtered one as a refresh.
            var searchNull = _searchParameter == null && newSearchParameter == null;

            _searchParameter = newSearchParameter;

            if ( !searchNull) 
                GetData(true, false);
        }
        #endregion

        #region RefreshCommand
        public ICommand RefreshCommand { get; }

        private void HandleRefreshCommand()
        {
            // Refresh reloads the first page of the current search, or of the unfiltered list, and
            // keeps _searchParameter as it is.
            GetData(true, false);
        }

        #endregion

        //Methods
        private async void GetData(bool refreshing, bool isNext)
        {
            // GetData is async void, so callers continue at its first await and see its outcome
            // only through the flags and DocumentList. Clearing end of list first lets a reload
            // resume paging.
            IsEndOfList = false;
            try
            {
                // When refreshing is true, the refresh indicator wins over isNext. Plain first
                // loads set IsLoading, and next pages set IsRetrievingNextPage below.
                if (refreshing)
                {
                    IsRefreshing = true;
                }
                else if (!isNext)
                {
                    IsLoading = true;
                }

                List<DocumentListItem> documentList = null;
                if (isNext)
                {
                    IsRetrievingNextPage = true;
                    if (_searchParameter != null)
                    {
                        documentList = await _essDocumentRepository.SearchNextPersonalFiles(_searchParameter.SearchTerm);
                    }
                    else
                    {
                        documentList = await _essDocumentRepository.GetNextPersonalFiles();
                    }
                    IsRetrievingNextPage = false;
                }
                else
                {
                    if (_searchParameter != null)
                    {
                        documentList = await _essDocumentRepository.SearchPersonalFiles(_searchParameter.SearchTerm);
                    }
                    else
                    {
                        documentList = await _essDocumentRepository.GetPersonalFiles();
                    }
                    // The list is cleared only after the first-page fetch returns. Current rows
                    // therefore stay visible during the await and remain in place if the fetch
                    // throws.
                    DocumentList.Clear();
                }

                if (documentList != null)
                {
                    // Fewer than 20 items marks the last page. For example, 7 documents set
                    // IsEndOfList to true, while 20 leave paging open.
                    IsEndOfList = documentList.Count < 20;
                    foreach (var item in documentList)
                    {
                        // Each cell gets this view model as its IDocumentListCellDelegate, and its
                        // Tapped event is routed to Cell_Tapped. Cells are appended, so a next
                        // page extends the list in place.
                        var cellModel = new DocumentListCellModel(item, this);
                        cellModel.Tapped += Cell_Tapped;
                        DocumentList.Add(cellModel);
                    }
                }
            }
            catch (CalvetroAuthenticationException exception)
            {
                await Utilities.HandleAuthenticationException(exception);
            }
            catch (Exception exception)
            {
                // A failed load sets end of list so that scrolling does not keep retrying. A
                // refresh or search change resets it.
                IsEndOfList = true;
                await Utilities.ShowErrorMessage(exception.Message);
            }

            // Also runs after either catch, counting whatever rows remain. After a failed first
            // load, the previous rows are still counted.
            CheckNoDataFound(DocumentList.Count);

            // The overlay's busy state and all indicators are cleared after every load, whichever
            // branch ran.
            SearchOverlay?.SetBusy(false);

            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
        }

        #region OnCellTapped
        private async void Cell_Tapped(object sender, EventArgs e)
        {
            if (sender is DocumentListCellModel cell)
            {
                // Taps on a cell that is busy with an action are ignored.
                if (cell.IsDoingAction)
                    return;

                _itemTapped = true;
                Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");
                try
                {
                    // Any exception from navigating to the document entity is caught and dropped,
                    // so the statement after the try block still runs.
                    await _navigationService.NavigateToEntity<Guid>("Document", cell.Id);
                }
                catch
                {
                }

                _itemTapped = false;
            }
        }

        /// <summary>
        /// Part of the cell delegate role: opens the attachments flyout for the given document id.
        /// </summary>
        public void AttachmentTapped(Guid id)
        {
            _navigationService.ShowFlyout<IDocumentAttachmentsViewModel>(id);
        }
        #endregion
    }
}
