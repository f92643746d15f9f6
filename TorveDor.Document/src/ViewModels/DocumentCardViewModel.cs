/*
 * Drives a document card screen: it loads one document by the Guid in Parameter, then builds title
 * bar buttons, a segmented bar, a side bar, a status area and an action panel from it. Whether the
 * segmented layout and action panel are used depends on SupportsDocumentFlow, a server-version
 * check repeated in most methods. OnInitialized calls GetData to fill _currentDocument, then
 * GetAttachments, which starts LoadPreview for each item; tap handlers later reuse the download
 * task stored on each AttachmentItem. After an edit, a messaging subscription sets NeedsRefresh,
 * and OnViewIsAppearing reloads the document and redraws through RefreshData. Repository calls are
 * cancelled when the view disappears, is destroyed or loading is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.Models.Chat;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.ViewModels.Chat;
using TorveDor.Document.Constants;
using TorveDor.Document.Controls.ViewModels;
using TorveDor.Document.Models;
using TorveDor.Document.Repositories;
using TorveDor.Document.Views;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorveDor.Document.ViewModels
{
	/// <summary>
	/// Passes itself to DocumentActionsContainerViewModel in the constructor; ActionBarAction is
	/// its IActionBarActions entry point for running a named action on the current document.
	/// </summary>
	public class DocumentCardViewModel : BaseViewModel, IDocumentCardViewModel, IActionBarActions
	{
		readonly ICoreApplicationInfo _applicationInfo;
		readonly ISettingsDataSource _settings;
		readonly IDocumentRepository _documentRepository;
		readonly INavigationService _navigationService;
		readonly IAttachmentRepository _attachmentRepository;

		/// <summary>
		/// Document on screen; null until GetData succeeds, then replaced by each later GetData and
		/// by the document returned from a server action in DoAction.
		/// </summary>
		protected Document.Models.Document _currentDocument;

		/// <summary>
		/// Properties picked out by SetDocumentFields so its loop can skip them. Each is null when
		/// the property is missing or has another generic type, because of the 'as' casts.
		/// RefreshData reads _titleField to rebuild the title.
		/// </summary>
		Document.Models.DocumentProperty<int?> _securityLevelField;
		Document.Models.DocumentProperty<string> _titleField;
		Document.Models.DocumentProperty<string> _bodyField;
		Document.Models.DocumentProperty<int?> _hidField;
		IDocumentProperty _typeField;
		/// <summary>
		/// Set at the end of OnInitialized; until then OnViewIsAppearing does not redraw the action
		/// panel and OnOrientationChanged does not realign its actions.
		/// </summary>
		bool _isInitialized;
		/// <summary>
		/// Set by OnLoadingCancelled so OnInitialized skips the not-found message when loading was
		/// cancelled, while still navigating back.
		/// </summary>
		bool _userCanceled;

		/// <summary>
		/// A new Command is created on every read of this property.
		/// </summary>
		public ICommand ItemTappedCommand => new Command<BaseEntityCellModel>(ItemTapped);

		#region Commands

		/// <summary>
		/// A cell whose property has an Entity navigates to that entity, using the raw value as its
		/// key. Otherwise, the Creator and Modifier cells built in SetDocumentFields open the
		/// Resource entity with the document's creator or modifier id. Other cells and items that
		/// are not ValueCellModel are ignored.
		/// </summary>
		void ItemTapped(BaseEntityCellModel obj)
		{
			if (obj is ValueCellModel)
			{
				var cellModel = (ValueCellModel)obj;
				// Cells with no Property, such as Creator and Modifier, fall through to the name
				// checks.
				if (cellModel.Property?.Entity != null)
				{
					_navigationService.NavigateToEntity(cellModel.Property.Entity, cellModel.Property.RawValue);
				}
				else if (cellModel.Name.Equals("Creator"))
				{
					AnalyticsCore.SendEvent(AnalyticsScreenName, "CreatorTapped");
					_navigationService.NavigateToEntity("Resource", _currentDocument.CreatorId);
				}
				else if (cellModel.Name.Equals("Modifier"))
				{
					AnalyticsCore.SendEvent(AnalyticsScreenName, "ModifierTapped");
					_navigationService.NavigateToEntity("Resource", _currentDocument.ModifierId);
				}
			}
		}

		public ICommand AttachmentsCommand => new Command(HandleAttachmentsTapped);

		void HandleAttachmentsTapped()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "AttachmentsButtonTapped");
			// Only the document id is passed to the attachments flyout.
			_navigationService.ShowFlyout<IDocumentAttachmentsViewModel>(_currentDocument.Id);
		}

		/// <summary>
		/// Settable command, assigned once in the constructor to HandleAttachmentSelectedCommand,
		/// unlike the expression-bodied commands that create a new instance on each read.
		/// </summary>
		ICommand _attachmentSelectedCommand;
		public ICommand AttachmentSelectedCommand
		{
			get => _attachmentSelectedCommand;
			set
			{
				if (Equals(_attachmentSelectedCommand, value))
					return;

				_attachmentSelectedCommand = value;
				OnPropertyChanged(nameof(AttachmentSelectedCommand));
			}
		}

		/// <summary>
		/// Opens a tapped attachment. OneDrive and VirtualDoc items that have a URL go to the
		/// system launcher. Other items use the bytes from the download started in LoadPreview,
		/// awaiting it if it is still running. Failing that, the bytes are copied from the item's
		/// stream image. IsLoading stays set for the duration.
		/// </summary>
		async void HandleAttachmentSelectedCommand(object noteItem)
		{
			if (noteItem is AttachmentItem item)
			{
				AnalyticsCore.SendEvent(AnalyticsScreenName, "AttachmentTapped");
				item.IsLoading = true;
				if ((item.AttachmentType == AttachmentType.OneDrive || item.AttachmentType == AttachmentType.VirtualDoc)
					&& !string.IsNullOrEmpty(item.AttachmentURL))
				{
					await Launcher.OpenAsync(new System.Uri(item.AttachmentURL));
				}
				else
				{
					// Awaiting the stored LoadPreviewTask returns the result of the download
					// already under way instead of starting a new one; a cancelled or failed
					// download throws here and goes to HandleException.
					if (item.LoadPreviewTask != null)
					{
						try
						{
							var attachmentBytes = await item.LoadPreviewTask;
							FileHelper.LaunchFile(attachmentBytes, item.AttachmentFileName);
						}
						catch (Exception ex)
						{
							await Utilities.HandleException(ex);
						}
					}
					else if (item.Image != null)
					{
						// Fallback for an item that has an Image but no preview task; the cast
						// expects a StreamImageSource, the kind ImageSource.FromStream produces in
						// LoadPreview.
						var image = item.Image as StreamImageSource;
						var stream = await image.Stream(CancellationToken.None);
						byte[] attachmentBytes;
						using (var ms = new MemoryStream())
						{
							// The whole stream is buffered into a byte array because
							// FileHelper.LaunchFile takes bytes.
							stream.CopyTo(ms);
							attachmentBytes = ms.ToArray();
						}

						FileHelper.LaunchFile(attachmentBytes, item.AttachmentFileName);
					}
				}
				item.IsLoading = false;
			}
		}

		public ICommand MoreCommand => new Command(HandleMoreCommand);

		/// <summary>
		/// Toggles the side bar; the analytics event name is chosen from the state before the
		/// toggle.
		/// </summary>
		void HandleMoreCommand()
		{
			if (!IsSideBarVisible)
			{
				AnalyticsCore.SendEvent(AnalyticsScreenName, "OpenSideBarTapped");
			}
			else
			{
				AnalyticsCore.SendEvent(AnalyticsScreenName, "CloseSideBarTapped");
			}
			OpenCloseSideBar(!IsSideBarVisible);
		}

		/// <summary>
		/// allowsMultipleExecutions lets repeated taps start new runs while one is still awaiting.
		/// The constructor captures one instance into EditButton; each later read creates another.
		/// </summary>
		public ICommand EditCommand => new AsyncCommand(HandleEditCommand, allowsMultipleExecutions: true);

		async Task HandleEditCommand()
		{
			// While an edit made elsewhere is waiting to be reloaded, editing is blocked until
			// OnViewIsAppearing has refreshed the document and cleared NeedsRefresh.
			if (NeedsRefresh)
				return;

			AnalyticsCore.SendEvent(AnalyticsScreenName, "EditTapped");

			// Only documents whose VersionType is "N" can be edited; any other value shows a
			// message and stops.
			if (!_currentDocument.VersionType.Equals("N"))
			{
				await Utilities.ShowMessage(Translator.Translate("4467"), Translator.TranslateToDo("Document types with versioning are not supported yet for editing."));
				return;
			}
			// Passes the current document together with the side-bar state and the identifier of
			// the selected segment.
			await _navigationService.NavigateTo<IDocumentEditViewModel>(new DocumentEditParameter
																		{
																			CurrentDocument = _currentDocument,
																			IsSideBarOpen = IsSideBarVisible,
																			SelectedTab = Segments.GetSelectedIdentifier()
																		});
		}

		public ICommand InfoCommand => new Command(HandleInfoCommand);

		/// <summary>
		/// Loads the document first if no load has completed yet, then shows the info flyout;
		/// errors from either step go to HandleException.
		/// </summary>
		async void HandleInfoCommand()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "InfoButtonTapped");
			try
			{
				if (_currentDocument == null)
					_currentDocument = await _documentRepository.GetDocumentAsync(Parameter);
				await _navigationService.ShowFlyout<IDocumentInfoViewModel>(_currentDocument);
			}
			catch (Exception ex)
			{
				await Utilities.HandleException(ex);
			}
		}

		public ICommand ActionsCommand => new Command(HandleActionsCommand);

		/// <summary>
		/// Realigns the panel's actions, then shows that same ActionPanel instance in a transparent
		/// flyout.
		/// </summary>
		void HandleActionsCommand()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "ActionsButtonTapped");
			ActionPanel.AlignActions();
			_navigationService.ShowTransparentFlyout<IDocumentActionsPopupViewModel>(ActionPanel);
		}
		#endregion

		#region Injection
		/// <summary>
		/// Builds everything that does not depend on the document: title bar, segmented bar, action
		/// panel, buttons and the NotesRefresh subscription. The segments themselves are added
		/// later in OnInitialized, once the server version, the device idiom and the document's
		/// attachment use are known.
		/// </summary>
		public DocumentCardViewModel(IDocumentRepository documentRepository, IAttachmentRepository attachmentRepository, INavigationService navigationService, ICoreApplicationInfo applicationInfo, ISettingsDataSource settings) 
		{
			_applicationInfo = applicationInfo;
			_settings = settings;
			_documentRepository = documentRepository;
			_navigationService = navigationService;
			_attachmentRepository = attachmentRepository;

			AnalyticsScreenName = "DocumentCard";

			Titlebar = new TitlebarViewModel(Translator.Translate("7226"), true, false);

			Segments = new SegmentedBarViewModel();
			Segments.ShowHideCaptions(!Device.Idiom.Equals(TargetIdiom.Phone)); //When device is a Phone do not show captions
			Segments.SelectionChanged += Segments_SelectionChanged;

			ActionPanel = new DocumentActionsContainerViewModel(this, _applicationInfo);

			AttachmentSelectedCommand = new Command<object>(HandleAttachmentSelectedCommand);

			// Any DocumentEditViewModel sending NotesRefresh only marks this card as stale; the
			// reload itself happens in OnViewIsAppearing.
			MessagingCenter.Subscribe<DocumentEditViewModel>(this, "NotesRefresh", (sender) => { NeedsRefresh = true; });

			// Each button keeps the command instance returned at this point, because the command
			// properties create new instances on later reads.
			EditButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Edit)) { Command = EditCommand };

			SideBarButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.OpenSideBar)) { Command = MoreCommand };

			ActionsButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.VerticalDots), "", false, true) { Command = ActionsCommand };

			AttachmentsButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.PaperClip), isSmall: true, isFilled: false) { Command = AttachmentsCommand };
		}
		#endregion

		#region BaseViewModel

		/// <summary>
		/// Cancels outstanding repository work before the base teardown runs.
		/// </summary>
		public override void OnViewDestroyed()
		{
			_attachmentRepository.Cancel();
			_documentRepository.Cancel();
			base.OnViewDestroyed();
		}

		/// <summary>
		/// Builds the screen in a fixed order: layout flags and the phone Body segment, then
		/// GetData, then the attachments segment or counter, title, action bar, title-bar buttons
		/// and finally the side-bar tip. If no document was loaded, it shows a message unless the
		/// user cancelled, then navigates back. Being async void, callers do not wait for it, and
		/// IsLoading is cleared only when it runs to the end.
		/// </summary>
		protected override async void OnInitialized()
		{
			base.OnInitialized();

			if (SupportsDocumentFlow())
			{
				// Attachments is created only in document-flow mode; GetAttachments and
				// IsVirtualDocument both treat a null collection as having no attachments.
				Attachments = new ObservableRangeCollection<AttachmentItem>();
				AttachmentsButtonVisible = false;
				AreSegmentsVisible = true;

				// On phones the body gets its own segment and is selected at once; on other idioms
				// no Body segment is added.
				if (Device.Idiom.Equals(TargetIdiom.Phone))
				{
					Segments.AddSegment((int)SegmentNames.Body, Translator.Translate("39284"), SvgIconLoader.GetStream(CoreIcons.Document));

					Segments.SelectSegment((int)SegmentNames.Body);
					// Called directly with a null sender, so the handler sets visibility without
					// sending the BodySegmentTapped event.
					Segments_SelectionChanged(null, (int)SegmentNames.Body);
				}
			}
			else
			{
				AttachmentsButtonVisible = true;
				AreSegmentsVisible = false;
			}

			IsContentVisible = true;

			// Every later step reads _currentDocument, which GetData leaves null when Parameter is
			// empty or the first load fails.
			await GetData();

			if (_currentDocument == null)
			{
				if (!_userCanceled)
					await Utilities.ShowMessage(Translator.Translate("4467"), Translator.Translate("43415"));
				await _navigationService.GoBack();
				return;
			}

			if (_currentDocument.UseAttachments)
			{
				if (SupportsDocumentFlow())
				{
					// The attachments segment must exist before GetAttachments runs, because
					// GetAttachments looks it up to set its unread count.
					Segments.AddSegment((int)SegmentNames.Attachments, Translator.Translate("445"), SvgIconLoader.GetStream(CoreIcons.PaperClip), (Color)Application.Current.Resources["SecundaryAccentColor"], (Color)Application.Current.Resources["ButtonForeground"], true);
					// Off phones the attachments segment is selected by default.
					if (!Device.Idiom.Equals(TargetIdiom.Phone))
					{
						Segments.SelectSegment((int)SegmentNames.Attachments);
						Segments_SelectionChanged(null, (int)SegmentNames.Attachments);
					}
					GetAttachments();
				}
				else
				{
					// Without document flow there are no segments, so the attachment count is
					// shown on the round attachments button instead.
					AttachmentsButton.SetCounter(_currentDocument.AttachmentCount);
				}
			}

			var subjectProperty = _currentDocument.Properties.FirstOrDefault(p => p.Name.Equals("Subject"));
			if (subjectProperty != null)
			{
				TitleCell = new ValueCellModel(subjectProperty);
				TitleLabel = subjectProperty.RawValue.ToString();
			}

			if (SupportsDocumentFlow())
			{
				ActionPanel.SetMode(CardMode.View);
				ActionPanel.Redraw(_currentDocument, IsVirtualDocument());
				IsActionBarVisible = true;

				Segments.AddSegment((int)SegmentNames.Properties, Translator.Translate("4637"), SvgIconLoader.GetStream(CoreIcons.CircleInfo));
				if (!Device.Idiom.Equals(TargetIdiom.Phone))
				{
					Titlebar?.AddRightButton(SideBarButton);
				}
				else
				{
					Titlebar?.AddRightButton(ActionsButton);
				}

				// The Edit button is offered only when exactly one action is named Save and no
				// attachment is OneDrive or VirtualDoc; a null Actions makes the comparison false.
				if (!IsVirtualDocument() && _currentDocument.Actions?.Count((d) => d.Name.Equals("Save")) == 1)
				{
					Titlebar?.AddRightButton(EditButton);
				}
			}
			else
			{
				// Without document flow, an info button opens the info flyout in place of the side
				// bar or actions popup.
				Titlebar?.AddRightButton(SvgIconLoader.GetStream(CoreIcons.VerticalDots), Translator.Translate("4637"), InfoCommand);

				if (_currentDocument.Actions?.Count((act) => act.Name.Equals("Save")) == 1)
				{
					Titlebar?.AddRightButton(EditButton);
				}
			}

			// The side-bar tip appears only in document-flow mode, only off phones, and only while
			// its id is missing from TipsRead.
			if (SupportsDocumentFlow() && !_settings.TipsRead.Contains(DocumentTooltips.ThereIsASidebar))
			{
				if (!Device.Idiom.Equals(TargetIdiom.Phone))
				{
					ShowTip(DocumentTooltips.ThereIsASidebar, Translator.TranslateToDo("You can find properties and attachments in this sidebar!"), LayoutOptions.End, LayoutOptions.Start, new Thickness(0, 48, 16, 0), TipHelper.TipDirection.Up, LayoutOptions.End, -40);
				}
			}

			// Set last, so the appearing and orientation handlers touch the action panel only
			// after the whole setup has finished.
			IsLoading = false;
			_isInitialized = true;
		}

		/// <summary>
		/// Cancels pending document repository calls when the view leaves the screen; the
		/// attachment repository is cancelled only in OnViewDestroyed.
		/// </summary>
		protected override void OnViewIsDisappearing(object sender, EventArgs e)
		{
			base.OnViewIsDisappearing(sender, e);

			_documentRepository.Cancel();
		}

		public override void OnLoadingCancelled()
		{
			base.OnLoadingCancelled();
			_documentRepository.Cancel();
			_userCanceled = true;
		}

		/// <summary>
		/// After initialization in document-flow mode, the action panel shows loading and is
		/// redrawn at the end, so it reflects any document reloaded here. A pending NeedsRefresh
		/// reloads the document, attachments and derived fields, with the edit button disabled
		/// meanwhile.
		/// </summary>
		protected override async void OnViewIsAppearing(object sender, EventArgs e)
		{
			base.OnViewIsAppearing(sender, e);
			var updateActionBar = false;

			if (_isInitialized && SupportsDocumentFlow())
			{
				updateActionBar = true;
				if (ActionPanel != null)
					ActionPanel.IsLoading = true;
			}

			// NeedsRefresh is cleared only after the reload, so HandleEditCommand stays blocked
			// while the reload runs.
			if (NeedsRefresh)
			{
				EditButton?.SetEnabled(false);
				await GetData();
				GetAttachments();
				RefreshData();
				NeedsRefresh = false;
				EditButton?.SetEnabled(true);
			}

			if (updateActionBar)
			{
				ActionPanel?.Redraw(_currentDocument, IsVirtualDocument());
				ActionPanel.IsLoading = false;
			}
		}

		/// <summary>
		/// Column spans follow idiom and orientation: non-phone 3 in landscape and 2 in portrait,
		/// phone 4 and 3. Off phones, captions follow orientation, replacing the idiom-based choice
		/// made in the constructor.
		/// </summary>
		public override void OnOrientationChanged(Orientation orientation)
		{
			base.OnOrientationChanged(orientation);

			if (!SupportsDocumentFlow())
				return;

			if (!Device.Idiom.Equals(TargetIdiom.Phone))
			{
				ActionPanel.ColumnSpan = orientation == Orientation.Landscape ? 3 : 2;
				Segments?.ShowHideCaptions(orientation == Orientation.Landscape);
			}
			else
			{
				ActionPanel.ColumnSpan = orientation == Orientation.Landscape ? 4 : 3;
			}

			// Realignment is skipped until OnInitialized has finished.
			if (_isInitialized)
			{
				ActionPanel.AlignActions();
			}
		}
		#endregion
		#region Properties

		public CollectionView AttachmentsList { get; set; }

		ObservableRangeCollection<AttachmentItem> _attachments;
		/// <summary>
		/// Range collection, so GetAttachments can add all items in a single AddRange call.
		/// </summary>
		public ObservableRangeCollection<AttachmentItem> Attachments
		{
			get => _attachments;
			set
			{
				if (Equals(_attachments, value))
					return;

				_attachments = value;
				OnPropertyChanged(nameof(Attachments));
			}
		}

		ValueCellModel _titleCell;
		public ValueCellModel TitleCell
		{
			get => _titleCell;
			set
			{
				if (Equals(_titleCell, value))
					return;

				_titleCell = value;
				OnPropertyChanged(nameof(TitleCell));
			}
		}

		string _titleLabel;
		public string TitleLabel
		{
			get => _titleLabel;
			set
			{
				if (string.Equals(_titleLabel, value, StringComparison.Ordinal))
					return;

				_titleLabel = value;
				OnPropertyChanged(nameof(TitleLabel));
			}
		}

		ObservableCollection<BaseEntityCellModel> _documentFields;
		public ObservableCollection<BaseEntityCellModel> DocumentFields
		{
			get => _documentFields;
			set
			{
				if (Equals(_documentFields, value))
					return;

				_documentFields = value;
				OnPropertyChanged(nameof(DocumentFields));
			}
		}

		bool _isAttachmentsVisible;
		public bool IsAttachmentsVisible
		{
			get => _isAttachmentsVisible;
			set
			{
				if (_isAttachmentsVisible == value)
					return;

				_isAttachmentsVisible = value;
				OnPropertyChanged(nameof(IsAttachmentsVisible));
			}
		}

		bool _isPropertiesVisible;
		public bool IsPropertiesVisible
		{
			get => _isPropertiesVisible;
			set
			{
				if (_isPropertiesVisible == value)
					return;

				_isPropertiesVisible = value;
				OnPropertyChanged(nameof(IsPropertiesVisible));
			}
		}

		bool _noAttachmentsVisible;
		public bool NoAttachmentsVisible
		{
			get => _noAttachmentsVisible;
			set
			{
				if (_noAttachmentsVisible == value)
					return;

				_noAttachmentsVisible = value;
				OnPropertyChanged(nameof(NoAttachmentsVisible));
			}
		}

		bool _isContentVisible;
		public bool IsContentVisible
		{
			get => _isContentVisible;
			set
			{
				if (_isContentVisible == value)
					return;

				_isContentVisible = value;
				OnPropertyChanged(nameof(IsContentVisible));
			}
		}

		/// <summary>
		/// Created once in the constructor and never replaced.
		/// </summary>
		public DocumentActionsContainerViewModel ActionPanel { get; }

		SegmentedBarViewModel _segments;
		public SegmentedBarViewModel Segments
		{
			get => _segments;
			set
			{
				if (Equals(_segments, value))
					return;

				_segments = value;
				OnPropertyChanged(nameof(Segments));
			}
		}

		SingleViewCellContainer _title;
		public SingleViewCellContainer Title
		{
			get => _title;
			set
			{
				if (Equals(_title, value))
					return;

				_title = value;
				OnPropertyChanged(nameof(Title));
			}
		}

		bool _isActionBarVisible;
		public bool IsActionBarVisible
		{
			get => _isActionBarVisible;
			set
			{
				if (_isActionBarVisible == value)
					return;

				_isActionBarVisible = value;
				OnPropertyChanged(nameof(IsActionBarVisible));
			}
		}

		bool _areSegmentsVisible;
		public bool AreSegmentsVisible
		{
			get => _areSegmentsVisible;
			set
			{
				if (_areSegmentsVisible == value)
					return;

				_areSegmentsVisible = value;
				OnPropertyChanged(nameof(AreSegmentsVisible));
			}
		}

		bool _attachmentsButtonVisible;
		public bool AttachmentsButtonVisible
		{
			get => _attachmentsButtonVisible;
			set
			{
				if (_attachmentsButtonVisible == value)
					return;

				_attachmentsButtonVisible = value;
				OnPropertyChanged(nameof(AttachmentsButtonVisible));
			}
		}

		RoundButtonViewModel _attachmentsButton;
		public RoundButtonViewModel AttachmentsButton
		{
			get => _attachmentsButton;
			set
			{
				if (Equals(_attachmentsButton, value))
					return;

				_attachmentsButton = value;
				OnPropertyChanged(nameof(AttachmentsButton));
			}
		}

		bool _isFetching;
		public bool IsFetching
		{
			get => _isFetching;
			set
			{
				if (_isFetching == value)
					return;

				_isFetching = value;
				OnPropertyChanged(nameof(IsFetching));
			}
		}

		WebViewSource _source;
		public WebViewSource Source
		{
			get => _source;
			set
			{
				if (Equals(_source, value))
					return;

				_source = value;
				OnPropertyChanged(nameof(Source));
			}
		}

		/// <summary>
		/// Id of the document to show. Guid.Empty makes GetData return at once, so OnInitialized
		/// then treats the document as not found.
		/// </summary>
		Guid _parameter;
		public Guid Parameter
		{
			get => _parameter;
			set
			{
				if (_parameter == value)
					return;

				_parameter = value;
				OnPropertyChanged(nameof(Parameter));
			}
		}

		IconLabelButtonViewModel _infoButton;
		public IconLabelButtonViewModel InfoButton
		{
			get => _infoButton;
			set
			{
				if (Equals(_infoButton, value))
					return;

				_infoButton = value;
				OnPropertyChanged(nameof(InfoButton));
			}
		}

		IconLabelButtonViewModel _editButton;
		public IconLabelButtonViewModel EditButton
		{
			get => _editButton;
			set
			{
				if (Equals(_editButton, value))
					return;

				_editButton = value;
				OnPropertyChanged(nameof(EditButton));
			}
		}

		public TitlebarViewModel Titlebar { get; }

		bool _needsRefresh;
		/// <summary>
		/// Set by the NotesRefresh message and cleared by OnViewIsAppearing after reloading; only
		/// this class can change it.
		/// </summary>
		public bool NeedsRefresh
		{
			get => _needsRefresh;
			private set
			{
				if (_needsRefresh == value)
					return;

				_needsRefresh = value;
				OnPropertyChanged(nameof(NeedsRefresh));
			}
		}

		IconLabelButtonViewModel _sideBarButton;
		public IconLabelButtonViewModel SideBarButton
		{
			get => _sideBarButton;
			set
			{
				if (Equals(_sideBarButton, value))
					return;

				_sideBarButton = value;
				OnPropertyChanged(nameof(SideBarButton));
			}
		}

		/// <summary>
		/// Width of the side-bar grid column, set by OpenCloseSideBar: one star when open, zero
		/// absolute when closed.
		/// </summary>
		GridLength _sideBarColumn;
		public GridLength SideBarColumn
		{
			get => _sideBarColumn;
			set
			{
				if (Equals(_sideBarColumn, value))
					return;

				_sideBarColumn = value;
				OnPropertyChanged(nameof(SideBarColumn));
			}
		}

		bool _isSideBarVisible;
		/// <summary>
		/// Also raises a change notification for MoreCommand, so bindings re-read that property and
		/// receive a new Command instance.
		/// </summary>
		public bool IsSideBarVisible
		{
			get => _isSideBarVisible;

			set
			{
				if (_isSideBarVisible == value)
					return;

				_isSideBarVisible = value;
				OnPropertyChanged(nameof(MoreCommand));
				OnPropertyChanged(nameof(IsSideBarVisible));
			}
		}

		IconLabelButtonViewModel _actionsButton;
		public IconLabelButtonViewModel ActionsButton
		{
			get => _actionsButton;
			set
			{
				if (Equals(_actionsButton, value))
					return;

				_actionsButton = value;
				OnPropertyChanged(nameof(ActionsButton));
			}
		}

		Stream _statusIcon;
		public Stream StatusIcon
		{
			get => _statusIcon;
			set
			{
				if (Equals(_statusIcon, value))
					return;

				_statusIcon = value;
				OnPropertyChanged(nameof(StatusIcon));
			}
		}

		string _statusLabel;
		public string StatusLabel
		{
			get => _statusLabel;
			set
			{
				if (string.Equals(_statusLabel, value, StringComparison.Ordinal))
					return;

				_statusLabel = value;
				OnPropertyChanged(nameof(StatusLabel));
			}
		}

		/// <summary>
		/// Calls SvgIconLoader.GetStream again on every read.
		/// </summary>
		public Stream CheckOutIcon => SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Checkout);
		public string CheckOutLabel => Translator.Translate("315").ToUpperInvariant();

		bool _isCheckedOut;
		/// <summary>
		/// Also notifies the two derived status visibility properties, which are computed from this
		/// flag and IsUniqueStatus.
		/// </summary>
		public bool IsCheckedOut
		{
			get => _isCheckedOut;
			set
			{
				if (_isCheckedOut == value)
					return;

				_isCheckedOut = value;
				OnPropertyChanged(nameof(IsStatusAreaVisible));
				OnPropertyChanged(nameof(IsSeparatorBetweenStatusVisible));
				OnPropertyChanged(nameof(IsCheckedOut));
			}
		}

		bool _isUniqueStatus;
		public bool IsUniqueStatus
		{
			get => _isUniqueStatus;
			set
			{
				if (_isUniqueStatus == value)
					return;

				_isUniqueStatus = value;
				OnPropertyChanged(nameof(IsStatusAreaVisible));
				OnPropertyChanged(nameof(IsSeparatorBetweenStatusVisible));
				OnPropertyChanged(nameof(IsUniqueStatus));
			}
		}

		/// <summary>
		/// The separator shows only when the check-out marker and a separate status are both shown;
		/// the status area shows when either one is.
		/// </summary>
		public bool IsSeparatorBetweenStatusVisible => IsCheckedOut && IsUniqueStatus;
		public bool IsStatusAreaVisible => IsUniqueStatus || IsCheckedOut;

		#endregion

		#region Methods

		/// <summary>
		/// Document-flow layout requires a server version of at least DocumentFlowMinimalVersion;
		/// the check is repeated on every call.
		/// </summary>
		bool SupportsDocumentFlow()
		{
			return _applicationInfo.ServerVersion >= DocumentConstants.DocumentFlowMinimalVersion;
		}

		/// <summary>
		/// The document counts as virtual when any loaded attachment item is OneDrive or
		/// VirtualDoc; with no Attachments collection the result is false.
		/// </summary>
		bool IsVirtualDocument()
		{
			if (Attachments == null)
				return false;
			return Attachments.Any((a) => a.AttachmentType == AttachmentType.OneDrive || a.AttachmentType == AttachmentType.VirtualDoc);
		}

		/// <summary>
		/// Rebuilds Attachments from _currentDocument.Attachments, choosing icon, colour and image
		/// flag by file extension. It then starts LoadPreview for each item and sets the segment's
		/// unread count and the empty-state flag. It does nothing without a document, when the
		/// document does not use attachments, or when Attachments was never created.
		/// </summary>
		void GetAttachments()
		{
			if (_currentDocument == null)
				return;
			if (!_currentDocument.UseAttachments)
				return;
			if (Attachments == null)
				return;

			// Cleared first so that a refresh does not duplicate items.
			Attachments.Clear();

			var items = new ObservableCollection<AttachmentItem>();
			_currentDocument.Attachments.ForEach((a) => {
				var props = AttachmentVisualHelper.GetAttachmentVisualModelByExtension(a.AttachmentFileExtension);
				items.Add(new AttachmentItem {
					AttachmentId = a.Id,
					AttachmentFileName = a.AttachmentFileName,
					IsLoading = false,
					AttachmentIconColor = props.Color,
					AttachmentIconSource = props.Icon,
					IsImage = props.IsImage,
					IsAttachment = !props.IsImage,
					AttachmentType = a.AttachmentType,
					AttachmentURL = a.AttachmentURL
				});
			});

			Attachments.AddRange(items, NotifyCollectionChangedAction.Add);

			if (_currentDocument != null)
			{
				// load real attachments
				foreach (var a in items.Where((i) => i.IsImage || i.IsAttachment))
				{
					LoadPreview(a);
				}
			}

			// Relies on the Attachments segment added in OnInitialized; for example, 3 attachments
			// give an unread count of 3 and hide the empty-state view.
			var attachmentSegment = Segments.Segments.FirstOrDefault(x => x.Identifier == (int)SegmentNames.Attachments);
			attachmentSegment.UnreadCount = items.Count;
			NoAttachmentsVisible = items.Count == 0;
		}

		/// <summary>
		/// Maps a segment identifier to panel visibility. A null sender marks a call from this
		/// class and skips analytics. Choosing Attachments for a document without attachment
		/// support shows the properties instead. Only the Body case sets IsContentVisible; the
		/// others leave it unchanged.
		/// </summary>
		void Segments_SelectionChanged(object sender, int e)
		{
			switch (e)
			{
				case (int)SegmentNames.Body: //Doc body
					if (sender != null)
					{
						AnalyticsCore.SendEvent(AnalyticsScreenName, "BodySegmentTapped");
					}
					IsAttachmentsVisible = false;
					IsPropertiesVisible = false;
					IsContentVisible = true;
					break;
				case (int)SegmentNames.Attachments: //Document attachments
					if (sender != null)
					{
						AnalyticsCore.SendEvent(AnalyticsScreenName, "AttachmentsSegmentTapped");
					}
					if (_currentDocument != null && _currentDocument.UseAttachments)
					{
						IsAttachmentsVisible = true;
						IsPropertiesVisible = false;
					}
					else
					{
						IsAttachmentsVisible = false;
						IsPropertiesVisible = true;
						SetDocumentFields(_currentDocument);
					}
					break;
				case (int)SegmentNames.Properties: //Document info
					if (sender != null)
					{
						AnalyticsCore.SendEvent(AnalyticsScreenName, "InfoSegmentTapped");
					}
					IsAttachmentsVisible = false;
					IsPropertiesVisible = true;
					SetDocumentFields(_currentDocument);
					break;
			}
		}

		/// <summary>
		/// Derives the status area from _currentDocument. IsUniqueStatus holds for any status other
		/// than CheckedOut, and an icon is chosen for Draft, Active and the status value 100. Any
		/// other status keeps the previous icon. IsCheckedOut follows whether CheckedOutDate has a
		/// value.
		/// </summary>
		void RedrawStatus()
		{
			if (_currentDocument != null)
			{
				IsUniqueStatus = _currentDocument.Status != (int)DocumentStatus.CheckedOut;

				if (_currentDocument.Status == (int)DocumentStatus.Draft)
				{
					StatusIcon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Draft);
				}
				else if (_currentDocument.Status == (int)DocumentStatus.Active)
				{
					StatusIcon = SvgIconLoader.GetStream(CoreIcons.OK);
				}
				else if (_currentDocument.Status == 100)
				{
					StatusIcon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Archive);
				}

				StatusLabel = _currentDocument.StatusDescription?.ToUpperInvariant();
				IsCheckedOut = _currentDocument.CheckedOutDate.HasValue;
			}
		}

		/// <summary>
		/// Rebuilds DocumentFields in a fixed order: HID, Creator, Modifier, Type and SecurityLevel
		/// come first. After them come the remaining properties, leaving out the ones picked out
		/// above, a fixed list of owner and rights names, properties with HasNoRights and empty
		/// ones. It does nothing without document flow.
		/// </summary>
		void SetDocumentFields(Document.Models.Document document)
		{
			if (SupportsDocumentFlow())
			{
				DocumentFields = new ObservableCollection<BaseEntityCellModel>();

				// HID is shown through HIdStringFromInt rather than as a raw integer; with a null
				// value the cell keeps the value ValueCellModel gives it.
				_hidField = document.Properties.FirstOrDefault((p) => p.Name.Equals("HID")) as Document.Models.DocumentProperty<int?>;
				if (_hidField != null)
				{
					var hidValueCell = new ValueCellModel(_hidField);
					if (_hidField.Value.HasValue)
						hidValueCell.Value = Utilities.HIdStringFromInt(_hidField.Value.Value);
					DocumentFields.Add(hidValueCell);
				}

				// Creator and Modifier cells have no Property, so ItemTapped recognises them by
				// Name to open the Resource entity.
				DocumentFields.Add(new ValueCellModel()
				{
					Name = "Creator",
					IsEnabled = true,
					Caption = Translator.Translate("257"),
					Value = $"{document.CreatorName} {DateHelper.DateTimeFromDate(document.CreatedDate)}"
				});

				DocumentFields.Add(new ValueCellModel()
				{
					Name = "Modifier",
					IsEnabled = true,
					Caption = Translator.Translate("373"),
					Value = $"{document.ModifierName} {DateHelper.DateTimeFromDate(document.ModifiedDate)}"
				});

				// _typeField is kept uncast and used only so the loop below can skip it; the Type
				// cell shows document.TypeName and is disabled.
				_typeField = document.Properties.FirstOrDefault((p) => p.Name.Equals("Type"));
				var typeCellModel = new ValueCellModel()
				{
					Caption = Translator.Translate("3801"),
					IsEnabled = false,
					Value = document.TypeName,
					Name = "Type"
				};
				DocumentFields.Add(typeCellModel);

				// When a property exists but has another generic type, the cast yields null, so
				// the property is not skipped below and can appear as an ordinary field.
				_securityLevelField = document.Properties.FirstOrDefault((p) => p.Name.Equals("SecurityLevel")) as Document.Models.DocumentProperty<int?>;
				_titleField = document.Properties.FirstOrDefault((p) => p.Name.Equals("Subject")) as Document.Models.DocumentProperty<string>;
				_bodyField = document.Properties.FirstOrDefault((p) => p.Name.Equals("Body")) as Document.Models.DocumentProperty<string>;

				if (_securityLevelField != null)
				{
					DocumentFields.Add(new ValueCellModel(_securityLevelField));
				}
				foreach (IDocumentProperty field in document.Properties)
				{
					// Reference comparisons against the properties picked out above.
					if (field != _hidField
						&& field != _securityLevelField
						&& field != _typeField
						&& field != _bodyField
						&& field != _titleField)
					{
						// The list is rebuilt for each property, and List.Contains matches names
						// case-sensitively.
						var excludedFields = new List<string>()
						{
							"Owner",
							"ViewRightsType",
							"ViewRightsTypeValue",
							"ViewRightTypeRoleLevel",
							"ViewRightTypeRoleRefPoint",
							"TypeEditRightsType",
							"TypeEditRightsTypeValue",
							"TypeEditRightTypeRoleLevel",
							"TypeEditRightTypeRoleRefPoint"
						};

						if (!excludedFields.Contains(field.Name) && !field.HasNoRights && !field.IsEmpty())
						{
							DocumentFields.Add(new ValueCellModel(field));
						}
					}

				}
			}
		}

		/// <summary>
		/// Opening widens the column and marks the side bar visible before animating. Closing
		/// animates first and only then collapses the column, so the animation runs while the side
		/// bar is still laid out. The animation runs only when the current view is a
		/// DocumentCardTabletView.
		/// </summary>
		async void OpenCloseSideBar(bool open)
		{
			if (open)
			{
				SideBarButton.Icon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.CloseSideBar);
				SideBarColumn = new GridLength(1, GridUnitType.Star);
				IsSideBarVisible = true;
				if (_page.CurrentView is DocumentCardTabletView documentCardView)
				{
					await documentCardView.AnimateSideBar(open);
				}
			}
			else
			{
				SideBarButton.Icon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.OpenSideBar);
				if (_page.CurrentView is DocumentCardTabletView documentCardView)
				{
					await documentCardView.AnimateSideBar(open);
				}
				SideBarColumn = new GridLength(0, GridUnitType.Absolute);
				IsSideBarVisible = false;
			}
		}

		/// <summary>
		/// Stores the download task on the item before awaiting it, so
		/// HandleAttachmentSelectedCommand can await the same task instead of starting another. A
		/// cancelled download is swallowed and leaves Image unset; other errors go to
		/// HandleException. IsLoading is reset in every case.
		/// </summary>
		async void LoadPreview(AttachmentItem item)
		{
			item.IsLoading = true;

			item.LoadPreviewTask = _documentRepository.GetAttachmentAsync(_currentDocument.Id, item.AttachmentId, item.AttachmentFileName);
			try
			{
				var attachmentBytes = await item.LoadPreviewTask;

				// The factory makes a fresh MemoryStream over the same bytes each time the image
				// source is read.
				item.Image = ImageSource.FromStream(() => new MemoryStream(attachmentBytes));
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				await Utilities.HandleException(ex);
			}

			item.IsLoading = false;
		}

		/// <summary>
		/// Sets the web view URL, records the document as opened, loads it and redraws the status.
		/// It does nothing for an empty Parameter. On failure the exception is handled, and
		/// _currentDocument keeps its earlier value, which is null on the first load.
		/// </summary>
		async Task GetData()
		{
			if (Parameter == Guid.Empty)
				return;

			// Set before the load, so the URL is in place even when the load below fails.
			Source = new UrlWebViewSource { Url = _documentRepository.GetDocumentUrl(Parameter) };

			try
			{
				_documentRepository.RegisterDocumentOpened(Parameter.ToString());
				_currentDocument = await _documentRepository.GetDocumentAsync(Parameter);
				RedrawStatus();
			}
			catch (Exception ex)
			{
				await Utilities.HandleException(ex);
				return;
			}
		}

		/// <summary>
		/// Closes all open popups, then runs the action with the current document's properties.
		/// </summary>
		public async void ActionBarAction(DocumentAction action, bool goBackAfterwards = false)
		{
			string actionName = action.Name;

			AnalyticsCore.SendEvent(AnalyticsScreenName, actionName + "Tapped");

			await _navigationService.CloseAllPopups();

			await DoAction(actionName, _currentDocument.Properties, goBackAfterwards);
		}

		/// <summary>
		/// AddToChat, Edit and Refresh are handled locally. Any other name is sent to the
		/// repository with the document's id, type and properties, and the returned document
		/// replaces _currentDocument before RefreshData runs.
		/// </summary>
		async Task DoAction(string actionName, List<IDocumentProperty> properties, bool goBackAfterwards)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, actionName + "Tapped");

			if (actionName.Equals("AddToChat"))
			{
				var chatAttachment = new ChatAttachment(ChatAttachmentType.Document)
				{
					Key = _currentDocument.Id.ToString()
				};
				await _navigationService.ShowFlyout<IChatSelectionViewModel>(chatAttachment);
			}
			else if (actionName.Equals("Edit"))
			{
				await _navigationService.NavigateTo<IDocumentEditViewModel>(new DocumentEditParameter
																			{
																				CurrentDocument = _currentDocument
																			});
			}
			else if (actionName.Equals("Refresh"))
			{
				// Same reload sequence as the refresh path in OnViewIsAppearing.
				await GetData();
				GetAttachments();
				RefreshData();
			}
			else
			{
				// IsLoading is cleared whether or not the call fails; on failure _currentDocument
				// stays unchanged.
				IsLoading = true;
				try
				{
					var editedDocument = await _documentRepository.DoAction(_currentDocument.Id, _currentDocument.Type.Value, actionName, properties);

					_currentDocument = editedDocument;
					RefreshData();
				}
				catch (Exception exception)
				{
					await Utilities.HandleException(exception);
				}
				IsLoading = false;
			}
		}

		/// <summary>
		/// Re-derives everything shown from _currentDocument: action panel, status, web URL,
		/// property cells and title. SetDocumentFields must run before the title step because it
		/// refreshes _titleField. Does nothing when no document is loaded.
		/// </summary>
		void RefreshData()
		{
			if (_currentDocument != null)
			{
				ActionPanel.Redraw(_currentDocument, IsVirtualDocument());
				RedrawStatus();
				Source = new UrlWebViewSource { Url = _documentRepository.GetDocumentUrl(Parameter) };
				SetDocumentFields(_currentDocument);
				// An edit may have changed the subject shown above the segments.
				if (_titleField != null)
				{
					TitleCell = new ValueCellModel(_titleField);
					TitleLabel = _titleField.RawValue?.ToString();
				}
			}
		}

		#endregion

	}
}
