/*
 * Shows a paged list of material items for the division and warehouse in Parameter, with search by
 * description or item code and an online search option when working locally. The constructor wires
 * up the overlay, the commands and the segment bar, and restores the last used search tab from
 * settings. OnInitialized reads the local-mode setting, decides whether the online button shows
 * and starts the first load. GetData serves every load: it picks browse or search from the overlay
 * text, picks first or next page from IsRetrievingNextPage, and fills Items. Tapping an item
 * raises ItemSelected with its MaterialItem and closes the popup.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.Exceptions;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Constants;
using Xamarin.Forms;
using Calvetro.FieldService.Repositories;
using CyveTix.DataSources.Interfaces;
using Xamarin.Essentials;
using CyveTix.Helpers;

namespace Calvetro.FieldService.ViewModels
{
    public class ItemBrowserViewModel : BaseFieldServicePopupViewModel, IItemBrowserViewModel
    {
        #region Private fields
        IMasterDataRepository _repository;
        private readonly ISettings _settings;
        /// <summary>
        /// Read from the FieldServiceLocal setting in OnInitialized and false until then. It
        /// decides both OnlineVisible and whether a list can have further pages.
        /// </summary>
        bool _online;

        #endregion

        public ItemBrowserViewModel(IMasterDataRepository repository, ISettings settings) : base(settings)
        {
            _settings = settings;
            _repository = repository;
            AnalyticsScreenName = "ItemBrowser";

            SetTitle(Translator.Translate("8702", "Items"));

            NextPageCommand = new Command(HandleNextPageCommand);
            TapCommand = new Command<ItemBrowserCellModel>(HandleTapCommand);
            CancelCommand = new Command(HandleCancelCommand);
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), false, AnalyticsScreenName);
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay.CancelCommand = CancelCommand;
            SearchOverlay.ShowTopSeparator = false;
            Items = new ObservableCollection<ItemBrowserCellModel>();
            OnlineCommand = new Command(HandleOnlineCommand);

            Segments = new SegmentedBarViewModel();

            Segments.AddSegment((int)ItemSearchType.Description,
                                Translator.Translate("4243", "Description"));
            Segments.AddSegment((int)ItemSearchType.Code,
                                Translator.Translate("1102", "Item Code"));
            Segments.SelectionChanged += Segments_SelectionChanged;

            // The tab stored by Segments_SelectionChanged is read back here, so the browser
            // reopens on the last tab used, or on Description when none is stored. With no search
            // text yet, a SelectionChanged raised by this selection starts no load.
            var savedSearchTab  = _settings.GetIntValue("ItemBrowserSearchTab", (int)ItemSearchType.Description);
            Segments.SelectSegment(savedSearchTab);
        }

        private void Segments_SelectionChanged(object sender, int e)
        {
            // Stored on every change, so the next browser instance starts on this tab. A load
            // follows only when there is search text, and GetData then reads the new tab from
            // Segments itself.
            _settings.SetIntValue("ItemBrowserSearchTab", e);
            if (!string.IsNullOrWhiteSpace(SearchOverlay.SearchText))
            {
                IsLoading = true;
                GetData();
            }
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            // Runs each time the view appears, not only the first time.
            SearchOverlay?.ShowPermanent();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            HandleReachability();
            _online = !_settings.GetBoolValue("FieldServiceLocal");
            // HandleReachability ran above while _online still had its default value of false, so
            // OnlineVisible is computed again now that _online has been read. Example:
            // FieldServiceLocal true with internet access shows the button, and FieldServiceLocal
            // false or no internet hides it.
            OnlineVisible = !_online && Connectivity.NetworkAccess == NetworkAccess.Internet;
            GetData();
        }

        protected override void HandleReachability()
        {
            base.HandleReachability();
            // Keeps the online button in step with connectivity, so it shows only while working
            // locally with internet access.
            OnlineVisible = !_online && Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        #region Public properties

        /// <summary>
        /// GetData reads Division, WarehouseCode and WarehouseDescription from this value without a
        /// null check, so it must be set before OnInitialized. ItemBrowserParameter does not
        /// override Equals, so the setter compares references.
        /// </summary>
        private ItemBrowserParameter parameter;
        public ItemBrowserParameter Parameter
        {
            get { return parameter; }
            set
            {
                if (Equals(parameter, value))
                    return;

                parameter = value;
                OnPropertyChanged();
            }
        }

        public string OnlineLabel => Translator.Translate("42506", "Search more online");

        private bool onlineVisible;
        public bool OnlineVisible
        {
            get { return onlineVisible; }
            set
            {
                if (onlineVisible == value)
                    return;

                onlineVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isEndOfList;
        public bool IsEndOfList
        {
            get { return _isEndOfList; }
            set
            {
                if (_isEndOfList == value)
                    return;

                _isEndOfList = value;
                OnPropertyChanged();
            }
        }

        private bool isRetrievingNextPage;
        public bool IsRetrievingNextPage
        {
            get { return isRetrievingNextPage; }
            set
            {
                if (isRetrievingNextPage == value)
                    return;

                isRetrievingNextPage = value;
                OnPropertyChanged();
            }
        }

        private IconLabelButtonViewModel searchButton;
        public IconLabelButtonViewModel SearchButton
        {
            get { return searchButton; }
            set
            {
                if (Equals(searchButton, value))
                    return;

                searchButton = value;
                OnPropertyChanged();
            }
        }

        private SearchOverlayViewModel searchOverlay;
        public SearchOverlayViewModel SearchOverlay
        {
            get { return searchOverlay; }
            set
            {
                if (Equals(searchOverlay, value))
                    return;

                searchOverlay = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<ItemBrowserCellModel> items;
        public ObservableCollection<ItemBrowserCellModel> Items
        {
            get { return items; }
            set
            {
                if (Equals(items, value))
                    return;

                items = value;
                OnPropertyChanged();
            }
        }

        private string noDataFoundLabel;
        public string NoDataFoundLabel
        {
            get { return noDataFoundLabel; }
            set
            {
                if (string.Equals(noDataFoundLabel, value))
                    return;

                noDataFoundLabel = value;
                OnPropertyChanged();
            }
        }

        public Stream SearchOnlineIcon => SvgIconLoader.GetStream(GetType(),FieldServiceIcons.SearchOnline);

        private SegmentedBarViewModel segments;
        public SegmentedBarViewModel Segments
        {
            get
            {
                return segments;
            }
            set
            {
                if (Equals(segments, value))
                    return;

                segments = value;
                OnPropertyChanged();
            }
        }
        #endregion

        private void HandleSearchOverlaySearchStarted(object sender, CyveTix.App.Models.SearchParameter e)
        {
            // The overlay's argument is not used, because GetData reads the term from
            // SearchOverlay.SearchText and the search type from Segments.
            GetData();
        }

        /// <summary>
        /// There are four paths: browse or search, each as a first page or a next page. A first
        /// page clears Items once its answer is in, so two loads side by side (a cancel's and the
        /// cleared text's search) list each item once; a next page appends to them.
        /// </summary>
        private async void GetData()
        {
            // The loading indicator shows for first pages and for searches. Only a browsing next
            // page loads without it, so the rows already shown stay in view.
            IsLoading = !IsRetrievingNextPage ||
                        !string.IsNullOrEmpty(SearchOverlay?.SearchText);

            // A null warehouse description gives an empty subtitle.
            Titlebar?.SetSubTitle(Parameter.WarehouseDescription ?? "");

            RepositoryResult<IEnumerable<MaterialItem>> result = null;

            if (string.IsNullOrEmpty(SearchOverlay?.SearchText))
            {
                if (IsRetrievingNextPage)
                {
                    result = await _repository.GetNextMaterialItems(Parameter.Division,
                                                                    Parameter.WarehouseCode);
                }
                else
                {
                    result = await _repository.GetMaterialItems(Parameter.Division,
                                                                Parameter.WarehouseCode,
                                                                string.Empty, false);

                    Items.Clear();
                }
            }
            else
            {
                if (IsRetrievingNextPage)
                {
                    result = await _repository.SearchNextMaterialItems(Parameter.Division,
                                                                       Parameter.WarehouseCode,
                                                                       (ItemSearchType) Segments?.GetSelectedIdentifier(),
                                                                       SearchOverlay?.SearchText);
                }
                else
                {
                    result = await _repository.SearchMaterialItems(Parameter.Division,
                                                                   Parameter.WarehouseCode,
                                                                   (ItemSearchType) Segments?.GetSelectedIdentifier(),
                                                                   SearchOverlay?.SearchText);

                    Items.Clear();
                }
            }

            if (result.Type == RepositoryResultType.Ok)
            {
                // A full page is 20 items. Example: online with 20 items returned, more may follow
                // and NextPageCommand can fetch them, while 7 items ends the list. When working
                // locally (_online false), the list always ends after this load.
                IsEndOfList = result.Data.Count() < 20 || !_online;

                foreach (var item in result.Data)
                {
                    var cellModel = new ItemBrowserCellModel(item);
                    Items.Add(cellModel);
                }

                // This is tested on Items after appending, so a next page that adds nothing does
                // not mark no data while earlier rows remain.
                NoDataFound = Items.Any() != true;
            }
            else
            {
                if (result.Type == RepositoryResultType.WithError && result.Exception is CalvetroAuthenticationException authenticationException)
                {
                    await Utilities.HandleException(authenticationException);
                }

                // Any result other than Ok marks no data, and only authentication failures are
                // passed to Utilities.HandleException.
                NoDataFound = true;
            }

            // Reset here so the next load is a first page unless NextPageCommand sets the flag
            // again.
            IsRetrievingNextPage = false;
            SearchOverlay?.SetBusy(false);
            IsLoading = false;

            if (NoDataFound)
            {
                // The download-or-search-online hint is added only while the online button is
                // visible.
                if (OnlineVisible)
                {
                    NoDataFoundLabel = Translator.Translate("6450", "No Data Found") + " " + Translator.Translate("43972", "Please download your Master Data or try searching online.");
                }
                else
                {
                    // The null check covers a translation that comes back null.
                    NoDataFoundLabel = Translator.Translate("6450", "No Data Found") ?? "";
                }
            }
        }

        #region Commands

        public ICommand CancelCommand { get; }

        public ICommand TapCommand { get; }

        public ICommand NextPageCommand { get; }

        public ICommand OnlineCommand { get; }

        private void HandleOnlineCommand()
        {
            // Set on the repository before the reload so that GetData's request already sees it.
            // The button is then hidden and the title marked as online.
            _repository.IgnoreOnline = true;
            IsLoading = true; GetData();
            OnlineVisible = false;
            SetTitle(Translator.Translate("8702", "Items") + "(" + Translator.Translate("26597", "Online") + ")");
        }

        private void HandleCancelCommand()
        {
            // Clearing the text first makes GetData take the browse path for a first page.
            SearchOverlay.SearchText = string.Empty;
            GetData();
        }

        private void HandleNextPageCommand()
        {
            // Set before GetData so that it asks the repository for the next page of the current
            // browse or search rather than a fresh first page.
            IsRetrievingNextPage = true;
            GetData();
        }

        private void HandleTapCommand(ItemBrowserCellModel selectedItem)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
            // Subscribers receive the MaterialItem before Close runs.
            ItemSelected?.Invoke(this, selectedItem.BrowserItem);
            Close(true);
        }

        public event System.EventHandler<MaterialItem> ItemSelected;
        #endregion
    }
}
