/*
 * Shows the documents of one opportunity in pages from ICRMDocumentsRepository, either all of them
 * or those matching a term typed into a search overlay. The search button toggles the overlay, and
 * its SearchStarted event stores the term in _searchParameter. GetData reads that field to choose
 * between the plain and the search repository calls, both for the first page and for the later
 * pages requested by NextPageCommand. Each fetched item becomes a DocumentListCellModel whose
 * Tapped event and delegate lead back to this view model, and DocumentList is replaced as a whole
 * after each fetch.
 */
using CyveTix.App.Constants;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using TorveDor.Opportunity.Models;
using TorveDor.Opportunity.Repositories;
using TorveDor.Document.Controls.CellModels;
using TorveDor.Document.Models;
using TorveDor.Document.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Opportunity.ViewModels
{
    public class OpportunityDocumentListViewModel : BaseViewModel, IOpportunityDocumentListViewModel, IDocumentListCellDelegate
    {
        private readonly INavigationService _navigationService;
        private readonly ICRMDocumentsRepository _documentRepository;
        /// <summary>
        /// Null means no search is active; only the overlay's SearchStarted handler changes it, and
        /// GetData reads it on every fetch, including next pages.
        /// </summary>
        private SearchParameter _searchParameter = null;

        private IconLabelButtonViewModel searchButton;
        private SearchOverlayViewModel searchOverlay;
        private TitlebarViewModel titlebar;
        private bool reserveSpaceForTitleBar;
        private OpportunityDocumentsMonitorItem documentParameter;
        private bool isRefreshing;
        private bool isRetrievingNextPage;
        private bool isEndOfList;
        private ObservableCollection<DocumentListCellModel> documentList;

        public OpportunityDocumentListViewModel(
            INavigationService navigationService,
            ICRMDocumentsRepository documentRepository)
        {
            _navigationService = navigationService;
            _documentRepository = documentRepository;

            DocumentList = new ObservableCollection<DocumentListCellModel>();

            AnalyticsScreenName = "DocumentList";

            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            SearchCommand = new Command(HandleSearchCommand);

            // SearchCommand is assigned just above, so the button gets a non-null command; the
            // button's view is then handed to the overlay below.
            SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Search), "", false, false, false, false, false) { Command = SearchCommand };

            // AnalyticsScreenName is set earlier in the constructor because it is passed to the
            // overlay here.
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("40505", "Search Documents"), false, AnalyticsScreenName);
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay.SetSearchButton((View)SearchButton.View);

            Titlebar = new TitlebarViewModel(Translator.Translate("8550", "Documents"), "");
        }

        public IconLabelButtonViewModel SearchButton
        {
            get
            {
                return searchButton;
            }
            set
            {
                if (Equals(searchButton, value))
                {
                    return;
                }
                searchButton = value;
                OnPropertyChanged();
            }
        }

        public SearchOverlayViewModel SearchOverlay
        {
            get
            {
                return searchOverlay;
            }
            set
            {
                if (Equals(searchOverlay, value))
                {
                    return;
                }
                searchOverlay = value;
                OnPropertyChanged();
            }
        }

        public TitlebarViewModel Titlebar
        {
            get
            {
                return titlebar;
            }
            set
            {
                if (Equals(titlebar, value))
                {
                    return;
                }
                titlebar = value;
                OnPropertyChanged();
            }
        }

        public bool ReserveSpaceForTitleBar
        {
            get
            {
                return reserveSpaceForTitleBar;
            }
            set
            {
                if (reserveSpaceForTitleBar == value)
                {
                    return;
                }
                reserveSpaceForTitleBar = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Must be set before OnInitialized: GetData reads Parameter.OpportunityId without a null
        /// check, so a missing parameter ends in the general catch with an error message.
        /// </summary>
        public OpportunityDocumentsMonitorItem Parameter
        {
            get
            {
                return documentParameter;
            }
            set
            {
                if (Equals(documentParameter, value))
                {
                    return;
                }
                documentParameter = value;
                OnPropertyChanged();
            }
        }

        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }
            set
            {
                if (isRefreshing == value)
                {
                    return;
                }
                isRefreshing = value;
                OnPropertyChanged();
            }
        }

        public bool IsRetrievingNextPage
        {
            get
            {
                return isRetrievingNextPage;
            }
            set
            {
                if (isRetrievingNextPage == value)
                {
                    return;
                }
                isRetrievingNextPage = value;
                OnPropertyChanged();
            }
        }

        public bool IsEndOfList
        {
            get
            {
                return isEndOfList;
            }
            set
            {
                if (isEndOfList == value)
                {
                    return;
                }
                isEndOfList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// GetData assigns a new collection after each successful fetch, so views must bind to this
        /// property rather than keep the first instance.
        /// </summary>
        public ObservableCollection<DocumentListCellModel> DocumentList
        {
            get
            {
                return documentList;
            }
            set
            {
                if (Equals(DocumentList, value))
                {
                    return;
                }
                documentList = value;
                OnPropertyChanged();
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            ReserveSpaceForTitleBar = true;

            // Not awaited, so the subtitle below is set while the first fetch is still in
            // progress.
            GetData(false, false);

            Titlebar?.SetSubTitle(Parameter?.OpportunityDescription);
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();

            // Cancels the repository's pending request when the user abandons loading.
            _documentRepository.Cancel();
        }

        public ICommand SearchCommand { get; }

        private void HandleSearchCommand()
        {
            // The same command opens and closes the overlay.
            SearchOverlay?.ShowHide();
        }

        public ICommand NextPageCommand { get; }

        private void HandleNextPageCommand()
        {
            // Once a short batch has marked the end, for example a last page of 13 items, further
            // scroll requests make no repository call.
            if (IsEndOfList)
            {
                return;
            }

            GetData(false, true);
        }

        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
        {
            // True only when no search was active and the overlay reports no search either, e.g.
            // clearing an empty box, which needs no reload. Clearing an active term or entering
            // any term reloads.
            var newSearch = _searchParameter == null && newSearchParameter == null;

            _searchParameter = newSearchParameter;

            if (!newSearch)
            {
                // The reload uses the refreshing path, so the first page of the new result set
                // replaces the list.
                GetData(true, false);
            }
        }

        public ICommand RefreshCommand { get; }

        private void HandleRefreshCommand()
        {
            GetData(true, false);
        }

        private async void CellOnTapped(object sender, EventArgs eventArgs)
        {
            var cell = sender as DocumentListCellModel;

            if (cell != null && !_itemTapped)
            {
                // A cell busy with its own action ignores taps, so navigation does not start
                // mid-action.
                if (cell.IsDoingAction)
                {
                    return;
                }

                // Blocks repeated taps until the awaited navigation returns; errors are swallowed
                // so the flag is always reset below.
                _itemTapped = true;

                Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");
                
                try
                {
                    await _navigationService.NavigateToEntity("Document", cell.Id);
                }
                catch
                {
                    // ignored
                }

                _itemTapped = false;
            }
        }

        public void AttachmentTapped(Guid id)
        {
            // The IDocumentListCellDelegate member; each cell model receives this view model as
            // its delegate in GetData. It opens the document's attachments in a flyout keyed by
            // the id.
            _navigationService.ShowFlyout<IDocumentAttachmentsViewModel>(id);
        }

        private async void GetData(bool refreshing, bool isNext)
        {
            // Reset so a stale end state does not stop paging; the batch size sets it again below.
            IsEndOfList = false;

            // A pull-to-refresh shows IsRefreshing, a first load shows IsLoading, and a next-page
            // fetch shows neither here but sets IsRetrievingNextPage inside the try.
            if (refreshing)
            {
                IsRefreshing = true;
            }
            else
            {
                if (!isNext)
                {
                    IsLoading = true;
                }
            }

            try
            {
                List<DocumentListItem> data;
                if (isNext)
                {
                    Analytics.SendEvent(AnalyticsScreenName, "GetNextPage");

                    IsRetrievingNextPage = true;

                    // A next page continues the active search, if any, so the pages appended to a
                    // filtered list stay filtered.
                    if (_searchParameter != null)
                    {
                        data = await _documentRepository.SearchNextOpportunityDocumentsAsync(_searchParameter.SearchTerm, Parameter.OpportunityId);
                    }
                    else
                    {
                        data = await _documentRepository.GetNextOpportunityDocumentsAsync(Parameter.OpportunityId);
                    }

                    IsRetrievingNextPage = false;
                }
                else
                {
                    if (_searchParameter != null)
                    {
                        data = await _documentRepository.SearchOpportunityDocumentsAsync(_searchParameter.SearchTerm, Parameter.OpportunityId);
                    }
                    else
                    {
                        data = await _documentRepository.GetOpportunityDocumentsAsync(Parameter.OpportunityId);
                    }

                    // Cleared only after the await, so the old rows stay on screen during the
                    // fetch and remain if it throws.
                    DocumentList.Clear();
                }

                if (data != null)
                {
                    // Fewer than 20 items mark the last page: 20 returned keeps paging possible,
                    // while 7 returned stops it.
                    IsEndOfList = data.Count < 20;

                    // Starts from the current rows, which are empty after a first-page Clear and
                    // hold the earlier pages on a next-page fetch, so new cells are appended after
                    // them.
                    var replenishedList = new List<DocumentListCellModel>(DocumentList);

                    foreach (var doc in data)
                    {
                        var viewModel = new DocumentListCellModel(doc, this);
                        // Tap handling for each new cell is wired here; CellOnTapped receives the
                        // cell as sender.
                        viewModel.Tapped += CellOnTapped;
                        replenishedList.Add(viewModel);
                    }

                    // Swapping in a new collection raises one property change for the whole list
                    // instead of one collection change per added cell.
                    DocumentList = new ObservableCollection<DocumentListCellModel>(replenishedList);
                }
            }
            catch (CalvetroAuthenticationException authEx)
            {
                await Utilities.HandleAuthenticationException(authEx);
            }
            catch (Exception ex)
            {
                await Utilities.ShowErrorMessage(ex.Message);
            }

            // Runs after success and after either caught failure, with the rows the list then
            // holds.
            CheckNoDataFound(DocumentList.Count, "");

            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
            // The overlay's busy state is cleared along with the list indicators once a fetch has
            // finished or failed.
            SearchOverlay?.SetBusy(false);
        }
    }
}
