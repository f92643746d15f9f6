/*
 * Drives a paged, searchable list of notes. Notes are fetched from the notes repository, wrapped
 * in cell models and published as a replacement collection for the view to bind to. A load starts
 * on initialization, on pull-to-refresh, on a new overlay search, on a next-page request, and
 * whenever the note edit screen sends the refresh message. Tapping a cell opens the note editor
 * with that cell's id, the add button opens it without an id, and leaving the view or cancelling
 * the load cancels the repository's pending requests.
 */
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using TorveDor.Document.Controls.CellModels;
using TorveDor.Document.Models;
using TorveDor.Document.Repositories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Document.ViewModels
{
    public class NotesListViewModel : BaseViewModel, INotesListViewModel, IDocumentListCellDelegate
    {
        private readonly INavigationService _navigationService;
        private readonly INotesRepository _notesRepository;

        private RoundButtonViewModel _addButton;
        private IconLabelButtonViewModel _searchButton;
        private SearchOverlayViewModel _searchOverlay;
        private TitlebarViewModel _titlebar;
        /// <summary>
        /// Null when no search is active; its SearchTerm goes into every fetch, so paging stays
        /// within the current search.
        /// </summary>
        private SearchParameter _searchParameter;
        private bool _isRefreshing;
        private bool _isRetrievingNextPage;
        /// <summary>
        /// Set when the last page held fewer than 20 items; it blocks next-page requests until a
        /// first-page load resets it.
        /// </summary>
        private bool _isEndOfList;
        private ObservableCollection<DocumentListCellModel> _documentList;

        public NotesListViewModel(INavigationService navigationService, INotesRepository notesRepository)
        {
            this._navigationService = navigationService;
            this._notesRepository = notesRepository;

            DocumentList = new ObservableCollection<DocumentListCellModel>();

            AnalyticsScreenName = "NotesList";

            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            SearchCommand = new Command(HandleSearchCommand);
            AddCommand = new Command(HandleAddCommand);

            //titlebar and buttons
            SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Search), "", false, false, false, false)
            {
                Command = SearchCommand
            };

            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("43711", "Search Notes"), false, AnalyticsScreenName);
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay.SetSearchButton(SearchButton.View);

            AddButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus), true)
            {
                Command = AddCommand
            };

            Titlebar = new TitlebarViewModel(Translator.Translate("19582", "Notes"), false, true);
            Titlebar.AddRightButton(SearchButton);

            //subscribe to updates from note edit vm.
            MessagingCenter.Subscribe<NoteEditViewModel>(this, "NotesRefresh", sender =>
            {
                // Passing false reloads the first page with the loading indicator instead of the
                // refresh spinner.
                GetData(false);
            });

        }

        #region =====     INotesListViewModel     =====

        protected override void OnInitialized()
        {
            base.OnInitialized();
            GetData(false);
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            _notesRepository.Cancel();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _notesRepository.Cancel();
        }

        #endregion

        #region =====     PROPERTIES     =====

        public RoundButtonViewModel AddButton
        {
            get => _addButton;
            set => SetProperty(ref _addButton, value);
        }

        public IconLabelButtonViewModel SearchButton
        {
            get => _searchButton;
            set => SetProperty(ref _searchButton, value);
        }

        public SearchOverlayViewModel SearchOverlay
        {
            get => _searchOverlay;
            set => SetProperty(ref _searchOverlay, value);
        }

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set => SetProperty(ref _titlebar, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public bool IsRetrievingNextPage
        {
            get => _isRetrievingNextPage;
            set => SetProperty(ref _isRetrievingNextPage, value);
        }

        public bool IsEndOfList
        {
            get => _isEndOfList;
            set => SetProperty(ref _isEndOfList, value);
        }

        public ObservableCollection<DocumentListCellModel> DocumentList
        {
            get => _documentList;
            set => SetProperty(ref _documentList, value);
        }

        #endregion

        #region =====     COMMANDS     =====

        #region =====     AddCommand     =====

        public ICommand AddCommand { get; }

        private async void HandleAddCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AddTapped");
            await _navigationService.NavigateTo(typeof(INoteEditViewModel));
        }

        #endregion

        #region =====     NextPageCommand     =====

        public ICommand NextPageCommand { get; }
        private void HandleNextPageCommand()
        {
            // One guard stops paging once the end is reached, the other stops a second request
            // while a page fetch is still running.
            if (!IsEndOfList && !IsRetrievingNextPage)
            {
                GetData(false, true);
            }
        }

        #endregion

        #region =====     SearchCommand     =====

        public ICommand SearchCommand { get; }

        private void HandleSearchCommand()
        {
            SearchOverlay?.ShowHide(false);
        }

        protected void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
        {
            //check for empty search
            bool searchCleared = _searchParameter == null && newSearchParameter == null;

            _searchParameter = newSearchParameter;

            if (!searchCleared)
            {
                HandleRefreshCommand();
            }
        }

        #endregion

        #region =====     RefreshCommand     =====

        public ICommand RefreshCommand { get; }
        private void HandleRefreshCommand()
        {
            // Uses the default refreshing=true, so the refresh spinner shows and the first page is
            // fetched again.
            GetData();
        }

        #endregion

        #endregion

        #region =====     METHODS     =====

        /// <summary>
        /// refreshing selects the refresh spinner; otherwise isNext chooses between appending the
        /// next page and a full first-page load with the loading indicator. For example,
        /// GetData(false, true) keeps the existing cells and adds the next page, while GetData()
        /// clears the list and refills it.
        /// </summary>
        private async void GetData(bool refreshing = true, bool isNext = false)
        {
            if (refreshing)
            {
                IsRefreshing = true;
            }
            else if (!isNext)
            {
                IsLoading = true;
            }

            try
            {
                List<DocumentListItem> serverData;

                //get data
                if (isNext)
                {
                    AnalyticsCore.SendEvent(AnalyticsScreenName, "GetNextPage");

                    IsRetrievingNextPage = true;
                    serverData = await _notesRepository.GetNotes(true, _searchParameter?.SearchTerm);
                    IsRetrievingNextPage = false;
                }
                else
                {
                    // The old cells are cleared only after the fetch returns, so they stay visible
                    // while it runs and remain in place if it throws.
                    IsEndOfList = false;
                    serverData = await _notesRepository.GetNotes(false, _searchParameter?.SearchTerm);
                    DocumentList.Clear();
                }

                if (serverData != null)
                {
                    // A page shorter than 20 items, such as 12, marks the end; a full page of 20
                    // leaves paging open, and the next fetch then returns a short or empty page.
                    IsEndOfList = serverData.Count < 20;
                    //build cell models out of data
                    List<DocumentListCellModel> dataList = new List<DocumentListCellModel>(DocumentList);
                    foreach (DocumentListItem item in serverData)
                    {
                        DocumentListCellModel dataListCellModel = new DocumentListCellModel(item, this);
                        dataListCellModel.Tapped += CellOnTapped;
                        dataListCellModel.SubjectLineBreakMode = LineBreakMode.TailTruncation;
                        dataList.Add(dataListCellModel);
                    }

                    //final modifications
                    DocumentList = new ObservableCollection<DocumentListCellModel>(dataList);
                }
            }
            catch (CalvetroAuthenticationException ex)
            {
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // Runs after both success and failure, so the empty state matches whatever the list
            // holds after this load.
            CheckNoDataFound(DocumentList.Count, "");

            // All busy flags are cleared here whichever path ran, including the search overlay's
            // busy state.
            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
            SearchOverlay?.SetBusy(false);
        }

        private async void CellOnTapped(object sender, EventArgs eventArgs)
        {
            DocumentListCellModel cell = sender as DocumentListCellModel;

            // _itemTapped blocks a second navigation from any cell while one is in progress, and
            // IsDoingAction does the same for this cell; both are reset only after the navigation
            // call returns.
            if (cell != null && !_itemTapped)
            {
                if (cell.IsDoingAction)
                {
                    return;
                }

                cell.IsDoingAction = true;
                _itemTapped = true;

                AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

                await _navigationService.NavigateTo(typeof(INoteEditViewModel), cell.Id);

                cell.IsDoingAction = false;
                _itemTapped = false;
            }
        }

        /// <summary>
        /// Called by a cell through the delegate interface; it opens the attachments flyout for the
        /// given id without the tap guard used for cells.
        /// </summary>
        public void AttachmentTapped(Guid id)
        {
            _navigationService.ShowFlyout<IDocumentAttachmentsViewModel>(id);
        }

        #endregion

    }
}
