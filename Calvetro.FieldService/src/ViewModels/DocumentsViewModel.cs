/*
 * Shows a paged list of documents in titled groups, loaded either for a job card (its documents by
 * job header, or its contracts by request and division) or, with no card, from recent documents or
 * a search term. GetData is the single loader: a first-page call clears the list, and a next-page
 * call from HandleNextPage appends to it. Each page's items become cell models added to existing
 * or new groups. Tapping a cell caches the document and navigates to it, while tapping its action
 * saves the document and its attachments locally and broadcasts "DocumentAdded" so other
 * subscribed lists reload. _initialized, IsEndOfList and IsRetrievingNextPage together decide when
 * another page may be fetched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Helpers;
using Calvetro.FieldService.Repositories;
using TorveDor.Document.Models;
using TorveDor.Document.Repositories;
using Xamarin.Essentials;
using Xamarin.Forms;
using Utilities = Calvetro.FieldService.Helpers.Utilities;

namespace Calvetro.FieldService.ViewModels
{
	public class DocumentsViewModel : BaseFieldServiceViewModel, IDocumentsViewModel
	{
		/// <summary>
		/// Serves the job-card lists and contracts, the offline document list and local saving,
		/// while _repository serves recent and search results, single documents and attachments.
		/// </summary>
		private IFSDocumentRepository _documentRepository;
		private INavigationService _navigationService;
		private IDocumentRepository _repository;
		private ISettings _settings;

		/// <summary>
		/// Set at the end of every GetData run and checked by HandleNextPage.
		/// </summary>
		private bool _initialized;
		/// <summary>
		/// True whenever there is no main card, including a null Parameter, and puts every result
		/// into one "Documents" group instead of date groups.
		/// </summary>
		private bool _fromFiles;

		public DocumentsViewModel(IFSDocumentRepository documentRepository, IDocumentRepository repository,
			INavigationService navigationService, ISettings settings)
		{
			AnalyticsScreenName = "DocumentsView";

			_settings = settings;
			_repository = repository;
			_documentRepository = documentRepository;
			_navigationService = navigationService;

			// The title stays "Documents" unless OnInitialized finds a contracts parameter and
			// replaces it.
			TitleBar = new ConnectionTitlebarViewModel(Translator.Translate("8550", "Documents"), "");

			NextPageCommand = new Command(HandleNextPage);

			SearchCommand = new Command(HandleSearchCommand);
			SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Search))
			{
				Command = SearchCommand,
			};
			SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), false, AnalyticsScreenName);
			SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
			SearchOverlay.SetSearchButton(SearchButton.View);
		}

		/// <summary>
		/// A null argument leaves searchTerm null, which GetData treats like an empty term and
		/// loads recent documents.
		/// </summary>
		private async void HandleSearchOverlaySearchStarted(object sender, SearchParameter e)
		{
			searchTerm = e?.SearchTerm;
			GetData();
		}

		/// <summary>
		/// Empty means GetData lists recent documents rather than search results.
		/// </summary>
		private string searchTerm = "";

		public ICommand SearchCommand { get; }

		private void HandleSearchCommand()
		{
			SearchOverlay?.ShowHide(false);
			if (SearchOverlay != null) SearchOverlay.ShowMyAll = false;
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			HandleReachability();

			// Must exist before GetData runs, because a first-page load calls Documents.Clear().
			Documents = new ObservableCollection<GroupingCollection<FSDocumentCellModel>>();
			if (Parameter?.MainCard == null) _fromFiles = true;
			if (Parameter != null && Parameter.IsContracts)
			{
				TitleBar.Title = Translator.Translate("24148", "Contracts");
				AnalyticsScreenName = "ContractsView";
			}

			// Unsubscribing first keeps a repeated initialization from registering the handler a
			// second time.
			MessagingCenter.Instance.Unsubscribe<BaseViewModel>(this, "DocumentAdded");
			MessagingCenter.Instance.Subscribe<BaseViewModel>(this, "DocumentAdded", HandleDocumentAdded);

			SearchOverlay.ShowMyAll = false;
			SearchOverlay.Hide(false, false);
			// With a main card GetData ignores searchTerm, so the search button is hidden.
			if (Parameter != null && Parameter.MainCard != null)
			{
				SearchButton.SetVisible(false);
			}

			GetData();
		}

		/// <summary>
		/// The sender skips its own message because it has already marked the tapped cell as
		/// downloaded.
		/// </summary>
		private void HandleDocumentAdded(BaseViewModel obj)
		{
			if (obj != this) GetData();
		}

		/// <summary>
		/// The "FieldServiceLocal" setting forces the Offline status whatever the network state;
		/// otherwise any access other than full Internet access shows Disconnected.
		/// </summary>
		protected override void HandleReachability()
		{
			base.HandleReachability();

			if (_settings.GetBoolValue("FieldServiceLocal"))
			{
				TitleBar.SetStatus(ConnectionStatus.Offline);
			}
			else
			{
				var access = Connectivity.NetworkAccess;
				if (access != NetworkAccess.Internet)
				{
					TitleBar.SetStatus(ConnectionStatus.Disconnected);
				}
				else
				{
					TitleBar.SetStatus(ConnectionStatus.Connected);
				}
			}
		}

		private IconLabelButtonViewModel _searchButton;

		public IconLabelButtonViewModel SearchButton
		{
			get => _searchButton;
			private set => SetProperty(ref _searchButton, value);
		}
		private SearchOverlayViewModel _searchOverlay;

		public SearchOverlayViewModel SearchOverlay
		{
			get => _searchOverlay;
			private set => SetProperty(ref _searchOverlay, value);
		}

		private bool _isRefreshing;

		public bool IsRefreshing
		{
			get => _isRefreshing;
			set => SetProperty(ref _isRefreshing, value);
		}
		private bool _isEndOfList;

		public bool IsEndOfList
		{
			get => _isEndOfList;
			set => SetProperty(ref _isEndOfList, value);
		}
		private bool _isRetrievingNextPage;

		public bool IsRetrievingNextPage
		{
			get => _isRetrievingNextPage;
			set => SetProperty(ref _isRetrievingNextPage, value);
		}
		private ObservableCollection<GroupingCollection<FSDocumentCellModel>> _documents;

		public ObservableCollection<GroupingCollection<FSDocumentCellModel>> Documents
		{
			get => _documents;
			set => SetProperty(ref _documents, value);
		}
		private DocumentListParameter _parameter;

		public DocumentListParameter Parameter
		{
			get => _parameter;
			set => SetProperty(ref _parameter, value);
		}

		private ConnectionTitlebarViewModel _titleBar;

		public ConnectionTitlebarViewModel TitleBar
		{
			get => _titleBar;
			private set => SetProperty(ref _titleBar, value);
		}

		private ICommand _nextPageCommand;

		public ICommand NextPageCommand
		{
			get => _nextPageCommand;
			set => SetProperty(ref _nextPageCommand, value);
		}

		public void HandleNextPage()
		{
			// Paging waits until the first load has finished, so a scroll event during that load
			// cannot request a next page before the first page exists, nor a second one while a
			// page is fetched, nor one past the end of the list.
			if (_initialized && !IsEndOfList && !IsRetrievingNextPage)
			{
				IsRetrievingNextPage = true;
				GetData(true);
			}
		}

		/// <summary>
		/// A first-page call sets the loading state, resets the end-of-list flag and empties the
		/// list; a next-page call keeps existing groups and appends to them. Both paths finish by
		/// clearing the busy flags and setting _initialized.
		/// </summary>
		private async void GetData(bool isNext = false)
		{
			if (!isNext)
			{
				IsLoading = true;
				IsEndOfList = false;
				Documents.Clear();
			}

			if (Parameter != null && Parameter.MainCard != null)
			{
				// Starts as an empty result and is replaced by whichever repository call the
				// branch makes.
				RepositoryResult<IEnumerable<Models.DocumentListItem>> result =
					new RepositoryResult<IEnumerable<Models.DocumentListItem>>();
				if (Parameter.IsContracts)
				{
					if (isNext)
					{
						result = await _documentRepository.GetNextContracts(Parameter.MainCard.RequestID,
							Parameter.MainCard.Division);
					}
					else
					{
						result = await _documentRepository.GetContracts(Parameter.MainCard.RequestID,
							Parameter.MainCard.Division);
					}
				}
				else
				{
					if (isNext)
					{
						result = await _documentRepository.GetNextDocumentsByJobHeader(Parameter.MainCard.JobHeaderID);
					}
					else
					{
						result = await _documentRepository.GetDocumentsByJobHeader(Parameter.MainCard.JobHeaderID);
					}
				}

				if (result.Type == RepositoryResultType.Ok)
				{
					// Contracts arrive in a single page, so the list ends at once; documents end
					// when a page holds fewer than 20 items, e.g. 19 items stop paging while 20
					// allow one more request.
					IsEndOfList = Parameter.IsContracts || result.Data.Count() < 20;
					foreach (var item in result.Data)
					{
						var groupTitle = Utilities.GroupNameFromDate(item.Date);
						// Matching by header lets next-page items join a group an earlier page
						// created, instead of adding a second section with the same title.
						var group = Documents.FirstOrDefault(g => g.GroupHeader == groupTitle);
						if (group == null)
						{
							group = new GroupingCollection<FSDocumentCellModel>(groupTitle);
							Documents.Add(group);
						}
						
						var cell = new FSDocumentCellModel(item);
						// An item counts as downloaded whenever LastDownloaded has a value.
						cell.SetDownloaded(item.LastDownloaded.HasValue);
						cell.ActionTappedEvent += ItemActionTappedEvent;
						cell.CellTappedEvent += ItemOnCellTappedEvent;

						group.Add(cell);
					}

				}
				else
				{
					// Only authentication exceptions are passed to HandleException; any result
					// that is not Ok just ends paging.
					if (result.Type == RepositoryResultType.WithError)
					{
						if (result.Exception is CalvetroAuthenticationException ex)
						{
							await CyveTix.App.Helpers.Utilities.HandleException(ex);
						}
					}

					IsEndOfList = true;
				}
			}
			else
			{
				var result = new RepositoryResult<IEnumerable<Models.DocumentListItem>>();
				// Repository items of this type are converted into Models.DocumentListItem below
				// so both branches build cells the same way.
				List<DocumentListItem> documentsData = new List<DocumentListItem>();
				List<Models.DocumentListItem> documents = new List<Models.DocumentListItem>();
				if (!string.IsNullOrEmpty(searchTerm))
				{
					if (isNext)
					{
						documentsData = await _repository.SearchNextDocumentsAsync(searchTerm, false, null);
					}
					else
					{
						documentsData = await _repository.SearchDocumentsAsync(searchTerm, false, null);
						Documents= new ObservableCollection<GroupingCollection<FSDocumentCellModel>>();
					}
				}
				else
				{
					if (isNext)
					{
						documentsData = await _repository.GetNextRecentDocuments();
					}
					else
					{
						documentsData = await _repository.GetRecentDocuments();
					}
				}

				if (documentsData != null)
				{
					// Offline documents are read once per page and matched by ID to carry their
					// LastDownloaded value onto the converted item.
					var downloadedDocuments = await _documentRepository.GetOfflineDocuments();
					foreach (var item in documentsData)
					{
						var downloadedItem = downloadedDocuments.FirstOrDefault(o => o.ID.Equals(item.Id));
						var document = new Models.DocumentListItem()
						{
							Subject = item.Subject,
							ID = item.Id,
							Date = item.ModifiedDate
						};
						if (downloadedItem != null)
						{
							document.LastDownloaded = downloadedItem.LastDownloaded;
						}

						documents.Add(document);
					}
				}

				// This branch always reports Ok: a null repository result yields an empty page,
				// which then ends paging through the 20-item check.
				result.Data = documents;
				result.Type = RepositoryResultType.Ok;
				IsEndOfList = result.Data.Count() < 20;
				
				// All items go into one group titled with the translated "Documents", found again
				// by title on later pages so pages keep appending to it.
				if (_fromFiles)
				{
					var title = Translator.Translate("8550", "Documents");
					var group = Documents.FirstOrDefault(g => g.GroupHeader == title);
					if (group == null)
					{
						group = new GroupingCollection<FSDocumentCellModel>(title);
						Documents.Add(group);
					}
					
					foreach (var item in result.Data)
					{
						
						var cell = new FSDocumentCellModel(item);
						cell.SetDownloaded(item.LastDownloaded.HasValue);
						cell.ActionTappedEvent += ItemActionTappedEvent;
						cell.CellTappedEvent += ItemOnCellTappedEvent;

						group.Add(cell);
					}
				}
				else
				{
					foreach (var item in result.Data)
					{
						var groupTitle = Utilities.GroupNameFromDate(item.Date);
						var group = Documents.FirstOrDefault(g => g.GroupHeader == groupTitle);
						if (group == null)
						{
							group = new GroupingCollection<FSDocumentCellModel>(groupTitle);
							Documents.Add(group);
						}
						
						var cell = new FSDocumentCellModel(item);
						cell.SetDownloaded(item.LastDownloaded.HasValue);
						cell.ActionTappedEvent += ItemActionTappedEvent;
						cell.CellTappedEvent += ItemOnCellTappedEvent;

						group.Add(cell);
					}
				}
			}

			// Clearing this flag lets HandleNextPage request the next page; CheckNoDataFound
			// receives the number of groups, not items.
			IsRetrievingNextPage = false;
			SearchOverlay?.SetBusy(false);
			CheckNoDataFound(Documents.Count);
			IsLoading = false;
			_initialized = true;
		}

		/// <summary>
		/// Stores the tapped item, its contract flag and the main card in DocumentCache under the
		/// item's ID, then navigates with only that ID.
		/// </summary>
		private void ItemOnCellTappedEvent(object sender, Models.DocumentListItem e)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
			var document = new DocumentCacheData(e.ID)
			{
				Document = e,
				IsContracts = Parameter?.IsContracts ?? false,
				IsOnline = true,
				MainCard = Parameter?.MainCard
			};

			DocumentCache.SetDocument(document);
			_navigationService.NavigateToEntity<Guid>(nameof(Document), e.ID);
		}

		/// <summary>
		/// Runs only when the sender is a cell model; if fetching the document throws or returns
		/// null, the cell leaves its busy state and nothing is saved.
		/// </summary>
		private async void ItemActionTappedEvent(object sender, Models.DocumentListItem item)
		{
			var cell = sender as FSDocumentCellModel;
			Guid? requestID = null;
			Guid? JobHeaderID = null;
			var division = "";
			if (cell != null)
			{
				cell.SetBusy(true);
				Document document;
				try
				{
					document = await _repository.GetDocumentAsync(item.ID);
				}
				catch (Exception e)
				{
					document = null;
					await CyveTix.App.Helpers.Utilities.HandleException(e);
				}
				if (document == null)
				{
					cell.SetBusy(false);
					return;
				}
				if (Parameter != null)
				{
					if (Parameter.MainCard != null)
					{
						requestID = new Guid(Parameter.MainCard.RequestID);
						JobHeaderID = new Guid(Parameter.MainCard.JobHeaderID);
						division = Parameter.MainCard.Division;
					}
				}

				// Without a main card the document is saved with null request and job header IDs
				// and an empty division.
				_documentRepository.SaveLocalDocument(document, requestID, JobHeaderID,division, Parameter?.IsContracts ?? false);

				// Attachments are fetched one at a time, and any that return null bytes are
				// skipped without stopping the rest.
				var attachments = await _repository.GetAttachmentList(item.ID);
				if (attachments != null && attachments.Count > 0)
				{
					foreach (var attachment in attachments)
					{
						var attachmentBytes = await _repository.GetAttachmentAsync(item.ID, attachment.Id,
							attachment.AttachmentFileName);
						if (attachmentBytes != null)
						{
							_documentRepository.SaveLocalAttachment(attachmentBytes, attachment.AttachmentFileName, item.ID,
								attachment.Id);
						}
					}
				}
				// The broadcast makes other subscribed lists reload; this instance ignores it and
				// updates the tapped cell directly instead.
				MessagingCenter.Instance.Send<BaseViewModel>(this, "DocumentAdded");
				cell.SetDownloaded(true);
				cell.SetBusy(false);
			}
		}
	}
}
