/*
 * Shows one service order card: it loads the card from the repository, either from the server or
 * from the local database, and copies its fields into bindable properties for the view. It also
 * drives two overlay menus. One adds hour lines, material lines, photos and requests, and manages
 * sign-list status and signing. The other opens history, related jobs, documents and contracts.
 * OnInitialized calls HandleReachability before loading, so the online, connection and add-button
 * visibility flags are set before a successful load reaches SetValues, which keeps the loaded card
 * in _mainCard for the handlers. Saves made on other screens come back through MessagingCenter
 * subscriptions; the constructor registers them and OnViewDestroyed removes them, and each one
 * triggers a reload or a direct SetValues call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using CyveTix;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Helpers;
using Utilities = CyveTix.App.Helpers.Utilities;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using TorveDor.Account.Constants;
using TorveDor.Request.Constants;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Calvetro.FieldService.ViewModels
{
	/// <summary>
	/// The Send calls below cast this instance to IMainCardViewModel, so other screens receive the
	/// CardChanged message under that interface type rather than under the concrete class.
	/// </summary>
	public class MainCardViewModel : BaseFieldServiceViewModel, IMainCardViewModel
	{
		bool _isRefreshing;

		/// <summary>
		/// Tracks the pull-to-refresh state. HandleManualRefreshCommand sets it back to false after
		/// its optional reload, so the spinner stops in local mode too.
		/// </summary>
		public bool IsRefreshing
		{
			get { return _isRefreshing; }
			set
			{
				if (_isRefreshing == value)
				{
					return;
				}

				_isRefreshing = value;
				OnPropertyChanged(MainCardViewModelProperties.IsRefreshing);
			}
		}

		bool _showStatusIcon;

		/// <summary>
		/// SetValues turns this on only in the signed state and the on-sign-list state; open cards
		/// show no icon.
		/// </summary>
		public bool ShowStatusIcon
		{
			get { return _showStatusIcon; }
			set
			{
				if (_showStatusIcon == value)
				{
					return;
				}

				_showStatusIcon = value;
				OnPropertyChanged(MainCardViewModelProperties.ShowStatusIcon);
			}
		}

		ConnectionTitlebarViewModel _titlebar;

		/// <summary>
		/// HandleReachability sets the connection status on this titlebar to Offline, Disconnected
		/// or Connected.
		/// </summary>
		public ConnectionTitlebarViewModel Titlebar
		{
			get { return _titlebar; }
			private set
			{
				if (Equals(_titlebar, value))
				{
					return;
				}

				_titlebar = value;
				OnPropertyChanged(MainCardViewModelProperties.Titlebar);
			}
		}

		/// <summary>
		/// Holds the list item that opened this card. It supplies the JobDetailId for every
		/// repository call, and SetValues reads the request color and activity description from it
		/// rather than from the loaded card.
		/// </summary>
		Calvetro.FieldService.Models.ToDoItem _toDoItem;
		/// <summary>
		/// When set, OnInitialized marks the repository with IgnoreOnline before the first load,
		/// and LoadData deletes the card's local copy after a successful fetch.
		/// </summary>
		bool _forceOnline;
		/// <summary>
		/// Makes LoadDataFromDatabase defer to LoadData, so history and related-job cards are
		/// always fetched through GetMainCard and never read with GetMainCardFromDatabase.
		/// </summary>
		bool _isHistoryOrRelatedJob;

		/// <summary>
		/// This setter is write-only and has to run before OnInitialized, because every load reads
		/// _toDoItem, and _forceOnline is applied at initialization.
		/// </summary>
		public MainCardParameter Parameter
		{
			set
			{
				_toDoItem = value?.Item;
				_forceOnline = value.ForceOnline;
				_isHistoryOrRelatedJob = value.IsHistoryOrRelatedJob;
			}
		}

		readonly IWorkRepository _workRepository;
		readonly ISignRepository _signRepository;
		readonly INavigationService _navigationService;
		readonly FieldServiceApplicationInfo _applicationInfo;
		readonly ISettings _settings;
		readonly ISettingsDataSource _settingsDataSource;

		/// <summary>
		/// Holds the last card that SetValues accepted with an Ok result. The navigation and sign
		/// handlers pass it on, and the sign-list handlers change its Status flags before they send
		/// that status to the repository.
		/// </summary>
		Models.MainCard _mainCard;

		Color _statusColor;

		/// <summary>
		/// SetValues picks this from the GreenMedium, SecundaryAccentColor or NeutralDark
		/// application resources, following the same precedence it uses for StatusLabel.
		/// </summary>
		public Color StatusColor
		{
			get { return _statusColor; }
			set
			{
				if (_statusColor == value)
				{
					return;
				}

				_statusColor = value;
				OnPropertyChanged(MainCardViewModelProperties.StatusColor);
			}
		}

		MainCardOtherOverlayViewModel _otherOverlay;

		/// <summary>
		/// This is the "more" menu. SetValues writes its RelatedJobsLabel from the card's count,
		/// and LoadRelatedJobsCount can later overwrite that label with a count fetched from the
		/// repository.
		/// </summary>
		public MainCardOtherOverlayViewModel OtherOverlay
		{
			get { return _otherOverlay; }
			set
			{
				if (Equals(_otherOverlay, value))
				{
					return;
				}

				_otherOverlay = value;
				OnPropertyChanged(MainCardViewModelProperties.OtherOverlay);
			}
		}

		MainCardOverlayViewModel _overlay;

		/// <summary>
		/// This is the add menu. Its IsRealized flag doubles as the card's sign-list state, and
		/// SetValues reads it to choose the status label and the tip to show.
		/// </summary>
		public MainCardOverlayViewModel Overlay
		{
			get { return _overlay; }
			set
			{
				if (Equals(_overlay, value))
				{
					return;
				}

				_overlay = value;
				OnPropertyChanged(MainCardViewModelProperties.Overlay);
			}
		}

		bool _addButtonIsVisible;

		public bool AddButtonIsVisible
		{
			get { return _addButtonIsVisible; }
			set
			{
				if (_addButtonIsVisible == value)
				{
					return;
				}

				_addButtonIsVisible = value;
				OnPropertyChanged(MainCardViewModelProperties.AddButtonIsVisible);
			}
		}

		bool _overlayIsVisible;

		/// <summary>
		/// This flag is kept alongside Overlay.Show and Overlay.Hide. HandleAddCommand and
		/// HandleMoreCommand read it together with OtherOverlayIsVisible so that opening one menu
		/// closes the other.
		/// </summary>
		public bool OverlayIsVisible
		{
			get { return _overlayIsVisible; }
			set
			{
				if (_overlayIsVisible == value)
				{
					return;
				}

				_overlayIsVisible = value;
				OnPropertyChanged(MainCardViewModelProperties.OverlayIsVisible);
			}
		}

		bool _otherOverlayIsVisible;

		public bool OtherOverlayIsVisible
		{
			get { return _otherOverlayIsVisible; }
			set
			{
				if (_otherOverlayIsVisible == value)
				{
					return;
				}

				_otherOverlayIsVisible = value;
				OnPropertyChanged(MainCardViewModelProperties.OtherOverlayIsVisible);
			}
		}

		string _statusLabel;

		public string StatusLabel
		{
			get { return _statusLabel; }
			set
			{
				if (string.Equals(_statusLabel, value, StringComparison.Ordinal))
				{
					return;
				}

				_statusLabel = value;
				OnPropertyChanged(MainCardViewModelProperties.StatusLabel);
			}
		}

		/// <summary>
		/// False while the FieldServiceLocal setting is on. HandleReachability recomputes it, and
		/// the photo message, manual refresh, create-request and sign-now paths read it.
		/// </summary>
		bool _online;
		/// <summary>
		/// True only when Connectivity reports internet access, whatever the local-mode setting is.
		/// </summary>
		bool _hasConnection;
		/// <summary>
		/// Set by HandleReachability: true in local mode, false in online mode without internet,
		/// and true in online mode with internet. SetValues combines it into the add button's
		/// visibility, so lines cannot be added while online mode has no network.
		/// </summary>
		bool _initialVisible;

		Color _requestColor;

		public Color RequestColor
		{
			get { return _requestColor; }
			set
			{
				if (_requestColor == value)
				{
					return;
				}

				_requestColor = value;
				OnPropertyChanged(MainCardViewModelProperties.RequestColor);
			}
		}

		string _activityDescription;

		public string ActivityDescription
		{
			get { return _activityDescription; }
			set
			{
				if (string.Equals(_activityDescription, value, StringComparison.Ordinal))
				{
					return;
				}

				_activityDescription = value;
				OnPropertyChanged(MainCardViewModelProperties.ActivityDescription);
			}
		}

		string _requestDescription;

		public string RequestDescription
		{
			get { return _requestDescription; }
			set
			{
				if (string.Equals(_requestDescription, value, StringComparison.Ordinal))
				{
					return;
				}

				_requestDescription = value;
				OnPropertyChanged(MainCardViewModelProperties.RequestDescription);
			}
		}

		string _dateLabel;

		public string DateLabel
		{
			get { return _dateLabel; }
			set
			{
				if (string.Equals(_dateLabel, value, StringComparison.Ordinal))
				{
					return;
				}

				_dateLabel = value;
				OnPropertyChanged(MainCardViewModelProperties.DateLabel);
			}
		}

		string _timeLabel;

		public string TimeLabel
		{
			get { return _timeLabel; }
			set
			{
				if (string.Equals(_timeLabel, value, StringComparison.Ordinal))
				{
					return;
				}

				_timeLabel = value;
				OnPropertyChanged(MainCardViewModelProperties.TimeLabel);
			}
		}

		string _accountNameLabel;

		public string AccountNameLabel
		{
			get { return _accountNameLabel; }
			set
			{
				if (string.Equals(_accountNameLabel, value, StringComparison.Ordinal))
				{
					return;
				}

				_accountNameLabel = value;
				OnPropertyChanged(MainCardViewModelProperties.AccountNameLabel);
			}
		}

		string _accountAddressLabel;

		public string AccountAddressLabel
		{
			get { return _accountAddressLabel; }
			set
			{
				if (string.Equals(_accountAddressLabel, value, StringComparison.Ordinal))
				{
					return;
				}

				_accountAddressLabel = value;
				OnPropertyChanged(MainCardViewModelProperties.AccountAddressLabel);
			}
		}

		string _contactNameLabel;

		public string ContactNameLabel
		{
			get { return _contactNameLabel; }
			set
			{
				if (string.Equals(_contactNameLabel, value, StringComparison.Ordinal))
				{
					return;
				}

				_contactNameLabel = value;
				OnPropertyChanged(MainCardViewModelProperties.ContactNameLabel);
			}
		}

		string _contactPhoneLabel;

		public string ContactPhoneLabel
		{
			get { return _contactPhoneLabel; }
			set
			{
				if (string.Equals(_contactPhoneLabel, value, StringComparison.Ordinal))
				{
					return;
				}

				_contactPhoneLabel = value;
				OnPropertyChanged(MainCardViewModelProperties.ContactPhoneLabel);
			}
		}

		bool _isContactVisible;

		public bool IsContactVisible
		{
			get { return _isContactVisible; }
			set
			{
				if (_isContactVisible == value)
				{
					return;
				}

				_isContactVisible = value;
				OnPropertyChanged(MainCardViewModelProperties.IsContactVisible);
			}
		}

		uint _accountRowSpan;

		/// <summary>
		/// The constructor starts this at 1, and SetValues sets it to 2 when no contact row is
		/// shown. The account block then takes over the rows the contact would use.
		/// </summary>
		public uint AccountRowSpan
		{
			get { return _accountRowSpan; }
			set
			{
				if (_accountRowSpan == value)
				{
					return;
				}

				_accountRowSpan = value;
				OnPropertyChanged(MainCardViewModelProperties.AccountRowSpan);
			}
		}

		public string RemarksLabel => Translator.Translate("228", "Remarks");

		string _problemCodeLabel;

		public string ProblemCodeLabel
		{
			get { return _problemCodeLabel; }
			set
			{
				if (string.Equals(_problemCodeLabel, value, StringComparison.Ordinal))
				{
					return;
				}

				_problemCodeLabel = value;
				OnPropertyChanged(MainCardViewModelProperties.ProblemCodeLabel);
			}
		}

		string _problemDescriptionLabel;

		public string ProblemDescriptionLabel
		{
			get { return _problemDescriptionLabel; }
			set
			{
				if (string.Equals(_problemDescriptionLabel, value, StringComparison.Ordinal))
				{
					return;
				}

				_problemDescriptionLabel = value;
				OnPropertyChanged(MainCardViewModelProperties.ProblemDescriptionLabel);
			}
		}

		string _configurationHeaderLabel;

		public string ConfigurationHeaderLabel
		{
			get { return _configurationHeaderLabel; }
			set
			{
				if (string.Equals(_configurationHeaderLabel, value, StringComparison.Ordinal))
				{
					return;
				}

				_configurationHeaderLabel = value;
				OnPropertyChanged(MainCardViewModelProperties.ConfigurationHeaderLabel);
			}
		}

		string _configurationDescriptionLabel;

		public string ConfigurationDescriptionLabel
		{
			get { return _configurationDescriptionLabel; }
			set
			{
				if (string.Equals(_configurationDescriptionLabel, value, StringComparison.Ordinal))
				{
					return;
				}

				_configurationDescriptionLabel = value;
				OnPropertyChanged(MainCardViewModelProperties.ConfigurationDescriptionLabel);
			}
		}

		string _configurationLocationLabel;

		public string ConfigurationLocationLabel
		{
			get { return _configurationLocationLabel; }
			set
			{
				if (string.Equals(_configurationLocationLabel, value, StringComparison.Ordinal))
				{
					return;
				}

				_configurationLocationLabel = value;
				OnPropertyChanged(MainCardViewModelProperties.ConfigurationLocationLabel);
			}
		}

		public string LinesLabel
		{
			get
			{
				return Translator.Translate("40851", "Hours & materials");
			}
		}

		ObservableCollection<MainCardLineCellModel> _lines;

		/// <summary>
		/// Holds one cell per card line, and SetValues clears and rebuilds it on every accepted
		/// load. The cell whose line has IsMainLine set is the template for new hour and material
		/// lines.
		/// </summary>
		public ObservableCollection<MainCardLineCellModel> Lines
		{
			get { return _lines; }
			set
			{
				if (Equals(_lines, value))
				{
					return;
				}

				_lines = value;
				OnPropertyChanged(MainCardViewModelProperties.Lines);
			}
		}

		/// <summary>
		/// Each read calls SvgIconLoader.GetStream again and returns a new stream. The first
		/// argument is either this view model's type or a named icon class.
		/// </summary>
		public Stream DateIcon => SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.Calendar);
		public Stream TimeIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Clock);
		public Stream SignIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.SignNow);
		public Stream AccountIcon => SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.Account);
		public Stream ContactIcon => SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.ContactPerson);
		public Stream RemarksIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Remark);
		public Stream ProblemSolutionIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Torchlight);
		public Stream ConfigIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Config);

		public Stream ZALREZONavigateToButtonIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Maps);
		public string ZALREZONavigateToButtonCaption => Translator.Translate("219951", "Navigate to");

		bool _zalrezoNavigateToButtonIsVisible;

		/// <summary>
		/// SetValues turns this on whenever the server's CSModules contain "ZALREZO". It stays
		/// false from the constructor until the first load.
		/// </summary>
		public bool ZALREZONavigateToButtonIsVisible
		{
			get { return _zalrezoNavigateToButtonIsVisible; }
			set
			{
				if (_zalrezoNavigateToButtonIsVisible == value)
				{
					return;
				}

				_zalrezoNavigateToButtonIsVisible = value;
				OnPropertyChanged(MainCardViewModelProperties.ZALREZONavigateToButtonIsVisible);
			}
		}
		public ICommand ZALREZONavigateTo { get; }

		Color _remarksStatusColor;

		/// <summary>
		/// SetValues uses the LocalChangesColor resource when the card status has the
		/// ChangedRemarks flag, and the CellBackgroundColor resource otherwise. The configuration
		/// and problem colors below follow the same rule with their own flags.
		/// </summary>
		public Color RemarksStatusColor
		{
			get { return _remarksStatusColor; }
			set
			{
				if (_remarksStatusColor == value)
				{
					return;
				}

				_remarksStatusColor = value;
				OnPropertyChanged(MainCardViewModelProperties.RemarksStatusColor);
			}
		}

		Color _configurationStatusColor;

		public Color ConfigurationStatusColor
		{
			get { return _configurationStatusColor; }
			set
			{
				if (_configurationStatusColor == value)
				{
					return;
				}

				_configurationStatusColor = value;
				OnPropertyChanged(MainCardViewModelProperties.ConfigurationStatusColor);
			}
		}

		Color _problemStatusColor;

		public Color ProblemStatusColor
		{
			get { return _problemStatusColor; }
			set
			{
				if (_problemStatusColor == value)
				{
					return;
				}

				_problemStatusColor = value;
				OnPropertyChanged(MainCardViewModelProperties.ProblemStatusColor);
			}
		}

		public ICommand OpenAccountCommand { get; }
		public ICommand OpenContactCommand { get; }
		public ICommand ChangeRemarksCommand { get; }
		public ICommand ChangeProblemSolutionCommand { get; }
		public ICommand ItemTappedCommand { get; }
		public ICommand AddCommand { get; }
		public ICommand MoreCommand { get; }
		public ICommand ManualRefreshCommand { get; }
		public ICommand ConfigurationCommand { get; }

		RoundButtonViewModel _addButton;

		public RoundButtonViewModel AddButton
		{
			get { return _addButton; }
			set
			{
				if (Equals(_addButton, value))
				{
					return;
				}

				_addButton = value;
				OnPropertyChanged(MainCardViewModelProperties.AddButton);
			}
		}

		IconLabelButtonViewModel _moreButton;

		public IconLabelButtonViewModel MoreButton
		{
			get { return _moreButton; }
			set
			{
				if (Equals(_moreButton, value))
				{
					return;
				}

				_moreButton = value;
				OnPropertyChanged(MainCardViewModelProperties.MoreButton);
			}
		}

		public MainCardViewModel(IWorkRepository workRepository, ISignRepository signRepository, 
			INavigationService navigationService, ISettings settings, IApplicationInfo applicationInfo, 
			ISettingsDataSource settingsDataSource)
		{
			// The cast uses as, and this constructor reads ServerInfo from the result further
			// down, so the injected IApplicationInfo must be a FieldServiceApplicationInfo.
			_applicationInfo = applicationInfo as FieldServiceApplicationInfo;
			_settings = settings;
			_settingsDataSource = settingsDataSource;
			_signRepository = signRepository;
			_workRepository = workRepository;
			_navigationService = navigationService;

			// Every AnalyticsCore.SendEvent call in this class reports under this screen name.
			AnalyticsScreenName = "SMSCard";
			AccountRowSpan = 1;

			Lines = new ObservableCollection<MainCardLineCellModel>();

			ChangeRemarksCommand = new Command(HandleChangeRemarks);
			OpenContactCommand = new Command(HandleOpenContact);
			OpenAccountCommand = new Command(HandleOpenAccount);
			ConfigurationCommand = new Command(HandleConfigurationCommand);
			ChangeProblemSolutionCommand = new Command(HandleChangeProblemSolution);
			ItemTappedCommand = new Command<MainCardLineCellModel>(HandleItemTappedCommand);
			AddCommand = new Command(HandleAddCommand);
			MoreCommand = new Command(HandleMoreCommand);
			ManualRefreshCommand = new Command(HandleManualRefreshCommand);
			ZALREZONavigateTo = new Command(HandleZALREZONavigateTo);

			// AddCommand and MoreCommand are created above, so both buttons are given the existing
			// command instances; building the buttons first would hand them null commands.
			AddButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus), true) { Command = AddCommand };
			MoreButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.VerticalDots), string.Empty, false) { Command = MoreCommand };
			Titlebar = new ConnectionTitlebarViewModel(CyveTix.App.Helpers.Translator.Translate("40911", "Service Order"), "", true);

			// Each menu entry raises an event that is handled in the Action Handlers region. Both
			// overlays are created once and live as long as this view model.
			Overlay = new MainCardOverlayViewModel();
			Overlay.AddMaterialTapped += Overlay_AddMaterialTapped;
			Overlay.AddHourTapped += Overlay_AddHourTapped;
			Overlay.CancelTapped += Overlay_CancelTapped;
			Overlay.AddToSignListTapped += Overlay_AddToSignListTapped;
			Overlay.RemoveFromSignListTapped += Overlay_RemoveFromSignListTapped;
			Overlay.SignNowTapped += Overlay_SignNowTapped;
			Overlay.SignListTapped += Overlay_SignListTapped;
			Overlay.AddPhotoTapped += Overlay_AddPhotoTapped;
			Overlay.CreateRequestTapped += Overlay_CreateRequestTapped;
			OtherOverlay = new MainCardOtherOverlayViewModel();
			OtherOverlay.CancelTapped += OtherOverlay_CancelTapped;
			OtherOverlay.DocumentsTapped += OtherOverlay_DocumentsTapped;
			OtherOverlay.HistoryTapped += OtherOverlay_HistoryTapped;
			OtherOverlay.RelatedJobsTapped += OtherOverlay_RelatedJobsTapped;
			OtherOverlay.ContractsTapped += OtherOverlay_ContractsTapped;

			// The notification text depends on _online when the message arrives: uploaded in
			// online mode, saved locally in local mode.
			MessagingCenter.Instance.Subscribe<IAddPhotoViewModel>(this, "PhotoAdded", async (obj) =>
			{
				var message = Translator.TranslateToDo("Images uploaded successfully");

				if (!_online)
				{
					message = Translator.TranslateToDo("Images saved locally. Please upload your work when you are back online");
				}

				NotificationService.ShowNotificationBarOnly(message);
			});
			// This handler only shows a notification; the card is not reloaded.
			MessagingCenter.Instance.Subscribe<BaseRequestViewModel>(this, "WorkflowRefresh", async (obj) =>
			{
				NotificationService.ShowNotificationBarOnly(Translator.TranslateToDo("The Request has been saved"));
			});

			// The module list is read once at construction. With the ZALREZO module, a saved line
			// reloads through LoadData; otherwise it reloads from the local database.
			if (_applicationInfo.ServerInfo.CSModules.Contains("ZALREZO"))
			{
				MessagingCenter.Instance.Subscribe<BasePopupViewModel>(this, "LineSaved", async (obj) =>
				{ await LoadData(); });
			}
			else
			{
				MessagingCenter.Instance.Subscribe<BasePopupViewModel>(this, "LineSaved", async (obj) =>
				{await LoadDataFromDatabase(); });
			}

			
			// CardChanged is sent first so that listening screens can refresh. The card is then
			// reread through LoadDataFromDatabase, which hands history and related-job cards to
			// LoadData.
			MessagingCenter.Instance.Subscribe<IProblemSolutionViewModel>(this, "ProblemSolutionSaved", async (obj) =>
			{
				MessagingCenter.Instance.Send((IMainCardViewModel)this, "CardChanged");
				await LoadDataFromDatabase();
			});
			// The updated card travels with the message, so it is wrapped in an Ok result and
			// applied through SetValues without a repository read.
			MessagingCenter.Instance.Subscribe<IConfigurationViewModel, Models.MainCard>(this, "ConfigurationSaved", async (obj, card) =>
			{
				MessagingCenter.Instance.Send((IMainCardViewModel)this, "CardChanged");
				SetValues(new RepositoryResult<Models.MainCard>() { Data = card, Type = RepositoryResultType.Ok });
			});
			MessagingCenter.Instance.Subscribe<IRemarksViewModel>(this, "RemarksSaved", async (obj) =>
			{
				MessagingCenter.Instance.Send((IMainCardViewModel)this, "CardChanged");
				await LoadDataFromDatabase();
			});

			// Both menus start hidden with their flags false, so the first tap on add or more
			// opens the matching menu.
			OverlayIsVisible = false;
			OtherOverlayIsVisible = false;
			Overlay?.Hide();
			OtherOverlay?.Hide();
			ZALREZONavigateToButtonIsVisible = false;

			// Switching mode recomputes _online, _hasConnection and the titlebar status without a
			// reload, so the add button's visibility changes only at the next SetValues.
			MessagingCenter.Instance.Subscribe<MenuFSOptionsCellModel>(this, "GoLocal", obj => HandleReachability());
			MessagingCenter.Instance.Subscribe<MenuFSOptionsCellModel>(this, "GoOnlineWithoutUpload", obj => HandleReachability());
		}

		/// <summary>
		/// Cancels the pending work in both repositories and then leaves the screen, so a cancelled
		/// first load never shows a half-filled card.
		/// </summary>
		public override void OnLoadingCancelled()
		{
			base.OnLoadingCancelled();

			_workRepository.Cancel();
			_signRepository.Cancel();

			_navigationService.GoBack();
		}

		/// <summary>
		/// Reads the local-mode setting again on every call. For example, online mode without
		/// internet gives a Disconnected titlebar, _initialVisible false and _hasConnection false.
		/// </summary>
		protected override void HandleReachability()
		{
			base.HandleReachability();
			_online = !_settings.GetBoolValue("FieldServiceLocal");
			if (!_online)
			{
				Titlebar.SetStatus(ConnectionStatus.Offline);
				_initialVisible = true;
			}
			else
			{
				if (Connectivity.NetworkAccess != NetworkAccess.Internet)
				{
					Titlebar.SetStatus(ConnectionStatus.Disconnected);
					_initialVisible = false;
				}
				else
				{
					Titlebar.SetStatus(ConnectionStatus.Connected);
					_initialVisible = true;
				}
			}

			_hasConnection = Connectivity.NetworkAccess == NetworkAccess.Internet;
		}

		/// <summary>
		/// Every subscription made in the constructor is removed here with the same sender type and
		/// message. ConfigurationSaved was subscribed with two type arguments, so it must be
		/// unsubscribed with the same two or the removal does not match.
		/// </summary>
		public override void OnViewDestroyed()
		{
			base.OnViewDestroyed();

			MessagingCenter.Unsubscribe<BasePopupViewModel>(this, "LineSaved");
			MessagingCenter.Unsubscribe<IConfigurationViewModel, Models.MainCard>(this, "ConfigurationSaved");
			MessagingCenter.Unsubscribe<IProblemSolutionViewModel>(this, "ProblemSolutionSaved");
			MessagingCenter.Unsubscribe<IRemarksViewModel>(this, "RemarksSaved");
			MessagingCenter.Unsubscribe<BaseRequestViewModel>(this, "WorkflowRefresh");
			MessagingCenter.Unsubscribe<IAddPhotoViewModel>(this, "PhotoAdded");
			MessagingCenter.Unsubscribe<MenuFSOptionsCellModel>(this, "GoLocal");
			MessagingCenter.Unsubscribe<MenuFSOptionsCellModel>(this, "GoOnlineWithoutUpload");
		}

		/// <summary>
		/// This method is async void, so callers do not wait for the load. Reachability is computed
		/// first because SetValues depends on _initialVisible and _hasConnection.
		/// </summary>
		protected override async void OnInitialized()
		{
			base.OnInitialized();

			HandleReachability();

			// This runs before any load, so the IgnoreOnline flag is in place for the first
			// repository call.
			if (_forceOnline)
			{
				_workRepository.IgnoreOnline = true;
			}

			// Servers older than IntegratedWebserviceCall load through LoadData. Newer servers
			// read the local database, then fetch the related-jobs count separately while the
			// label shows a retrieving placeholder.
			if (_applicationInfo.ServerVersion < FieldServiceConstants.IntegratedWebserviceCall)
			{
				await LoadData();
			}
			else
			{
				await LoadDataFromDatabase();
				OtherOverlay.RelatedJobsLabel = Translator.Translate("40850", "Related Jobs") + " (" + Translator.Translate("43795", "Retrieving...") + ")";
				LoadRelatedJobsCount();
			}


		}

		/// <summary>
		/// Starts from 0, so the label reads a count of 0 when no card is loaded or the card has no
		/// configuration address. Otherwise the count comes from the repository for that
		/// configuration address and job detail ID, and it replaces the value SetValues wrote from
		/// the card.
		/// </summary>
		private async void LoadRelatedJobsCount()
		{
			int relatedJobsCount = 0;

			if (_mainCard != null)
			{
				if (_mainCard.ConfigurationAddressID.HasValue)
				{
					Guid configAddressId = _mainCard.ConfigurationAddressID.Value;
					Guid jobDetailId = _mainCard.JobDetailID;

					RepositoryResult<int> result = await _workRepository.GetRelatedJobsCount(configAddressId, jobDetailId);

					relatedJobsCount = result.Data;
				}
			}

			OtherOverlay.RelatedJobsLabel = String.Format("{0} ({1})", Translator.Translate("40850", "Related Jobs"), relatedJobsCount);
		}

		/// <summary>
		/// Records the dismissed tip so that TipsRead contains its identifier. The tip checks in
		/// LoadData and SetValues then skip that tip on later loads.
		/// </summary>
		public override void TipDismissed(string identifier)
		{
			base.TipDismissed(identifier);

			TipHelper.StoreReadSetting(identifier, _settingsDataSource);
		}

		/// <summary>
		/// The local read is wrapped in an Ok result so that SetValues handles it exactly like a
		/// server result. Any exception is treated as the order having disappeared: a message is
		/// shown, CardChanged is sent so the list refreshes, and the screen goes back.
		/// </summary>
		private async Task LoadDataFromDatabase()
		{
            if (_isHistoryOrRelatedJob)
            {
				await LoadData();
            }
            else
            {
				try
				{
					var result = await _workRepository.GetMainCardFromDatabase(_toDoItem.JobDetailId, false);

					var resultData = new RepositoryResult<Models.MainCard>()
					{
						Data = result,
						Type = RepositoryResultType.Ok
					};

					SetValues(resultData);

					IsLoading = false;
				}
				catch (Exception)
				{
					await Utilities.ShowMessage(Translator.TranslateToDo("This service order is not available anymore. We go will go back and refresh the list"));
					MessagingCenter.Send((IMainCardViewModel)this, "CardChanged");

					await _navigationService.GoBack();
				}
			}
		}

		/// <summary>
		/// Reads the local-mode setting directly instead of using _online. When GetMainCard returns
		/// no data, the message depends on the mode and the network: local mode says the order is
		/// not available offline, online mode with internet says it no longer exists, and online
		/// mode without internet says the server cannot be reached. After showing its message, each
		/// of these branches navigates back.
		/// </summary>
		private async Task LoadData()
		{
			bool online = !_settings.GetBoolValue("FieldServiceLocal");
			IsLoading = true;

			if (_toDoItem != null)
			{
				var result = await _workRepository.GetMainCard(_toDoItem.JobDetailId, false);


				if (result != null && result.Data != null)
				{
					SetValues(result);
					if (_forceOnline)
					{
						// This runs only after the server copy has been applied, so the local copy
						// is removed only when the fetch succeeded.
						await _workRepository.DeleteMainCardFromDatabase(_toDoItem.JobDetailId, false);
					}
				}
				else
				{
					if (!online)
					{
						await Utilities.ShowMessage(Translator.TranslateToDo("This service order is not available offline. Please refresh data first"));
						await _navigationService.GoBack();
					}
					else
					{
						var connected = Connectivity.NetworkAccess == NetworkAccess.Internet;
						if (connected)
						{
							if (online)
							{
								await Utilities.ShowMessage(Translator.TranslateToDo("This service order is not available anymore. We go will go back and refresh the list"));
								MessagingCenter.Send((IMainCardViewModel)this, "CardChanged");
								await _navigationService.GoBack();
							}
						}
						else
						{
							await Utilities.ShowMessage(Translator.TranslateToDo("This service order is not available offline and we are unable to contact the server. Please make sure you are connected to the internet."));
							await _navigationService.GoBack();
						}
					}
				}
			}
			else
			{
				if (!online)
				{
					await Utilities.ShowMessage(Translator.TranslateToDo("This service order is not available offline. Please refresh data first"));
					await _navigationService.GoBack();
				}
			}

			IsLoading = false;

			// The changed-lines tip is shown only when it has not been read and at least one
			// loaded line reports HasChanged.
			if (!_settingsDataSource.TipsRead.Contains(FieldServiceTooltips.LocalChangeColorInMainCard))
			{
				if (Lines.Any(x => x.HasChanged))
				{
					ShowTip(FieldServiceTooltips.LocalChangeColorInMainCard, Translator.TranslateToDo("Changes to the service order that have not been uploaded to Synergy yet, are shown in a different color to let you know that you need to upload your changes."),
						LayoutOptions.Center, LayoutOptions.Center, new Thickness(16), TipHelper.TipDirection.Down);
				}
			}
		}

		/// <summary>
		/// For an Ok result, stores the card and fills every bindable field from it. For any other
		/// result, shows the exception message, or a generic text when there is none.
		/// </summary>
		private void SetValues(RepositoryResult<Models.MainCard> result)
		{
			if (result.Type == RepositoryResultType.Ok)
			{
				_mainCard = result.Data;

				OtherOverlay?.SetRequestId(Translator.Translate("35748", "Request ID") + ": " + Utilities.HIdStringFromInt(_mainCard.RequestHID));

				// Both keys must exist in the application resources, and the direct casts expect
				// Color values.
				var bgColor = (Color)Application.Current.Resources["CellBackgroundColor"];
				var changedColor = (Color)Application.Current.Resources["LocalChangesColor"];

				RemarksStatusColor = _mainCard.Status.HasFlag(Status.ChangedRemarks) ? changedColor : bgColor;
				ConfigurationStatusColor = _mainCard.Status.HasFlag(Status.ChangedConfiguration) ? changedColor : bgColor;
				ProblemStatusColor = _mainCard.Status.HasFlag(Status.ChangedProblemSolution) ? changedColor : bgColor;

				Lines.Clear();
				// For example, with _initialVisible true and ReadOnly, Signed and ToBeSigned all
				// false, the button is shown; any one of them flipping hides it.
				var addButtonIsVisible = _initialVisible && !result.Data.ReadOnly && !result.Data.Signed && !result.Data.Status.HasFlag(Status.ToBeSigned);
				AddButton.IsVisible = addButtonIsVisible;

				// A card counts as realized when ActualRealization is true and no ToBeUnRealized
				// flag is pending, or when ToBeRealized is pending. For example, ActualRealization
				// true together with ToBeUnRealized gives false, so a local removal from the sign
				// list shows before upload.
				Overlay.IsRealized = (result.Data.ActualRealization && !result.Data.Status.HasFlag(Status.ToBeUnRealized)) || result.Data.Status.HasFlag(Status.ToBeRealized);
				Overlay.IsNotRealized = !Overlay.IsRealized;

				Overlay.HasConnection = _hasConnection;

				// In conflict mode all three sign-list entries are hidden. The sign list entry
				// otherwise follows the add button's rule.
				Overlay.IsSignListVisible = addButtonIsVisible && !_applicationInfo.IsConflictMode;
				Overlay.IsAddToSignListVisible = Overlay.IsNotRealized && !_applicationInfo.IsConflictMode;
				Overlay.IsRemoveFromSignListVisible = Overlay.IsRealized && !_applicationInfo.IsConflictMode;

				OtherOverlay.RelatedJobsLabel = string.Format("{0} ({1})", Translator.Translate("40850", "Related Jobs"), _mainCard.RelatedJobsCount);

				Models.MainCard mainCard = result.Data;
				
				// The label starts as Open and is overwritten in order of precedence: signed or
				// ToBeSigned wins, then on the sign list, and otherwise the Open label remains
				// with a neutral color.
				StatusLabel = Translator.Translate("21257", "Open").ToUpperInvariant();
				if (mainCard.Signed || mainCard.Status.HasFlag(Status.ToBeSigned))
				{
					ShowStatusIcon = true;
					StatusLabel = Translator.Translate("40924", "Signed").ToUpperInvariant();
					StatusColor = (Color)Application.Current.Resources["GreenMedium"];
				}
				else if (Overlay.IsRealized)
				{
					ShowStatusIcon = true;
					StatusLabel = Translator.Translate("40938", "On Sign list").ToUpperInvariant();
					StatusColor = (Color)Application.Current.Resources["SecundaryAccentColor"];
				}
				else
				{
					ShowStatusIcon = false;
					StatusColor = (Color)Application.Current.Resources["NeutralDark"];
				}

				// These two values come from the list item, so they match what the list showed
				// even after the card reloads.
				RequestColor = Utilities.GetHexColor(_toDoItem.RequestColor);
				ActivityDescription = _toDoItem.ActivityTypeDescription;
				RequestDescription = mainCard.RequestDescription;

				// The "M" specifier gives the current culture's month-day pattern, and the
				// four-digit year is appended after a comma.
				DateLabel = $"{mainCard.StartDate:M}, {mainCard.StartDate:yyyy}";
				TimeLabel = DateHelper.TimeOnlyFromDate(mainCard.StartDate) + " - " + DateHelper.TimeOnlyFromDate(mainCard.EndDate);

				AccountNameLabel = mainCard.AccountName;
				AccountAddressLabel = mainCard.AddressLine1;

				ZALREZONavigateToButtonIsVisible = _applicationInfo.ServerInfo.CSModules.Contains("ZALREZO");

				// Whitespace-only contact names count as absent. In that case the contact labels
				// keep their previous values, and only the visibility flag and the row span
				// change.
				IsContactVisible = !string.IsNullOrWhiteSpace(mainCard.AccountContactName);
				AccountRowSpan = 2;
				if (IsContactVisible)
				{
					ContactNameLabel = mainCard.AccountContactName;
					ContactPhoneLabel = mainCard.ContactPhone;
					AccountRowSpan = 1;
				}

				// Without a problem code, the two labels become a translated placeholder that
				// invites the user to tap and add one.
				if (!string.IsNullOrWhiteSpace(mainCard.ProblemCode))
				{
					ProblemCodeLabel = mainCard.ProblemCode;
					ProblemDescriptionLabel = mainCard.ProblemDescription;
				}
				else
				{
					ProblemCodeLabel = Translator.Translate("40935", "No problem and solution");
					ProblemDescriptionLabel = Translator.Translate("40936", "Tap here to add one");
				}

				ConfigurationHeaderLabel = mainCard.ConfigurationHeaderDescription;
				ConfigurationDescriptionLabel = mainCard.ConfigurationDescription;
				ConfigurationLocationLabel = mainCard.ConfigurationLocation;

				// Lines was cleared above, so repeated loads replace the cells instead of adding
				// duplicates.
				foreach (var line in result.Data.Lines)
				{
					Lines.Add(new MainCardLineCellModel(line));
				}

				// The sign-list tip appears at most until it is dismissed, and only for a realized
				// card outside conflict mode. A blocked account suppresses the tip and falls
				// through to the blocked message below.
				if (!_settingsDataSource.TipsRead.Contains(FieldServiceTooltips.OnSignList) && Overlay.IsRealized && !_applicationInfo.IsConflictMode)
				{
					var blocked = false;

					// AccountIsBlocked is honoured only on servers at or above
					// IntegratedWebserviceCall; older servers treat every account as not blocked.
					if (_applicationInfo.ServerVersion >= FieldServiceConstants.IntegratedWebserviceCall)
					{
						blocked = result.Data.AccountIsBlocked;
					}

					if (!blocked)
					{
						ShowTip(FieldServiceTooltips.OnSignList, Translator.Translate("43960", "You've put this service order on the sign list. While on the sign list, you cannot edit the service order. To edit the service order, you need to remove it from the sign list."),
							LayoutOptions.Center, LayoutOptions.Center, new Thickness(16), TipHelper.TipDirection.Down);

						return;
					}

				}

				var isBlocked = false;

				if (_applicationInfo.ServerVersion >= FieldServiceConstants.IntegratedWebserviceCall)
				{
					isBlocked = result.Data.AccountIsBlocked;
				}

				// This message is shown on every accepted load of a blocked account; the card
				// stays loaded and editable as far as this method goes.
				if (isBlocked)
				{ 
					Utilities.ShowMessage(CyveTix.App.Helpers.Translator.Translate("1267", "Blocked") + ": " + CyveTix.App.Helpers.Translator.Translate("32819", "No services are allowed")); 
				}

			}
			else
			{
				 var message = result.Exception?.Message;
				if (string.IsNullOrEmpty(message))
				{
					message = Translator.TranslateToDo("Oops something went wrong while loading the service card");
				}
				Utilities.ShowMessage(message);
			}
		}

		protected override void OnViewIsAppearing(object sender, EventArgs e)
		{
			base.OnViewIsAppearing(sender, e);
		}

		#region Action Handlers

		/// <summary>
		/// Does nothing unless entity navigation to ContactPerson is allowed and the card has a
		/// contact ID.
		/// </summary>
		public void HandleOpenContact()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "Contact");

			if (NavigationService.CanNavigateToEntity("ContactPerson"))
			{
				if (_mainCard.AccountContactID.HasValue)
					_navigationService.NavigateToEntity("ContactPerson", _mainCard.AccountContactID.Value);
			}
		}

		public void HandleChangeRemarks()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "Remarks");

			// The remarks screen receives the whole card and reports back with RemarksSaved, which
			// triggers a reload.
			_navigationService.NavigateTo<IRemarksViewModel>(_mainCard, null, true);
		}

		public void HandleOpenAccount()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "Account");

			if (NavigationService.CanNavigateToEntity("Account"))
			{
				// AccountID is held as a string and converted with new Guid, so it must be in a
				// GUID format.
				_navigationService.NavigateToEntity("Account", new Guid(_mainCard.AccountID));
			}
		}

		public void HandleConfigurationCommand()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "Configuration");

			// The configuration screen answers with ConfigurationSaved, which carries the updated
			// card back to SetValues.
			_navigationService.NavigateTo<IConfigurationViewModel>(_mainCard, null, true);
		}

		public void HandleChangeProblemSolution()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "ProblemSolution");

			_navigationService.NavigateTo<IProblemSolutionViewModel>(_mainCard, null, true);
		}

		/// <summary>
		/// When the add menu is open, it is closed first through HandleAddCommand, which also turns
		/// its icon back; the more menu is then toggled. When only one of the two flags is set, the
		/// two handlers call each other at most once.
		/// </summary>
		public async void HandleMoreCommand()
		{
			if (OverlayIsVisible)
			{
				HandleAddCommand();
			}

			if (OtherOverlayIsVisible)
			{
				HideOtherOverlay();
			}
			else
			{
				OtherOverlayIsVisible = true;
				OtherOverlay?.Show();
			}
		}

		/// <summary>
		/// Mirrors HandleMoreCommand: it closes the more menu first, then toggles the add menu.
		/// Opening turns the plus icon to 45 and closing turns it back to 0.
		/// </summary>
		public async void HandleAddCommand()
		{
			if (OtherOverlayIsVisible)
			{
				HandleMoreCommand();
			}

			if (OverlayIsVisible)
			{
				AddButton?.RotateIcon(0);
				HideOverlay();
			}
			else
			{
				OverlayIsVisible = true;
				Overlay?.Show();
				AddButton?.RotateIcon(45, 100);
			}
		}

		/// <summary>
		/// In local mode no reload happens, and only the refresh spinner is cleared. Otherwise this
		/// always goes through LoadData, whatever the server version.
		/// </summary>
		public async void HandleManualRefreshCommand()
		{
			if (_online)
				await LoadData();

			IsRefreshing = false;
		}

		/// <summary>
		/// Opens the history screen in related mode for this card and clears the visibility flag
		/// directly.
		/// </summary>
		void OtherOverlay_RelatedJobsTapped(object sender, EventArgs e)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "RelatedJobsTapped");
			_navigationService.NavigateTo<IHistoryViewModel>(new HistoryParameter { MainCard = _mainCard, IsRelated = true }, null, true);
			OtherOverlayIsVisible = false;
		}

		void OtherOverlay_HistoryTapped(object sender, EventArgs e)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "HistoryTapped");
			_navigationService.NavigateTo<IHistoryViewModel>(new HistoryParameter { MainCard = _mainCard, IsRelated = false }, null, true);
			HideOtherOverlay();
		}

		/// <summary>
		/// Documents and contracts share one screen, and the IsContracts flag chooses which list it
		/// shows.
		/// </summary>
		void OtherOverlay_DocumentsTapped(object sender, EventArgs e)
		{
			_navigationService.NavigateTo<IOfflineDocumentsViewModel>(new DocumentListParameter() { MainCard = _mainCard, IsContracts = false }, null, true);
			HideOtherOverlay();
		}

		void OtherOverlay_ContractsTapped(object sender, EventArgs e)
		{
			_navigationService.NavigateTo<IOfflineDocumentsViewModel>(new DocumentListParameter() { MainCard = _mainCard, IsContracts = true }, null, true);
			HideOtherOverlay();
		}

		void OtherOverlay_CancelTapped(object sender, EventArgs e)
		{
			HideOtherOverlay();
		}

		/// <summary>
		/// In local mode the explanation is shown, but execution continues; the real gate is
		/// _hasConnection. The account and contact are prefilled only when present, and the related
		/// request is always prefilled. RequestID must therefore be in a GUID format. The menu
		/// closes in every branch.
		/// </summary>
		async void Overlay_CreateRequestTapped(object sender, EventArgs e)
		{
			if (!_online)
			{
				await Utilities.ShowMessage(Translator.Translate("43971", "When working locally, you will be able to create a request if you have an internet connection. Saving a request will directly save it in Synergy."));
			}

			if (_hasConnection)
			{
				var prefillData = new List<object>();
				if (_mainCard.AccountID != null)
					prefillData.Add(new RequestProperty<Guid>() { Name = "AccountID", Value = new Guid(_mainCard.AccountID), DataType = DataType.Guid, BrowserDisplayValue = _mainCard.AccountName });
				if (_mainCard.AccountContactID.HasValue)
					prefillData.Add(new RequestProperty<Guid>() { Name = "AccountContactID", Value = _mainCard.AccountContactID.Value, DataType = DataType.Guid, BrowserDisplayValue = _mainCard.AccountContactName });
				prefillData.Add(new RequestProperty<Guid>() { Name = "RelatedRequestID", Value = new Guid(_mainCard.RequestID), DataType = DataType.Guid, BrowserDisplayValue = _mainCard.RequestDescription });

				await _navigationService.NavigateTo<IRequestTypeListViewModel>(new RequestTypeListParameter { Mode = RequestTypeListMode.Normal, PrefillData = prefillData, BackTo = this }, null, true);
			}
			else
			{
				await Utilities.ShowMessage(Translator.Translate("42072", "You don't have an internet connection"));
			}

			HideOverlay();
			AddButton?.RotateIcon(0);
		}

		/// <summary>
		/// The popup receives the card. The PhotoAdded message it sends back is handled in the
		/// constructor with a notification only.
		/// </summary>
		void Overlay_AddPhotoTapped(object sender, EventArgs e)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "AddPhotoTapped");
			HideOverlay();
			AddButton?.RotateIcon(0);
			_navigationService.ShowPopUp<IAddPhotoViewModel>(_mainCard);
		}

		/// <summary>
		/// Expects Lines to contain a main line that is an HourLine; the new line copies its item
		/// data and links to it through LineReference. For example, a main line ending at 10:00
		/// gives a new line from 10:00 to 11:00 with quantity 1.
		/// </summary>
		void Overlay_AddHourTapped(object sender, EventArgs e)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "AddHourLineTapped");
			HideOverlay();
			AddButton?.RotateIcon(0);

			var mainLine = Lines.FirstOrDefault(l => l.Line.IsMainLine)?.Line as HourLine;
			HourLine newHour = new HourLine()
			{
				StartTime = mainLine.EndTime,
				EndTime = mainLine.EndTime.AddHours(1),
				Quantity = 1,
				HoursRequired = 1,
				StartDate = mainLine.EndDate,
				EndDate = mainLine.EndDate.AddHours(1),
				Id = Guid.NewGuid(),
				LineReference = mainLine.Id,
				ItemId = mainLine.ItemId,
				ItemCode = mainLine.ItemCode,
				ItemUnit = mainLine.ItemUnit,
				ItemDescription = mainLine.Description,
				LongDescription = mainLine.LongDescription,
				JobHeader = mainLine.JobHeader,
				PlanningId = Guid.NewGuid(),
				Status = Status.New
			};

			var parameter = new HourLineParameter
			{
				hourLine = newHour,
				mainCard = _mainCard,
				IsNew = true
			};

			_navigationService.ShowPopUp<IHourLineViewModel>(parameter);
		}

		/// <summary>
		/// The concrete dialog is resolved from the container so that its AddAnotherTapped event
		/// can be handled. Each "add another" replaces the parameter with a fresh line for the
		/// chosen warehouse and rebuilds the same dialog instead of opening a new popup.
		/// </summary>
		void Overlay_AddMaterialTapped(object sender, EventArgs e)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "AddMaterialLineTapped");

			HideOverlay();
			AddButton?.RotateIcon(0);

			var dialog = IoC.Container.Resolve<IMaterialLineViewModel>() as MaterialLineViewModel;

			dialog.AddAnotherTapped += async (Warehouse warehouse) =>
			{
				dialog.Parameter = GetNewMaterialParameter(warehouse);
				await dialog.Rebuild();
			};

			_navigationService.ShowPopUp<IMaterialLineViewModel>(dialog, GetNewMaterialParameter());
		}

		/// <summary>
		/// Builds an unsaved material line with quantity 1 and unit "E", linked to the main hour
		/// line and given new Id and PlanningId values. The warehouse code and description are
		/// copied only when a warehouse is passed, as in the add-another flow.
		/// </summary>
		public MaterialLineParameter GetNewMaterialParameter(Warehouse warehouse = null)
		{
			var mainLine = Lines.FirstOrDefault(l => l.Line.IsMainLine)?.Line as HourLine;

			MaterialLine newMaterial = new MaterialLine()
			{
				Quantity = 1,
				JobHeader = mainLine.JobHeader,
				Status = Status.New,
				Id = Guid.NewGuid(),
				LineReference = mainLine.Id,
				PlanningId = Guid.NewGuid(),
				ItemUnit = "E"
			};

			if (warehouse != null)
			{
				newMaterial.WarehouseCode = warehouse.Code;
				newMaterial.WarehouseDescription = warehouse.Description;
			}

			return new MaterialLineParameter
			{
				MainCard = _mainCard,
				MaterialLine = newMaterial,
				IsNew = true
			};
		}

		/// <summary>
		/// The sign handlers also call this to close the menu and turn the icon back.
		/// </summary>
		void Overlay_CancelTapped(object sender, EventArgs e)
		{
			HideOverlay();
			AddButton?.RotateIcon(0);
		}

		/// <summary>
		/// The menu is hidden before the status changes. The compound assignment yields the new
		/// flags; for example, ChangedRemarks with ToBeUnRealized becomes ChangedRemarks with
		/// ToBeRealized. The overlay flags are set before the repository call so the menu reflects
		/// the change at once, and SetValues then recomputes them from the returned card.
		/// </summary>
		async void Overlay_AddToSignListTapped(object sender, EventArgs e)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "Realize");
			AddButton?.RotateIcon(0);
			await Overlay?.Hide();
			OverlayIsVisible = false;
			Overlay?.Redraw();

			_toDoItem.ActualRealization = true;
			_mainCard.Status &= ~Models.Status.ToBeUnRealized;
			var status = _mainCard.Status |= Models.Status.ToBeRealized;

			Overlay.IsRealized = true;
			Overlay.IsNotRealized = !Overlay.IsRealized;

			var result = await _workRepository.RealizeUnRealizeJob(_toDoItem.JobDetailId, _toDoItem.JobHeaderId, status);
			SetValues(result);
			MessagingCenter.Instance.Send((IMainCardViewModel)this, "CardChanged");
		}

		/// <summary>
		/// Puts the card on the sign list first when it is not realized yet, using the same flag
		/// change as Overlay_AddToSignListTapped, then closes the menu. Device signature mode opens
		/// the device preview. The classic mode only shows a message. Other modes open the
		/// ISSRSPreviewViewModel screen for this single job detail when online, and the device
		/// preview when local. When no sign-list item is found, no screen opens.
		/// </summary>
		async void Overlay_SignNowTapped(object sender, EventArgs e)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "RealizeAndSignTapped");

			_mainCard.Status &= ~Models.Status.ToBeUnRealized;
			var status = _mainCard.Status |= Models.Status.ToBeRealized;

			if (!Overlay.IsRealized)
			{
				Overlay.IsRealized = true;
				Overlay.IsNotRealized = !Overlay.IsRealized;

				var result = await _workRepository.RealizeUnRealizeJob(_toDoItem.JobDetailId, _toDoItem.JobHeaderId, status);
				SetValues(result);
				MessagingCenter.Instance.Send((IMainCardViewModel)this, "CardChanged");
			}

			Overlay_CancelTapped(sender, null);

			if (_applicationInfo.SignProcessMode == SignProcessMode.Device_Signature)
			{
				var parameter = new SignParameter
				{
					MainCard = _mainCard
				};

				parameter.SelectedItems = new List<SignListCellModel>();
				var item = await _signRepository.GetSignListItemFromMainCard(_toDoItem.AccountId.ToString(), _toDoItem.JobDetailId);
				if (item != null)
				{
					parameter.SelectedItems.Add(new SignListCellModel(item, true));

					await _navigationService.NavigateTo<IDevicePreviewViewModel>(parameter, null, true);
				}
			}
			else if (_applicationInfo.SignProcessMode == SignProcessMode.SynergyClassic)
			{
				await Utilities.ShowMessage(Translator.TranslateToDo("The classical sign process mode is not supported in this App. You are not able to sign unless changed by your Synergy administrator."));
			}
			else if (_online)
			{
				var signDocumentParameter = new SignDocumentParameter();

				signDocumentParameter.JobDetailIds = new string[1];
				signDocumentParameter.JobDetailIds[0] = _mainCard.JobDetailID.ToString();
				signDocumentParameter.CustomerName = _mainCard.AccountName;
				signDocumentParameter.AccountContactName = _mainCard.AccountContactName;

				await _navigationService.NavigateTo<ISSRSPreviewViewModel>(signDocumentParameter, null, true);
			}
			else
			{
				var parameter = new SignParameter
				{
					MainCard = _mainCard
				};

				parameter.SelectedItems = new List<SignListCellModel>();
				var item = await _signRepository.GetSignListItemFromMainCard(_toDoItem.AccountId.ToString(), _toDoItem.JobDetailId);
				if (item != null)
				{
					parameter.SelectedItems.Add(new SignListCellModel(item, true));

					await _navigationService.NavigateTo<IDevicePreviewViewModel>(parameter, null, true);
				}
			}
		}

		/// <summary>
		/// The classic sign mode stops here with a message. Otherwise the menu closes and the sign
		/// list opens for this card.
		/// </summary>
		async void Overlay_SignListTapped(object sender, EventArgs e)
		{
			if (_applicationInfo.SignProcessMode == SignProcessMode.SynergyClassic)
			{
				await Utilities.ShowMessage(Translator.TranslateToDo("The classical sign process mode is not supported in this App. You are not able to sign unless changed by your Synergy administrator."));
			}
			else
			{
				AnalyticsCore.SendEvent(AnalyticsScreenName, "SignListTapped");
				Overlay_CancelTapped(sender, null);

				await _navigationService.NavigateTo<ISignListViewModel>(_mainCard, null, true);
			}
		}

		/// <summary>
		/// The inverse of Overlay_AddToSignListTapped: it clears ToBeRealized and sets
		/// ToBeUnRealized. Here the overlay flags are written after SetValues, so they end as not
		/// realized whatever the returned card computes to.
		/// </summary>
		async void Overlay_RemoveFromSignListTapped(object sender, EventArgs e)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "CancelRealize");
			AddButton?.RotateIcon(0);
			await Overlay?.Hide();
			Overlay?.Redraw();
			OverlayIsVisible = false;

			_toDoItem.ActualRealization = false;
			_mainCard.Status &= ~Models.Status.ToBeRealized;
			var status = _mainCard.Status |= Models.Status.ToBeUnRealized;

			var result = await _workRepository.RealizeUnRealizeJob(_toDoItem.JobDetailId, _toDoItem.JobHeaderId, status);
			SetValues(result);

			Overlay.IsRealized = false;
			Overlay.IsNotRealized = !Overlay.IsRealized;

			MessagingCenter.Instance.Send((IMainCardViewModel)this, "CardChanged");
		}

		/// <summary>
		/// Opens the popup that matches the line type for the existing line. IsNew is not set here,
		/// unlike in the add handlers.
		/// </summary>
		public void HandleItemTappedCommand(MainCardLineCellModel cell)
		{
			if (cell.IsHourItem)
			{
				AnalyticsCore.SendEvent(AnalyticsScreenName, "HourLineTapped");
				_navigationService.ShowPopUp<IHourLineViewModel>(new HourLineParameter { hourLine = cell.Line as HourLine, mainCard = _mainCard });
			}
			else
			{
				AnalyticsCore.SendEvent(AnalyticsScreenName, "MaterialLineTapped");

				_navigationService.ShowPopUp<IMaterialLineViewModel>(new MaterialLineParameter
				{
					MainCard = _mainCard,
					MaterialLine = cell.Line as MaterialLine
				});

			}
		}

		/// <summary>
		/// This is async void, so OverlayIsVisible stays true until the hide animation has
		/// finished; a caller that checks the flag right after calling this still sees true.
		/// </summary>
		private async void HideOverlay()
		{
			await Overlay?.Hide();
			OverlayIsVisible = false;
		}

		private async void HideOtherOverlay()
		{
			await OtherOverlay?.Hide();
			OtherOverlayIsVisible = false;
		}

		/// <summary>
		/// Joins AddressLine1, ZipCode and City with spaces and skips any empty part. For example,
		/// parts "A", "Z" and "C" give "A Z C"; with an empty first line the result is " Z C",
		/// starting with a space.
		/// </summary>
		private void HandleZALREZONavigateTo()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "ZALREZONavigateTo");

			var zalreZoAddress = "";

			if (!string.IsNullOrEmpty(_mainCard.AddressLine1))
			{
				zalreZoAddress = zalreZoAddress + _mainCard.AddressLine1;
			}

			if (!string.IsNullOrEmpty(_mainCard.ZipCode))
			{
				zalreZoAddress = zalreZoAddress + " " + _mainCard.ZipCode;
			}

			if (!string.IsNullOrEmpty(_mainCard.City))
			{
				zalreZoAddress = zalreZoAddress + " " + _mainCard.City;
			}

			CyveTix.App.Helpers.Utilities.NavigateToAddress(zalreZoAddress);
		}

		#endregion
	}
}
