/*
 * Backs a popup that lists warehouses from the master data repository, filters them by a search
 * term and reports the one the user taps. Loads start from OnInitialized, the search overlay's
 * SearchStarted event, the next-page command and the online command, and all of them go through
 * GetData, which clears the list, awaits the repository and drops its result if a later load has
 * begun meanwhile. Tapping a row raises WarehouseSelected with that row and closes the popup. The
 * online button shows only when the FieldServiceLocal setting is on and the device has internet
 * access.
 */
using System.ComponentModel;
using CyveTix.App.Controls.ViewModels;
using Calvetro.FieldService.Repositories;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    public class WarehouseBrowserViewModel : BaseFieldServicePopupViewModel, IWarehouseBrowserViewModel
    {
        #region Private Fields

        private readonly IMasterDataRepository _repository;
        private readonly ISettings _settings;
        /// <summary>
        /// True when the FieldServiceLocal setting is off; HandleReachability refreshes it.
        /// </summary>
        private bool _online;
        /// <summary>
        /// Incremented by each GetData call; after its await a call compares its own number with
        /// this one to know whether it is still the latest load.
        /// </summary>
        private int _loadVersion;

        #endregion

        #region Constructor

        public WarehouseBrowserViewModel(IMasterDataRepository repository, ISettings settings) : base(settings)
        {
            _settings = settings;
            _repository = repository;

            BrowserItems = new ObservableCollection<BrowserCellModel>();
            SetTitle(Translator.Translate("8945", "Warehouses"));

            AnalyticsScreenName = "WarehouseBrowser";

            TapCommand = new Command<BrowserCellModel>(HandleTapCommand);

            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), false, AnalyticsScreenName, true);
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;

            NextPageCommand = new Command(HandleNextPageCommand);
            TitlebarHasShadow = false;

            OnlineCommand = new Command(HandleOnlineCommand);

            SearchOverlay?.ShowPermanent();
            // Kept hidden until HandleReachability has read the setting and the network state.
            OnlineVisible = false;
        }

        #endregion

        #region Overrides

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Reachability is handled before the first load so OnlineVisible is right from the
            // start; the empty search lists every warehouse returned.
            HandleReachability();
            GetData(string.Empty);
        }


        protected override void HandleReachability()
        {
            base.HandleReachability();

            _online = !_settings.GetBoolValue("FieldServiceLocal");
            
            OnlineVisible = !_online && Connectivity.NetworkAccess == NetworkAccess.Internet;
            
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            OnlineVisible = !_online && Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
        

        #endregion

        #region Public Properties

        public ICommand TapCommand { get; }

        public event EventHandler<BrowserRow> WarehouseSelected;

        #endregion

        #region Commands

        private void HandleTapCommand(BrowserCellModel selectedItem)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

            // The row carries the warehouse code as Value and DisplayValue and its description as
            // DisplayDescription, as built in GetData.
            WarehouseSelected?.Invoke(this, selectedItem.BrowserItem);
            Close(true);
        }

        #endregion

        #region Properties

        /// <summary>
        /// GetData sets this true after every load that is not superseded, whatever the outcome,
        /// since the repository call takes no page argument.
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
                OnPropertyChanged(nameof(IsEndOfList));
            }
        }

        private string _noDataFoundLabel;

        public string NoDataFoundLabel
        {
            get => _noDataFoundLabel;
            set
            {
                if (String.Equals(_noDataFoundLabel, value))
                {
                    return;
                }

                _noDataFoundLabel = value;
                OnPropertyChanged(nameof(NoDataFoundLabel));
            }
        }
        
        public string OnlineLabel => Translator.Translate("42506", "Search more online");

        private bool _onlineVisible;
        public bool OnlineVisible
        {
            get => _onlineVisible;
            set
            {
                if (_onlineVisible == value)
                {
                    return;
                }

                _onlineVisible = value;
                OnPropertyChanged(nameof(OnlineVisible));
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
                OnPropertyChanged(nameof(SearchButton));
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
                OnPropertyChanged(nameof(SearchOverlay));
            }
        }

        private ObservableCollection<BrowserCellModel> _browserItems;

        public ObservableCollection<BrowserCellModel> BrowserItems
        {
            get => _browserItems;
            set
            {
                if (Equals(_browserItems, value))
                {
                    return;
                }

                _browserItems = value;
                OnPropertyChanged(nameof(BrowserItems));
            }
        }
        
        private string _parameter;
        /// <summary>
        /// Sent as the first argument of GetWarehouses on every load; the search term itself is
        /// never sent and is applied locally instead.
        /// </summary>
        public string Parameter
        {
            get => _parameter;
            set
            {
                if (String.Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                OnPropertyChanged(nameof(Parameter));
            }
        }
        
        public Stream SearchOnlineIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.SearchOnline);

        #endregion

        #region Data

        /// <summary>
        /// A null SearchParameter loads with a null search, which GetData treats like an empty one
        /// and so lists everything.
        /// </summary>
        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter e)
        {
            if (e != null)
            {
                GetData(e.SearchTerm);
            }
            else
            {
                GetData(null);
            }
        }

        private async void GetData(string search)
        {
            var version = ++_loadVersion;
            IsLoading = true;

            // Cleared before the await, so the list stays empty while loading; a superseded load
            // has already cleared it and only the newest load refills it.
            BrowserItems.Clear();
            
            
            var result = await _repository.GetWarehouses(Parameter, string.Empty);

            // A newer load has started meanwhile; its result replaces this one.
            if (version != _loadVersion)
            {
                return;
            }

            if (result.Type == RepositoryResultType.Ok)
            {
                // NoDataFound reflects the unfiltered repository result, so it stays false when
                // rows exist but none of them match the search.
                NoDataFound = result.Data.Count() == 0;

                foreach (var item in result.Data)
                {
                    // The match is a case-sensitive substring test on Description or Code; for
                    // example the search "A1" keeps a code "WA12" while "a1" does not.
                    if (string.IsNullOrWhiteSpace(search) || item.Description.Contains(search) || item.Code.Contains(search))
                    {
                        var browserRow = new BrowserRow();
                        browserRow.DisplayValue = item.Code;
                        browserRow.DisplayDescription = item.Description;
                        browserRow.Value = item.Code;

                        BrowserItems.Add(new BrowserCellModel(browserRow));
                    }
                }
            }
            else if(result.Type == RepositoryResultType.WithError)
            {
                // An error result goes to the shared exception handler; a result of any other type
                // adds no rows.
                await Utilities.HandleException(result.Exception);
            }

            // A superseded load returned earlier and skips these, leaving the busy and loading
            // flags to the newest load.
            IsEndOfList = true;
            SearchOverlay?.SetBusy(false);
            IsLoading = false;
        }

        #endregion
        
        #region NextPage

        public ICommand NextPageCommand { get; set; }

        private bool _isRetrievingNextPage;

        public bool IsRetrievingNextPage
        {
            get => _isRetrievingNextPage;
            private set
            {
                if (_isRetrievingNextPage == value)
                {
                    return;
                }

                _isRetrievingNextPage = value;
                OnPropertyChanged(nameof(IsRetrievingNextPage));
            }
        }

        public ICommand OnlineCommand { get; }

        /// <summary>
        /// Sets IgnoreOnline on the repository before reloading with the overlay's current text;
        /// nothing in this class clears that flag afterwards, so later loads in this popup keep it.
        /// The title then gains the translated online suffix.
        /// </summary>
        private void HandleOnlineCommand()
        {
            _repository.IgnoreOnline = true;
            IsLoading = true;
            GetData(SearchOverlay.SearchText);

            OnlineVisible = false;
            SetTitle(Translator.Translate("8945", "Warehouses") + "(" + Translator.Translate("26597", "Online") + ")");
        }
        #endregion

        /// <summary>
        /// Starts a fresh load with an empty search, which replaces the current list and ignores
        /// any text in the search overlay.
        /// </summary>
        private void HandleNextPageCommand()
        {
            IsRetrievingNextPage = true;
            GetData(string.Empty);
        }
    }

}
