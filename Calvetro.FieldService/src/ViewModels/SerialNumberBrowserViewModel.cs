/*
 * Drives a popup list of serial or batch numbers for the item and warehouse given in Parameter.
 * GetData is the single loader: it either replaces the list through GetSerialNumbers or appends a
 * batch through GetNextSerialNumbers, filters rows by the search text, and sets the end-of-list,
 * no-data and loading flags. A version counter lets only the latest load apply its results. In
 * local mode with internet access, an online option is offered; taking it sets the repository's
 * IgnoreOnline flag and reloads. Tapping a row raises ItemSelected and closes the popup.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using Xamarin.Essentials;
using Xamarin.Forms;
using RepositoryResultType = Calvetro.FieldService.DataModels.RepositoryResultType;

namespace Calvetro.FieldService.ViewModels
{
	/// <summary>
	/// Inputs for the browser: Division, WarehouseCode and ItemCode go into every repository query,
	/// and ItemDescription fills the title bar subtitle.
	/// </summary>
	public class SerialNumberBrowserParameter
	{
		public string Division { get; set; }
		public string ItemCode { get; set; }
		public string ItemDescription { get; set; }
		public string WarehouseCode { get; set; }
	}
    public class SerialNumberBrowserViewModel : BaseFieldServicePopupViewModel, ISerialNumberBrowserViewModel
    {
		private readonly ISettings _settings;
		private readonly IMasterDataRepository _repository;
        private bool _isEndOfList;
		private bool _isRetrievingNextPage;
		private string _noDataFoundLabel;
		private bool _onlineVisible;
		private IconLabelButtonViewModel _searchButton;
		private SearchOverlayViewModel _searchOverlay;
		private ObservableCollection<BrowserCellModel> _browserItems;
		private SerialNumberBrowserParameter _parameter;
		/// <summary>
		/// Raised by every GetData call. A load applies its results only if no later call has
		/// raised the counter in the meantime.
		/// </summary>
		private int _loadVersion;
		 
		/// <summary>
		/// Raised with the tapped row just before the popup closes. The row's Value holds the
		/// item's HID as a string.
		/// </summary>
		public event EventHandler<BrowserRow> ItemSelected; 
		public SerialNumberBrowserViewModel(IMasterDataRepository repository, ISettings settings) : base(settings)
        {
	        _settings = settings;
	        _repository = repository;
			BrowserItems = new ObservableCollection<BrowserCellModel>();
			SetTitle(Translator.Translate("7811", "Serial/batch numbers"));
			this.AnalyticsScreenName = "SerialNumberBrowser";
            TapCommand = new Command<BrowserCellModel>(HandleTapCommand);
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), false, this.AnalyticsScreenName, true);
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            OnlineCommand = new Command(HandleOnlineCommand);
            NextPageCommand = new Command(HandleNextPageCommand);
        }

        protected override void HandleReachability()
        {
            base.HandleReachability();
	        var isOnline = !_settings.GetBoolValue("FieldServiceLocal");
	        // The online option shows only in local mode ("FieldServiceLocal" true) with internet
	        // access. Online mode or no internet hides it.
	        OnlineVisible = !isOnline && Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter e)
        {
            // A null parameter or an empty term loads the full, unfiltered list for the item.
            if (e != null && !string.IsNullOrEmpty(e.SearchTerm))
            {
                GetData(e.SearchTerm);
            }
            else
            {
                GetData(string.Empty);
            }
        }
        private async void GetData(string search)
		{
			// Example: typing "A" and then "AB" starts versions 1 and 2. If version 1 returns
			// last, it sees _loadVersion at 2 and drops its results, and version 2 is the one that
			// clears IsLoading.
			var version = ++_loadVersion;
			// Shows the loading indicator for a first load or any search. Paging with an empty
			// search gives false || false, so no indicator shows.
			IsLoading = !IsRetrievingNextPage || !string.IsNullOrEmpty(search);
            Titlebar?.SetSubTitle($"{Translator.Translate("8702","Item")}: {Parameter.ItemDescription}");
            RepositoryResult<System.Collections.Generic.IEnumerable<SerialNumberItem>> results = null;
			if (IsRetrievingNextPage)
			{
				results =
					await _repository.GetNextSerialNumbers(Parameter.Division, Parameter.WarehouseCode,
						Parameter.ItemCode, search);
			}
			else
			{
				// The list is cleared before the await, so the old rows disappear as soon as a new
				// load starts. Next-page loads keep the existing rows and append to them.
				BrowserItems.Clear();
				results =
					await _repository.GetSerialNumbers(Parameter.Division, Parameter.WarehouseCode, Parameter.ItemCode,false, search);
			}
			// A newer load has started meanwhile; its result replaces this one.
			if (version != _loadVersion)
			{
				return;
			}
			if (results.Type == RepositoryResultType.Ok)
			{
				// Counts the unfiltered batch: fewer than 20 rows ends paging, and an offered
				// online option also ends it. For example, a batch of 20 rows with 3 matching the
				// search still allows another page.
				IsEndOfList = results.Data.Count() < 20 || OnlineVisible;
				foreach (SerialNumberItem item in results.Data)
				{
					// Case-insensitive substring match on Number, lowering both sides. A blank
					// search keeps every row.
					var number = item.Number.ToLower();
					if (!string.IsNullOrWhiteSpace(search) && !number.Contains(search.ToLower()))
						continue;

					var selectedRow = new BrowserRow
					{
						DisplayValue = string.Format("{0}: {1}", Translator.Translate("4138", "Code"), item.HID),
						DisplayDescription = item.Number,
						Value = item.HID.ToString()
					};
					BrowserItems.Add(new BrowserCellModel(selectedRow));
				}
				// Checks the whole list, so rows from earlier pages still count after a next-page
				// load.
				NoDataFound = !BrowserItems.Any();
			}
			else
			{
				// Only an authentication exception goes to HandleException. Any other non-Ok
				// result, including one during paging, just sets NoDataFound.
				if (results.Type == RepositoryResultType.WithError)
				{
					if (results.Exception is CalvetroAuthenticationException authenticationException)
					{
						await Utilities.HandleException(authenticationException);
					}
				}
				NoDataFound = true;
			}
			// When online search is offered, the empty-list label adds a hint to download master
			// data or search online.
			if (OnlineVisible)
			{
				NoDataFoundLabel = Translator.Translate("6450", "No Data Found") + " " + Translator.Translate("43972", "Please download your Master Data or try searching online.");
			}
			else
			{
				NoDataFoundLabel = Translator.Translate("6450", "No Data Found") ?? "";
			}
			// Cleared at the end of every applied load, so the next GetData call is a fresh load
			// unless HandleNextPageCommand sets the flag again.
			IsRetrievingNextPage = false;
			SearchOverlay?.SetBusy(false);
			IsLoading = false;
		}

		/// <summary>
		/// OnlineVisible is computed before the first GetData call, so the initial IsEndOfList and
		/// empty label already use it.
		/// </summary>
		protected override void OnInitialized()
		{
			base.OnInitialized();
			SearchOverlay?.ShowPermanent();
			var isOnline = !_settings.GetBoolValue("FieldServiceLocal");
			OnlineVisible = !isOnline && Connectivity.NetworkAccess == NetworkAccess.Internet;
			GetData(string.Empty);
		}
		public ICommand NextPageCommand { get; }

        /// <summary>
        /// Paging runs only while online search is not offered. The flag is set before GetData so
        /// that GetData takes the next-page branch with the current search text.
        /// </summary>
        private void HandleNextPageCommand()
        {
            if (OnlineVisible == false)
            {
	            IsRetrievingNextPage = true;
	            GetData(SearchOverlay.SearchText);
            }
        }
        public ICommand TapCommand { get; }

        /// <summary>
        /// Sends the tap event, passes the row to ItemSelected subscribers, then closes the popup
        /// with true.
        /// </summary>
        private void HandleTapCommand(BrowserCellModel selectedItem)
        {
			AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
	        ItemSelected?.Invoke(this,selectedItem.BrowserItem);
			Close(true);
        }

        public Stream SearchOnlineIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.SearchOnline);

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
        public string NoDataFoundLabel
        {
	        get => _noDataFoundLabel;
	        set
	        {
				if (string.Equals(_noDataFoundLabel, value, StringComparison.Ordinal))
			    {
				    return;
			    }
			    _noDataFoundLabel = value;
			    OnPropertyChanged();
	        }
        }
        public string OnlineLabel => Translator.Translate("42506", "Search more online");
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
				OnPropertyChanged();
			}
		}
		public IconLabelButtonViewModel SearchButton
        {
	        get => (_searchButton);
	        set => SetProperty(ref _searchButton, value);
        }
        public SearchOverlayViewModel SearchOverlay
        {
	        get => (_searchOverlay);
	        set => SetProperty(ref _searchOverlay, value);
        }

        public ObservableCollection<BrowserCellModel> BrowserItems
        {
	        get => (_browserItems);
	        set => SetProperty(ref _browserItems, value);
        }

        public SerialNumberBrowserParameter Parameter
        {
	        get => _parameter;
	        set => SetProperty(ref _parameter, value);
        }

        public ICommand OnlineCommand { get; }

        /// <summary>
        /// GetData runs synchronously up to its first await, so the query starts before
        /// OnlineVisible turns false. If the repository call does not complete at once, its results
        /// are handled after the flag is false, and the end-of-list flag and empty label use that
        /// value. The title gains an "(Online)" suffix.
        /// </summary>
        private void HandleOnlineCommand()
        {
            _repository.IgnoreOnline = true;
            GetData(SearchOverlay.SearchText);
            OnlineVisible = false;
            SetTitle($"{Translator.Translate("7811", "Serial/batch numbers")}({Translator.Translate("26597", "Online")})");
        }
    }
}
