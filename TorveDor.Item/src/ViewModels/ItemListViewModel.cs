/*
 * Shows a pageable, searchable list of inventory items, with a title bar whose search button
 * toggles a search overlay. Every load goes through GetData, which asks the item repository for
 * the recent or the search-filtered list (first page or next page) and appends a cell per item to
 * ItemList. A search started from the overlay stores its parameter, and later pages and refreshes
 * reuse it. Pending repository work is cancelled when the view disappears or loading is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Item.Controls.CellModels;
using TorveDor.Item.Models;
using TorveDor.Item.Repositories;
using CyveTix.App.Interfaces;
using Xamarin.Forms;

namespace TorveDor.Item.ViewModels
{
    public class ItemListViewModel : BaseViewModel, IItemListViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IItemRepository _itemRepository;
        private SearchParameter _searchParameter;

        private IconLabelButtonViewModel _searchButton;
        private SearchOverlayViewModel _searchOverlay;
        private TitlebarViewModel _titlebar;

        private bool _isRefreshing;
        private bool _isRetrievingNextPage;

        private ObservableCollection<ItemListCellModel> _itemList;

        public ItemListViewModel(INavigationService navigationService, IItemRepository itemRepository)
        {
            _navigationService = navigationService;
            _itemRepository = itemRepository;

            ItemList = new ObservableCollection<ItemListCellModel>();

            AnalyticsScreenName = "ItemList";

            // SearchCommand must be created before the search button below, because the button's
            // initializer reads it; creating it later would leave the button with a null command.
            TapCommand = new Command<ItemListCellModel>(HandleTapCommand);
            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            SearchCommand = new Command(HandleSearchCommand);

            SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Search), "")
            {
                Command = SearchCommand
            };

            Titlebar = new TitlebarViewModel(Translator.Translate("9889", "Items"));
            Titlebar.AddRightButton(SearchButton);

            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("43867", "Search items"), false, AnalyticsScreenName);
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            // The overlay gets the button's view, and the button's command toggles the overlay
            // through HandleSearchCommand.
            SearchOverlay.SetSearchButton(SearchButton.View);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // The overlay only gets the page here, once initialization has run, not in the
            // constructor.
            SearchOverlay.Page = _page;

            // No search parameter is set yet, so the first load shows the recent items.
            GetData();
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);

            // Stops repository requests that are still running once the list is no longer shown.
            _itemRepository.Cancel();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();

            _itemRepository.Cancel();
        }

        public IconLabelButtonViewModel SearchButton
        {
            get => _searchButton;
            set => SetProperty(ref _searchButton, value, nameof(SearchButton));
        }
        public SearchOverlayViewModel SearchOverlay
        {
            get => _searchOverlay;
            set => SetProperty(ref _searchOverlay, value, nameof(SearchOverlay));
        }

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set => SetProperty(ref _titlebar, value, nameof(Titlebar));
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value, nameof(IsRefreshing));
        }
        public bool IsRetrievingNextPage
        {
            get => _isRetrievingNextPage;
            set => SetProperty(ref _isRetrievingNextPage, value, nameof(IsRetrievingNextPage));
        }

        public ObservableCollection<ItemListCellModel> ItemList
        {
            get => _itemList;
            set => SetProperty(ref _itemList, value, nameof(ItemList));
        }

        public ICommand TapCommand { get; }
        public ICommand NextPageCommand { get; }
        public ICommand SearchCommand { get; }

        /// <summary>
        /// Set by GetData when a page comes back with fewer than 20 items, or when loading fails;
        /// HandleNextPageCommand checks it to stop paging.
        /// </summary>
        private bool _isEndOfList;

        public bool IsEndOfList
        {
            get => _isEndOfList;
            set => SetProperty(ref _isEndOfList, value, nameof(IsEndOfList));
        }

        private void HandleSearchCommand()
        {
            if (SearchOverlay != null)
            {
                SearchOverlay.ShowHide();

                // The overlay only takes focus when ShowHide has just made it visible.
                if (SearchOverlay.Visible)
                    SearchOverlay.SetFocus();
            }
        }

        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
        {
            // A reload is skipped only when no search was active and the new parameter is also
            // null. Two non-null parameters always trigger a reload, even if they hold the same
            // term.
            var same = _searchParameter == null && newSearchParameter == null;

            _searchParameter = newSearchParameter;

            if (!same)
                GetData(true);
        }

        private void HandleNextPageCommand()
        {
            if (!IsEndOfList)
                GetData(false, true);
        }

        public event EventHandler<EntityResult> EntityHandled;

        private async void HandleTapCommand(ItemListCellModel cell)
        {
            // The _itemTapped flag blocks a second navigation while one is still running.
            if (cell != null && !_itemTapped)
            {
                _itemTapped = true;
                Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");
                try
                {
                    await _navigationService.NavigateToEntity<String>("Item", cell.ItemCode);
                }
                catch { }

                _itemTapped = false;
            }
        }

        public ICommand RefreshCommand { get; }

        private void HandleRefreshCommand()
        {
            GetData(true);
        }

        private async void GetData(bool refreshing = false, bool isNext = false)
        {
            // Cleared at the start of every load, so a refresh or new search can page again after
            // an earlier load reached the end.
            IsEndOfList = false;

            try
            {
                if (refreshing)
                {
                    // Only a first-page load that is not a refresh shows the general loading
                    // indicator; a next-page load uses IsRetrievingNextPage instead.
                    IsRefreshing = true;
                }
                else if (!isNext)
                {
                    IsLoading = true;
                }


                List<InventoryItem> data = null;

                if (isNext)
                {
                    IsRetrievingNextPage = true;

                    if (_searchParameter != null)
                    {
                        data = await _itemRepository.GetNextItems(_searchParameter.SearchTerm);
                    }
                    else
                    {
                        data = await _itemRepository.GetRecentNextItems();
                    }

                    IsRetrievingNextPage = false;
                }
                else
                {
                    if (_searchParameter != null)
                    {
                        data = await _itemRepository.GetItems(_searchParameter.SearchTerm);
                    }
                    else
                    {
                        data = await _itemRepository.GetRecentItems();
                    }

                    // The list is only cleared once the new first page has arrived, so the old
                    // items stay visible while it loads. A next-page load appends instead of
                    // clearing.
                    ItemList.Clear();
                }


                if (data != null)
                {
                    // The page size is taken as 20. For example, 20 returned items leave paging
                    // open and 13 mark the end. A full last page lets one more request run, which
                    // returns fewer items and then ends paging.
                    IsEndOfList = data.Count < 20;

                    foreach (InventoryItem item in data)
                    {
                        ItemList.Add(new ItemListCellModel(item));
                    }
                }


            }
            catch (Exception ex)
            {
                // After a failure, paging is stopped until the next refresh or search resets the
                // flag.
                IsEndOfList = true;
                await Utilities.HandleException(ex);
            }

            // Runs after success and after failure, passing the item count and whether a search is
            // active.
            CheckNoDataFound(ItemList.Count, "", _searchParameter != null);

            SearchOverlay?.SetBusy(false);
            // All indicators are reset here whichever path ran, including the next-page flag if an
            // exception skipped its reset above.
            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
        }
    }
}
