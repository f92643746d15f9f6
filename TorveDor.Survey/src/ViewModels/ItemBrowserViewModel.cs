/*
 * Backs a popup that lists items from the survey repository as code and description cells, with
 * search, pull-to-refresh and paging. GetData is the one loading path. With an active search
 * parameter it asks the repository to search. Otherwise it fetches pages into a cached item list,
 * which SetCachedData can preseed and which is handed back to the question callback.
 * Initialization, refresh, next page and search start all lead into GetData, which resets the busy
 * flags when it finishes. A tap turns the cell back into an Item and raises ResultTapped, while
 * cancelling or disappearing cancels repository work and drops the callback.
 */
using CyveTix;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using TorveDor.Survey.Controls.Cells.CellModels;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Survey.ViewModels
{
    public class ItemBrowserViewModel : BasePopupViewModel, IItemBrowserViewModel
    {
        private readonly ISurveyRepository _surveyRepository;
        public event EventHandler<Item> ResultTapped;
        /// <summary>
        /// Cached items shown when no search is active; null means nothing is loaded yet, so
        /// GetData fetches the first page, and paging appends to it in place.
        /// </summary>
        private IEnumerable<Item> _allItems;
        /// <summary>
        /// Receives the cache after each successful unsearched fetch; it is set to null on cancel
        /// or disappearance, so later loads no longer reach it.
        /// </summary>
        private IQuestionViewModel _itemQuestionCallBack;

        public ItemBrowserViewModel(ISurveyRepository surveyRepository)
        {
            _surveyRepository = surveyRepository;
            AnalyticsScreenName = "SurveyItemBrowser";

            ItemList = new ObservableCollection<BrowserCellModel>();

            TapCommand = new Command<BrowserCellModel>(HandleTapCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            NextPageCommand = new Command(HandleNextPage);
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), false, AnalyticsScreenName, false);
            // A search start with a null parameter sends the list back to the cached unsearched
            // items.
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;

            SearchOverlay?.SetInMonitorTab(true);
            SearchOverlay.SetBusy(false);
            TitlebarHasShadow = false;
        }

        private SearchOverlayViewModel searchOverlay;

        public SearchOverlayViewModel SearchOverlay
        {
            get => searchOverlay;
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


        /// <summary>
        /// Runs a fresh search on the code and keeps only an calvetro, case-sensitive code match.
        /// Returns null when nothing matches or the search returns null.
        /// </summary>
        public async Task<Item> FindItem(string itemCode)
        {
            // Unlike GetData, this passes no assortment and never asks for a next page.
            var allResults = await _surveyRepository.SearchItems(itemCode, null, false);

            // When several items share the code, the first one returned wins.
            return allResults?.FirstOrDefault(i => i.Code.Equals(itemCode));
        }

        private bool isRefreshing;

        public bool IsRefreshing
        {
            get => isRefreshing;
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
        private ObservableCollection<BrowserCellModel> itemList;

        public ObservableCollection<BrowserCellModel> ItemList
        {
            get => itemList;
            set
            {
                if (Equals(itemList, value))
                {
                    return;
                }

                itemList = value;
                OnPropertyChanged();
            }
        }

        public ICommand TapCommand { get; }
        public ICommand NextPageCommand { get; }

        private SearchParameter _searchParameter;
        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
        {
            // Only two null parameters in a row count as unchanged, so null then null skips the
            // reload, but "abc" then "abc" reloads.
            var sameAsBeforeParameter = _searchParameter == null && newSearchParameter == null;

            _searchParameter = newSearchParameter;

            if (sameAsBeforeParameter)
            {
                return;
            }

            GetData(true);
        }

        private async void GetData(bool refreshing, bool isNext = false)
        {
            try
            {
                // A refresh shows the pull-to-refresh indicator, a first load shows the loading
                // overlay, and a next-page load shows neither.
                if (refreshing)
                {
                    IsRefreshing = true;
                }
                else
                {
                    IsLoadingOverlayVisible = !isNext;
                }

                IEnumerable<Item> result;
                // An active search bypasses the cache and shows the repository result directly,
                // leaving IsEndOfList untouched.
                if (_searchParameter != null)
                {
                    result = await _surveyRepository.SearchItems(_searchParameter.SearchTerm, Assortment, isNext);
                }
                else
                {
                    // The cache is reused unless nothing is cached yet or a next page is wanted,
                    // so data preseeded by SetCachedData is shown without a fetch.
                    if (_allItems == null || isNext)
                    {
                        var list = await _surveyRepository.GetItems(Assortment, isNext);
                        if (list != null)
                        {
                            // A page of fewer than 20 items counts as the last one, so a full page
                            // of exactly 20 keeps paging open.
                            IsEndOfList = list.Count < 20;
                            if (isNext)
                            {
                                (_allItems as List<Item>).AddRange(list);
                            }
                            else
                            {
                                _allItems = list;
                            }

                            _itemQuestionCallBack?.CacheItems(_allItems);
                        }
                        else
                        {
                            // A null page ends paging but keeps the cached items as they were.
                            IsEndOfList = true;
                        }
                    }
                    result = _allItems;
                }

                if (result != null)
                {
                    var list = new List<BrowserCellModel>();
                    foreach (var item in result)
                    {
                        list.Add(new BrowserCellModel(item.Code, item.Description));
                    }

                    // A new collection replaces ItemList rather than being edited, so one property
                    // change rebinds the list; after paging, cells for every cached item are
                    // rebuilt.
                    ItemList = new ObservableCollection<BrowserCellModel>(list);
                }
            }
            catch (CalvetroAuthenticationException ex)
            {
                // Authentication failures get their own handler and other exceptions the general
                // one; after either, the state below is reset.
                await CyveTix.App.Helpers.Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await CyveTix.App.Helpers.Utilities.HandleException(ex);
            }

            // Counts whatever ItemList holds, so after a failed load the earlier cells still
            // decide the no-data state.
            CheckNoDataFound(ItemList.Count);

            // These resets follow every path, search and cached ones included, so each trigger
            // leaves the popup idle and the search overlay not busy.
            IsRetrievingNextPage = false;
            IsLoadingOverlayVisible = false;
            IsRefreshing = false;
            SearchOverlay?.SetBusy(false);
        }

        private void HandleNextPage(object obj)
        {
            // Loads the next page without an overlay; during a search the repository is asked for
            // the next search page instead.
            GetData(false, true);
        }

        private string assortment;

        public string Assortment
        {
            get => assortment;
            set
            {
                // Ordinal comparison, so assortments differing only in case still count as a
                // change.
                if (string.Equals(assortment, value, StringComparison.Ordinal))
                {
                    return;
                }

                assortment = value;
                OnPropertyChanged();
            }
        }

        private bool isRetrievingNextPage;

        public bool IsRetrievingNextPage
        {
            get => isRetrievingNextPage;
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

        private bool isLoadingOverlayVisible;

        public bool IsLoadingOverlayVisible
        {
            get => isLoadingOverlayVisible;
            set
            {
                if (isLoadingOverlayVisible == value)
                {
                    return;
                }

                isLoadingOverlayVisible = value;
                OnPropertyChanged();
            }
        }

        private bool isEndOfList;

        public bool IsEndOfList
        {
            get => isEndOfList;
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

        protected override void OnInitialized()
        {
            base.OnInitialized();
            SetTitle(Translator.Translate("0", "Item"));

            // The first load uses data from SetCachedData if present, otherwise fetches page one
            // with the overlay shown.
            GetData(false);
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();

            // Nulling the callback keeps a load that finishes after cancellation from caching
            // items into the question.
            _surveyRepository.Cancel();
            _itemQuestionCallBack = null;
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);

            // Same as cancellation: pending repository work stops and the question no longer
            // receives cache updates.
            _surveyRepository.Cancel();
            _itemQuestionCallBack = null;
        }

        private void HandleRefreshCommand()
        {
            GetData(true);
        }
        private void HandleTapCommand(BrowserCellModel cell)
        {
            // The analytics event is sent even when the tapped cell is null.
            CyveTix.Helpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

            if (cell != null)
            {
                // The Item is rebuilt from the cell's code and description alone, so listeners get
                // no other fields of the listed item.
                var item = new Item
                {
                    Description = cell.BrowserDescription,
                    Code = cell.BrowserCode
                };

                ResultTapped?.Invoke(this, item);
            }
        }

        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Called before the popup initializes, the data becomes the first list shown without a
        /// fetch, and the callback then receives the cache after later fetches.
        /// </summary>
        public void SetCachedData(IEnumerable<Item> data, IQuestionViewModel callback)
        {
            _allItems = data;
            _itemQuestionCallBack = callback;
        }
    }
}
