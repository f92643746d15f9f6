/*
 * Shows a pageable list of employees in a popup and reports the one the user taps. On
 * initialization it loads recent employees, and whenever the search overlay starts a search it
 * reloads from the repository's search instead. The stored search parameter decides which of the
 * two lists the next-page command continues. Every load goes through GetData, which fills
 * EmployeeList with ActorCellModel rows and uses the page size to decide whether another page may
 * exist. A tap raises Done with the cell plus the caller-supplied Properties and Action, then
 * closes the popup, and leaving the view cancels the repository's pending request.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using Xamarin.Forms;

#endregion

namespace TorveDor.Request.ViewModels
{
	public class SelectEmployeeListViewModel : BasePopupViewModel, ISelectEmployeeListViewModel
	{
		#region Constructors and Destructors

		public SelectEmployeeListViewModel(
			INavigationService navigationService,
			IRequestEmployeeRepository repository)
		{
			this._navigationService = navigationService;
			this._employeeRepository = repository;
			this.EmployeeList = new ObservableCollection<ActorCellModel>();
			this.AnalyticsScreenName = "EmployeeList";

			this.TapCommand = new Command<ActorCellModel>(this.HandleTapCommand);
			this.NextPageCommand = new Command(this.HandleNextPageCommand);
			this.RefreshCommand = new Command(HandleRefreshCommand);

			this.SearchOverlay = new SearchOverlayViewModel(
				Translator.Translate("41586", "Search Employees"),
				false,
				this.AnalyticsScreenName);

			this.SearchOverlay.SearchStarted += this.HandleSearchOverlaySearchStarted;
			this.SearchOverlay.ShowPermanent();
			this.SetTitle(Translator.Translate("8557", "Employees"));
		}

		#endregion

		#region Fields

		private readonly IRequestEmployeeRepository _employeeRepository;

		private readonly INavigationService _navigationService;

		/// <summary>
		/// Cleared at the start of every load and set again only after a page of exactly 20 items,
		/// so the next-page command does nothing while a fetch is running.
		/// </summary>
		private bool _hasMore;

		/// <summary>
		/// Null means recent employees are shown; otherwise both the first page and later pages use
		/// its SearchTerm.
		/// </summary>
		private CyveTix.App.Models.SearchParameter _searchParameter;

		/// <summary>
		/// Blocks a second tap while Done handlers are still running.
		/// </summary>
		private bool _itemTapped;

		#endregion

		#region Public Events

		public event EventHandler<SelectEmployeeListEventArgs> Done;

		#endregion

		#region Public Properties

		private List<IRequestProperty> properties;

		public List<IRequestProperty> Properties
		{
			get => this.properties;
			set
			{
				if (Equals(this.properties, value))
				{
					return;
				}

				this.properties = value;
				KiNotify();
			}
		}

		private string action;

		public string Action
		{
			get => this.action;
			set
			{
				if (string.Equals(this.action, value, StringComparison.Ordinal))
				{
					return;
				}

				this.action = value;
				KiNotify();
			}
		}

		private SearchOverlayViewModel searchOverlay;

		public SearchOverlayViewModel SearchOverlay
		{
			get => this.searchOverlay;
			set
			{
				if (Equals(this.searchOverlay, value))
				{
					return;
				}

				this.searchOverlay = value;
				KiNotify();
			}
		}

		private bool isRefreshing;

		public bool IsRefreshing
		{
			get => this.isRefreshing;
			set
			{
				if (this.isRefreshing == value)
				{
					return;
				}

				this.isRefreshing = value;
				KiNotify();
			}
		}

		private bool isRetrievingNextPage;

		public bool IsRetrievingNextPage
		{
			get => this.isRetrievingNextPage;
			set
			{
				if (this.isRetrievingNextPage == value)
				{
					return;
				}

				this.isRetrievingNextPage = value;
				KiNotify();
			}
		}

		private ObservableCollection<ActorCellModel> employeeList;

		public ObservableCollection<ActorCellModel> EmployeeList
		{
			get => this.employeeList;
			set
			{
				if (Equals(this.employeeList, value))
				{
					return;
				}

				this.employeeList = value;
				KiNotify();
			}
		}

		public ICommand TapCommand { get; }

		public ICommand NextPageCommand { get; }

		#endregion

		#region Event Handling

		private void HandleSearchOverlaySearchStarted(object sender, CyveTix.App.Models.SearchParameter newSearchParameter)
		{
			// This is true only when there was no search and the new parameter is also null, as
			// when an already empty search is cleared, so no reload happens. Any other change,
			// including clearing an active search, reloads in refresh mode.
			var wasNull = (this._searchParameter == null && newSearchParameter == null);
			this._searchParameter = newSearchParameter;

			if (!wasNull)
			{
				this.GetData(true, false);
			}
		}

		private void HandleNextPageCommand()
		{
			if (this._hasMore)
			{
				this.GetData(false, true);
			}
		}

		private void HandleTapCommand(ActorCellModel cell)
		{
			if (cell == null || this._itemTapped)
			{
				return;
			}

			// Done handlers run synchronously inside this guard, and the flag is cleared before
			// Close.
			this._itemTapped = true;
			AnalyticsCore.SendEvent(this.AnalyticsScreenName, "ItemTapped");

			var evt = new SelectEmployeeListEventArgs
			          {
				          Cell = cell, Properties = this.Properties, Action = this.Action
			          };

			this.Done?.Invoke(this, evt);
			this._itemTapped = false;
			this.Close(true);
		}

		#endregion

		#region IOnInitialized

		protected override void OnInitialized()
		{
			base.OnInitialized();
			// Initial load, neither refreshing nor paging, so it shows the general loading
			// indicator.
			this.GetData(false, false);
		}

		protected override void OnViewIsDisappearing(object sender, EventArgs e)
		{
			base.OnViewIsDisappearing(sender, e);
			this._employeeRepository.Cancel();
		}

		public override void OnLoadingCancelled()
		{
			base.OnLoadingCancelled();
			this._employeeRepository.Cancel();
		}

		#endregion

		#region Refresh

		public ICommand RefreshCommand { get; }

		private void HandleRefreshCommand()
		{
			this.GetData(true, false);
		}

		#endregion

		#region Data retrieval

		/// <summary>
		/// Callers never wait on this async void, and every exception is caught here so the busy
		/// flags at the end are still reset. If refreshing is set it shows the pull-to-refresh
		/// indicator, if isNext is set it appends the following page, and with both false it is the
		/// initial load.
		/// </summary>
		private async void GetData(bool refreshing, bool isNext)
		{
			this._hasMore = false;

			try
			{
				if (refreshing)
				{
					this.IsRefreshing = true;
				}
				else if (!isNext)
				{
					this.IsLoading = true;
				}

				List<EmployeeListItem> employeeListItems = null;

				if (isNext)
				{
					this.IsRetrievingNextPage = true;

					if (this._searchParameter != null)
					{
						employeeListItems =
							await this._employeeRepository.SearchNextEmployees(this._searchParameter.SearchTerm);
					}
					else
					{
						employeeListItems =
							await this._employeeRepository.GetNextRecentEmployees();
					}

					// This is skipped if the fetch throws. In that case IsRetrievingNextPage is
					// cleared after the try.
					this.IsRetrievingNextPage = false;
				}
				else
				{
					if (this._searchParameter != null)
					{
						employeeListItems =
							await this._employeeRepository.SearchEmployees(
								this._searchParameter.SearchTerm);
					}
					else
					{
						employeeListItems = await this._employeeRepository.GetRecentEmployees();
					}

					// A full load replaces the list. The list is cleared only after the fetch
					// returns, so the old rows stay visible while waiting and are kept if the
					// fetch fails.
					this.EmployeeList.Clear();
				}

				if (employeeListItems != null)
				{
					// A page of exactly 20 items is taken to mean more may follow. For example, 20
					// items enables the next page while 13 ends paging, and a final page of
					// exactly 20 costs one extra fetch that returns nothing.
					this._hasMore = (employeeListItems.Count == 20);

					foreach (var employeeListItem in employeeListItems)
					{
						this.EmployeeList.Add(new ActorCellModel(employeeListItem));
					}
				}
			}
			catch (CalvetroAuthenticationException e)
			{
				await Utilities.HandleAuthenticationException(e);
			}
			catch (Exception e)
			{
				await Utilities.HandleException(e);
			}

			// Runs after success or a handled failure. It reports the empty state together with
			// whether a search is active, then clears every busy indicator, including the
			// overlay's.
			this.CheckNoDataFound(this.EmployeeList.Count, this._searchParameter != null);
			this.SearchOverlay?.SetBusy(false);
			this.IsLoading = false;
			this.IsRefreshing = false;
			this.IsRetrievingNextPage = false;
		}

		#endregion
	}
}
