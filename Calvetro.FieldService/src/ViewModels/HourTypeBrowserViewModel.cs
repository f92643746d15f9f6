/*
 * Shows a popup list of hour types for the value in Parameter, which the user can filter by
 * description or by item code. The constructor wires up the search overlay, the Description/Item
 * Code segment bar and the commands, and OnInitialized then does a first, unfiltered load. Every
 * load goes through GetData(string, ItemSearchType), which asks the repository for hour items,
 * replaces HourTypes with one cell per item and shows a no-data message when nothing comes back.
 * Tapping a row raises HourTypeSelected with that row and closes the popup, and cancelling clears
 * the search text and reloads the full list.
 */
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Repositories;
using CyveTix.App.Models;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Linq;
using IMasterDataRepository = Calvetro.FieldService.Repositories.IMasterDataRepository;
namespace Calvetro.FieldService.ViewModels
{
    public class HourTypeBrowserViewModel : BaseFieldServicePopupViewModel, IHourTypeBrowserViewModel
    {
        #region Private fields

        private IMasterDataRepository _repository;
        private ISettings _settings;
        /// <summary>
        /// Set on each successful load from the FieldServiceLocal setting, and true when that
        /// setting is off.
        /// </summary>
        private bool online;

        #endregion
        
        public HourTypeBrowserViewModel(IMasterDataRepository repository, ISettings settings) : base(settings)
        {
            AnalyticsScreenName = "HourTypeBrowser";

            _repository = repository;
            _settings = settings;
            SetTitle(Translator.Translate("40885", "Hour types"));

            NextPageCommand = new Command(HandleNextPageCommand);
            TapCommand = new Command<BrowserCellModel>(HandleTapCommand);
            CancelCommand = new Command(HandleCancelCommand);

            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), false, AnalyticsScreenName);
            SearchOverlay.CancelCommand = CancelCommand;
            // Search requests from the overlay reach GetData through this handler, with the
            // currently selected segment as the search type.
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;

            HourTypes = new ObservableCollection<BrowserCellModel>();

            SearchOverlay?.ShowPermanent();

            Segments = new SegmentedBarViewModel();

            Segments.AddSegment((int)ItemSearchType.Description,
                                Translator.Translate("4243", "Description"));
            Segments.AddSegment((int)ItemSearchType.Code,
                                Translator.Translate("1102", "Item Code"));
            // The handler is attached before the first selection. If selecting raises
            // SelectionChanged, the search text is still empty at that point, so no load starts
            // from here.
            Segments.SelectionChanged += Segments_SelectionChanged;
            Segments.SelectSegment((int) ItemSearchType.Description);
        }

        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter e)
        {
            // A null argument gives a null term, which GetData treats as browsing the list.
            // Without a segment bar the search type falls back to Description.
            GetData(e?.SearchTerm, (ItemSearchType)(Segments?.GetSelectedIdentifier() ?? (int)ItemSearchType.Description));
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // After the base reachability handling, the first load passes an empty term, so the
            // repository is asked for all hour items of Parameter.
            HandleReachability();

            GetData();
        }

        protected override void HandleReachability()
        {
            base.HandleReachability();           
        }

        #region Public properties

        /// <summary>
        /// Passed unchanged to every repository call. Setting it does not reload, so a value set
        /// after the first load takes effect only at the next search or cancel.
        /// </summary>
        private string parameter;
        public string Parameter
        {
            get { return parameter; }
            set
            {
                if (string.Equals(parameter, value, StringComparison.Ordinal))
                    return;

                parameter = value;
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

        private string pageTitle;
        public string PageTitle
        {
            get { return pageTitle; }
            set
            {
                if (string.Equals(pageTitle, value))
                    return;

                pageTitle = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<BrowserCellModel> hourTypes;
        public ObservableCollection<BrowserCellModel> HourTypes
        {
            get { return hourTypes; }
            set
            {
                if (Equals(hourTypes, value))
                    return;

                hourTypes = value;
                OnPropertyChanged();
            }
        }

        private double width;
        public double Width
        {
            get { return width; }
            set
            {
                if (width == value)
                    return;

                width = value;
                OnPropertyChanged();
            }
        }

        private double height;
        public double Height
        {
            get { return height; }
            set
            {
                if (height == value)
                    return;

                height = value;
                OnPropertyChanged();
            }
        }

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

        private void GetData()
        {
            GetData(string.Empty, ItemSearchType.Description);
        }

        /// <summary>
        /// Picks the repository overload by the term: a non-empty term searches by code or
        /// description, and an empty or null term lists every hour item for Parameter. Each
        /// successful load replaces the whole list, and IsEndOfList is set to true afterwards
        /// whatever the outcome.
        /// </summary>
        private async void GetData(string searchString, ItemSearchType searchType)
        {
            // Example: with IsRetrievingNextPage false the loading indicator shows. With it true,
            // the indicator shows for the term "abc" but not for an empty term.
            IsLoading = !IsRetrievingNextPage || !string.IsNullOrEmpty(searchString);
            RepositoryResult<IEnumerable<Models.HourItem>> result = null;

            if (!string.IsNullOrEmpty(searchString))
            {
                result = await _repository.GetHourItems(Parameter, searchType, searchString, false);
            }
            else
            {
                result = await _repository.GetHourItems(Parameter, false);
            }

            if (result.Type == RepositoryResultType.Ok)
            {
                // Clearing only after an Ok answer keeps the previous rows on screen when a load
                // fails.
                HourTypes.Clear();
                foreach (var hourItem in result.Data)
                {
                    var cellmodel = new BrowserCellModel(
                        new BrowserRow
                        {
                            DisplayValue = hourItem.ItemCode,
                            DisplayDescription = hourItem.ItemDescription,
                            Value = hourItem.ItemGuid,
                        });

                   HourTypes.Add(cellmodel);
                }

                var noDataFoundLabel = Translator.Translate("6450", "No data found");
                // Example: with FieldServiceLocal true and internet access, the label gets a
                // second line suggesting a master-data download or an online search. With
                // FieldServiceLocal false, or with no internet, the plain label is used.
                online = !_settings.GetBoolValue("FieldServiceLocal");
                if (!online && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet) { noDataFoundLabel += "\n" + Translator.Translate("43972", "Please download your master data or try searching online."); }
                CheckNoDataFound(result.Data.Count(), noDataFoundLabel);
            }
            else if (result.Type == RepositoryResultType.WithError)
            {
                // Only authentication failures are passed on. Other errors, and result types other
                // than Ok and WithError, leave HourTypes and the no-data state as they were.
                if (result.Exception is CalvetroAuthenticationException authenticationException)
                {
                    await Utilities.HandleException(authenticationException);
                }
            }

            // These run after every outcome, so the overlay's busy state and the loading indicator
            // are reset even when the load failed.
            IsEndOfList = true;
            SearchOverlay?.SetBusy(false);
            IsLoading = false;
        }

        #region Commands

        public ICommand CancelCommand { get; }

        public ICommand TapCommand { get; }

        public ICommand NextPageCommand { get; }

        private void HandleCancelCommand()
        {
            // The reload passes Description, but with an empty term GetData calls the overload
            // that takes no search type, so the selected segment plays no part here.
            SearchOverlay.SearchText = string.Empty;

            GetData(string.Empty, ItemSearchType.Description);
        }

        void HandleNextPageCommand()
        {
            // Only resets the flag and fetches nothing, since GetData loads the full list at once
            // and then marks it as ended.
            IsRetrievingNextPage = false;
        }

        private void HandleTapCommand(BrowserCellModel selectedItem)
        {
            HourTypeSelected?.Invoke(this, selectedItem.BrowserItem);
            Close(true);
        }

        private void Segments_SelectionChanged(object sender, int e)
        {
            // The check uses IsNullOrWhiteSpace, so changing tabs with blank or spaces-only text
            // does not reload, and the list stays as last loaded.
            var searchType = (ItemSearchType)e;
            if (!string.IsNullOrWhiteSpace(SearchOverlay.SearchText))
            {
                IsLoading = true;
                GetData(SearchOverlay.SearchText, searchType);
            }
        }

        public event System.EventHandler<BrowserRow> HourTypeSelected;
        #endregion
    }
}
