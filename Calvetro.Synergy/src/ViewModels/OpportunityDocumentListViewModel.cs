/*
 * Shows the documents of one opportunity as a paged list that can be refreshed and searched.
 * Tapping a row opens that document, and an attachment tap opens an attachments flyout. GetData is
 * the single loading path: the first load, pull-to-refresh, a new search and the next-page command
 * all call it with different flags. It calls a search or a plain repository method depending on
 * whether a search parameter is held. Results become DocumentListCellModel rows that report back
 * through this class as their delegate and through their Tapped event. The flags IsLoading,
 * IsRefreshing, IsRetrievingNextPage and IsEndOfList gate the next-page command.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using TorveDor.Document.Models;
using Calvetro.Synergy.Repositories;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using TorveDor.Document.Controls.CellModels;
using Xamarin.Forms;

namespace Calvetro.Synergy.ViewModels
{
	public class OpportunityDocumentListViewModel : BaseViewModel, IOpportunityDocumentListViewModel, IDocumentListCellDelegate
	{
		private readonly INavigationService _navigationService;
		private readonly ISynergyDocumentsRepository _documentRepository;
		/// <summary>
		/// Last search received from the overlay; null means the unfiltered list is loaded and
		/// paged.
		/// </summary>
		private SearchParameter _searchParameter;
		private IconLabelButtonViewModel _searchButton;
		private SearchOverlayViewModel _searchOverlay;
		private TitlebarViewModel _titlebar;
		private Models.OpportunityDocumentsMonitorItem _parameter;
		private bool _isRefreshing;
		private bool _isRetrievingNextPage;
		private bool _isEndOfList;
		private ObservableCollection<DocumentListCellModel> _documentList;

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

		public Models.OpportunityDocumentsMonitorItem Parameter
		{
			get => _parameter;
			set
			{
				if (Equals(_parameter, value))
				{
					return;
				}

				_parameter = value;
				OnPropertyChanged();
			}
		}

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
		#region Constructors
		/// <summary>
		/// Order matters: SearchCommand must exist before SearchButton takes it, and SearchButton
		/// before the overlay and title bar receive it. AnalyticsScreenName is set before it is
		/// passed to the overlay.
		/// </summary>
		public OpportunityDocumentListViewModel(INavigationService navigationService, ISynergyDocumentsRepository documentRepository)
		{
			_navigationService = navigationService;
			_documentRepository = documentRepository;
			DocumentList = new ObservableCollection<DocumentListCellModel>();
			AnalyticsScreenName = "DocumentList";
			NextPageCommand = new Command(HandleNextPageCommand);
			RefreshCommand = new Command(HandleRefreshCommand);
			SearchCommand = new Command(HandleSearchCommand);
			SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(Core.App.Constants.CoreIcons.Search))
			{
				Command = SearchCommand
			};
			SearchOverlay = new SearchOverlayViewModel(Translator.Translate("40505", "Search Documents"), false, AnalyticsScreenName);
			SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
			SearchOverlay.SetSearchButton(SearchButton.View);
			Titlebar = new TitlebarViewModel(Translator.Translate("8550", "Documents"));
			Titlebar?.AddRightButton(SearchButton);
		}
		#endregion
		#region Overrides
		protected override void OnInitialized()
		{
			base.OnInitialized();
			// Parameter must already be set here, because GetData reads its OpportunityId. GetData
			// is async void, so the subtitle is set as soon as the load starts, not after it
			// finishes.
			GetData();
			Titlebar?.SetSubTitle(Parameter?.OpportunityDescription);
		}

		public override void OnLoadingCancelled()
		{
			base.OnLoadingCancelled();
			_documentRepository.Cancel();
		}
		#endregion
		#region Commands
		public ICommand SearchCommand { get; }
		private void HandleSearchCommand()
		{
			SearchOverlay?.ShowHide();
		}

		public ICommand NextPageCommand { get; }
		private void HandleNextPageCommand()
		{
			// Skips the request after the last page or while any load is flagged, so repeatedly
			// scrolling to the end does not start overlapping page requests.
			if (!IsEndOfList && !IsRetrievingNextPage && !IsRefreshing && !IsLoading)
			{
				GetData(isNext: true);
			}
		}

		private void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
		{
			// Only a change from null to null counts as unchanged. Starting a search, clearing one
			// or repeating the same term all reload from the first page.
			var searchParamEquals = _searchParameter == null && newSearchParameter == null;
			_searchParameter = newSearchParameter;
			if (!searchParamEquals)
			{
				GetData(refreshing: true);
			}
		}

		public ICommand RefreshCommand { get; }
		private void HandleRefreshCommand()
		{
			GetData(refreshing: true);
		}
		#endregion
		#region Events
		private async void CellOnTapped(object sender, EventArgs eventArgs)
		{
			// _itemTapped blocks a second navigation while the first is still awaited, and a cell
			// busy with an action ignores taps.
			if (sender is DocumentListCellModel cast && !_itemTapped)
			{
				if (cast.IsDoingAction)
				{
					return;
				}

				_itemTapped = true;

				Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");

				// Navigation errors are swallowed so the flag below is reset and later taps still
				// work.
				try
				{
					await _navigationService.NavigateToEntity("Document", cast.Id);
				}
				catch
				{
					// Do nothing
				}

				_itemTapped = false;
			}
		}

		public void AttachmentTapped(Guid id)
		{
			// Called by a cell through IDocumentListCellDelegate, because each cell is created
			// with this view model as its delegate.
			_navigationService.ShowFlyout<Modules.Document.ViewModels.IDocumentAttachmentsViewModel>(id);
		}
		#endregion

		#region Methods
		private async void GetData(bool refreshing = false, bool isNext = false)
		{
			// Cleared up front and set again from the result, so a failed load leaves paging
			// enabled.
			IsEndOfList = false;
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
				List<DocumentListItem> result;

				// A next page keeps the rows already shown and appends the returned ones.
				if (isNext)
				{
					Analytics.SendEvent(AnalyticsScreenName, "GetNextPage");
					IsRetrievingNextPage = true;
					if (_searchParameter != null)
					{
						result = await _documentRepository.SearchNextOpportunityDocumentsAsync(_searchParameter.SearchTerm, Parameter.OpportunityId);
					}
					else
					{
						result = await _documentRepository.GetNextOpportunityDocumentsAsync(Parameter.OpportunityId);
					}
					IsRetrievingNextPage = false;
				}
				else
				{
					if (_searchParameter != null)
					{
						result = await _documentRepository.SearchOpportunityDocumentsAsync(_searchParameter.SearchTerm, Parameter.OpportunityId);
					}
					else
					{
						result = await _documentRepository.GetOpportunityDocumentsAsync(Parameter.OpportunityId);
					}

					// Cleared only after the new data has arrived, so a failed first load or
					// refresh keeps the rows already shown.
					DocumentList.Clear();
				}

				if (result != null)
				{
					// A short page marks the end: 13 items sets IsEndOfList and stops further
					// next-page requests, while exactly 20 leaves it open for one more request.
					IsEndOfList = result.Count < 20;

					// A new collection is built and assigned in one step, so the list view gets a
					// single property change instead of one notification per added row.
					var updatedDocumentList = new List<DocumentListCellModel>(DocumentList);
					foreach (var document in result)
					{
						var cellModel = new DocumentListCellModel(document, this);
						cellModel.Tapped += CellOnTapped;
						updatedDocumentList.Add(cellModel);
					}

					DocumentList = new ObservableCollection<DocumentListCellModel>(updatedDocumentList);
				}
			}
			catch (Exception ex)
			{
				await Utilities.HandleException(ex);
			}

			// Reached on both the success path and the caught-error path, so the empty-state check
			// runs and the busy flags, including the search overlay's, are reset.
			CheckNoDataFound(DocumentList.Count, "", _searchParameter != null);
			IsLoading = false;
			IsRefreshing = false;
			IsRetrievingNextPage = false;
			SearchOverlay?.SetBusy(false);
		}
		#endregion
	}
}
