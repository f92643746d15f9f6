/*
 * Runs the edit card for entering a new project hour entry. OnPrepareProperties sorts the
 * request's properties into dedicated fields for date, duration, project, account, WBS, activity,
 * deliverable and document. It wires their change and clear events and hands back only the
 * mandatory leftovers for generic display. Picking a project reveals the dependent fields, and
 * clearing the project or account empties them again. The duration is set through a picker flyout
 * and kept in _duration. Saving validates the entry, submits the request, links new uploads and
 * realizes it with that duration. It then either opens a mandatory-action card or goes back and
 * broadcasts a list refresh.
 */
using DryIoc;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.Controls.ViewModels;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.HourEntry.Controls.CellModels;
using TorveDor.Request.HourEntry.Controls.ViewModels;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.HourEntry.Repositories;
using TorveDor.Request.HourEntry.ViewModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorveDor.Request.HourEntry.ViewModels
{
	public class ProjectHourEditCardViewModel : BaseRequestViewModel, IProjectHourEditCardViewModel
	{
		#region Private Variables

		private readonly IApplicationInfo _applicationInfo;
		private readonly IHourEntryRepository _repository;
		/// <summary>
		/// Typed handles on the request's own property objects, captured in OnPrepareProperties.
		/// Each stays null when the request definition lacks that property, and IsValid, the
		/// missing-field warning and the clear handlers all test for that.
		/// </summary>
		private EntityProperty<string> _projectProperty;
		private EntityProperty<Guid?> _accountProperty;
		private EntityProperty<int?> _resourceProperty;
		private EntityProperty<DateTime?> _startDateProperty;
		private EntityProperty<double?> _duration;
		private EntityProperty<string> _activityProperty;
		private EntityProperty<Guid?> _wbsProperty;
		/// <summary>
		/// Set true on the first duration tap and reset by a background task about 500 ms later, so
		/// a second tap in that window opens no second picker.
		/// </summary>
		private bool _doubleTapPreventer;
		private EntityProperty<string> _deliverableProperty;
		private EntityProperty<Guid?> _documentProperty;
		private bool _isDocumentVisible;
		/// <summary>
		/// True while one of the two clear handlers runs; either handler returns at once while it
		/// is set, so the Clear calls they make cannot start a nested round of clearing.
		/// </summary>
		private bool _isClearing;

		#endregion Private Variables

		#region Constructor / Destructor

		public ProjectHourEditCardViewModel(INavigationService navigationService,
			IHourEntryRepository repository,
			IMediaHandler mediaHandler,
			IRequestRepository requestRepository,
			IApplicationInfo applicationInfo) : base(navigationService, requestRepository, mediaHandler)
		{
			// The card always opens in edit mode without the navigation bar.
			Mode = CardMode.Edit;
			IsNavigationBarVisible = false;
			_applicationInfo = applicationInfo;
			_repository = repository;

			// Commands are created before the buttons because each button's initializer reads the
			// command property at that moment; swapping the order would hand the buttons null
			// commands.
			SaveCommand = new Command(HandleSaveCommand);
			CancelCommand = new Command(HandleCancelCommand);
			RealizeNewDurationCommand = new Command(HandleRealizeNewDuration);

			CancelButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Cancel), Translator.Translate("1021", "cancel"))
			{
				Command = CancelCommand
			};

			SaveButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("24522", "save"), false, true)
			{
				Command = SaveCommand
			};

			AnalyticsScreenName = "ProjectHourEntry";

			// The attachment bar shares the card's services, so uploads go through the same
			// request repository used for saving.
			AttachmentBar = new AttachmentBarViewModel(applicationInfo, requestRepository, navigationService, mediaHandler);
		}

		#endregion Constructor / Destructor

		#region Methods

		/// <summary>
		/// Sets the attachment bar to Edit when the request has an attachments property. GetData
		/// runs right after and resets the mode, so the final mode is Edit only when that property
		/// is also mandatory.
		/// </summary>
		protected override void OnInitialized()
		{
			base.OnInitialized();

			if (null != CurrentRequest && null != CurrentRequest.Attachments)
			{
				AttachmentBar.SetMode(CardMode.Edit);
			}
			else
			{
				AttachmentBar.SetMode(CardMode.None);
			}

			GetData();
		}

		/// <summary>
		/// Left empty without a base call, so nothing runs at this step for this card.
		/// </summary>
		protected override void OnRedrawScreen()
		{
		}

		protected override void OnScreenRedrawn()
		{
			base.OnScreenRedrawn();
			Titlebar.Title = Translator.Translate("9625", "Hour Entry");
			// The upload prefix is handed over before RedrawAttachments so the bar has it when it
			// draws.
			AttachmentBar.UploadFileNamePrefix = UploadFileNamePrefix;
			AttachmentBar.RedrawAttachments(CurrentRequest, Mode);
		}

		#endregion Methods

		#region Helper Methods

		/// <summary>
		/// Turns the request's property list into the card's dedicated fields and returns the
		/// mandatory properties the card does not handle itself. All visibility flags are reset
		/// first, so preparing again starts hidden. The loop only shows date, duration, project and
		/// account. WBS, activity, deliverable, document and attachments stay hidden until
		/// OnValueChanged sees a project.
		/// </summary>
		protected override List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties)
		{
			var result = new List<IRequestProperty>();

			IsWBSVisible = false;
			IsDurationVisible = false;
			IsProjectVisible = false;
			IsAccountVisible = false;
			IsStartDateVisible = false;
			IsActivityVisible = false;
			IsDeliverableVisible = false;
			IsDependingFieldsVisible = false;
			IsDocumentVisible = false;
			IsAttachmentsVisible = false;
			IsDescriptionFieldVisible = false;

			// The description gets its own text cell and is kept out of the returned list by the
			// last branch of the loop.
			if (null != CurrentRequest.Description)
			{
				DescriptionField = new TextCellModel(CurrentRequest.Description);
				IsDescriptionFieldVisible = true;
			}

			foreach (var property in properties)
			{
				if ("StartDate".Equals(property.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					// The direct cast throws if the definition's StartDate property is not a
					// RequestProperty of nullable DateTime; the same holds for each cast below.
					_startDateProperty = (RequestProperty<System.Nullable<System.DateTime>>)property;
					_startDateProperty.IsReadOnly = false;

					if (null != _startDateProperty.RelatedProperty)
					{
						_startDateProperty.RelatedProperty.IsReadOnly = false;
					}

					// A Date-typed property is captioned "Start Time" and any other type "Date";
					// IsValid later names this caption when the date is empty.
					if (_startDateProperty.DataType == CyveTix.Synergy.DataModels.DataType.Date)
					{
						_startDateProperty.Caption = Translator.Translate("1719", "Start Time");
					}
					else
					{
						_startDateProperty.Caption = Translator.Translate("8516", "Date");
					}

					StartDateField = new DateTimeCellModel(_startDateProperty);
					StartDateField.ValueChanged += OnValueChanged;
					IsStartDateVisible = true;
				}
				else if ("DurationInHour".Equals(property.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					_duration = (RequestProperty<double?>)property;
					// Each preparation resets the hours to zero, so IsValid blocks saving until
					// the picker sets a positive value. The display text below is then built from
					// 0.0, and a null result becomes an empty string.
					_duration.Value = 0.0;

					Duration = PSAHelpers.DurationStringFromQuantity(_duration.Value.HasValue ? _duration.Value.Value : 0.0) ?? "";
					DurationCaption = Translator.Translate("5910", "Duration");
					IsDurationVisible = true;
				}
				else if ("DeliverableCode".Equals(property.Name))
				{
					_deliverableProperty = (RequestProperty<string>)property;
					_deliverableProperty.Caption = Translator.Translate("32961", "Deliverable");
					// Optional at first; OnValueChanged makes it mandatory and visible only when
					// the chosen project row calls for deliverables and WBS lines.
					_deliverableProperty.IsMandatory = false;

					DeliverableField = new EntityBrowserCellModel(_deliverableProperty, CurrentRequest.RequestType, CurrentRequest.RequestId, _requestRepository, _navigationService);
					DeliverableField.OnValueChanged += OnValueChanged;
					DeliverableField.IsMandatory = false;
				}
				else if ("ProjectNumber".Equals(property.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					_projectProperty = (RequestProperty<string>)property;
					_projectProperty.Caption = Translator.Translate("8657", "Project");
					// With no display text but a stored project number, the number itself is shown
					// so a prefilled project is not blank.
					if (String.IsNullOrEmpty(_projectProperty.BrowserDisplayValue) && !String.IsNullOrEmpty(_projectProperty.Value))
					{
						_projectProperty.BrowserDisplayValue = _projectProperty.Value;
					}

					ProjectField = new EntityBrowserCellModel(_projectProperty, CurrentRequest.RequestType, CurrentRequest.RequestId, _requestRepository, _navigationService);
					ProjectField.IsMandatory = true;
					// The clear button appears only when a project value is already present.
					ProjectField.IsClearVisible = !String.IsNullOrEmpty(_projectProperty.Value);
					ProjectField.OnValueChanged += OnValueChanged;
					ProjectField.OnValueCleared += ProjectField_OnValueCleared;

					IsProjectVisible = true;
				}
				else if ("ResourceID".Equals(property.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					_resourceProperty = (RequestProperty<int?>)property;
					// The resource is always overwritten with the signed-in user's resource id and
					// gets no visible field; a null id gives an empty display string.
					_resourceProperty.Value = _applicationInfo.UserInfo.ResourceId;
					_resourceProperty.BrowserDisplayValue = _resourceProperty.Value.ToString();
				}
				else if ("AccountID".Equals(property.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					_accountProperty = (RequestProperty<Guid?>)property;
					_accountProperty.Caption = Translator.Translate("8", "Account");

					AccountField = new PSAAccountBrowserCellModel(_accountProperty, CurrentRequest, _requestRepository, _navigationService);
					AccountField.IsMandatory = false;
					// The clear button appears only when an account Guid is already set.
					AccountField.IsClearVisible = _accountProperty.Value.HasValue;
					AccountField.OnValueChanged += OnValueChanged;
					AccountField.OnValueCleared += AccountField_OnValueCleared;

					IsAccountVisible = true;
				}
				else if ("WBSLine".Equals(property.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					_wbsProperty = (RequestProperty<Guid?>)property;

					WBSField = new EntityBrowserCellModel(_wbsProperty, CurrentRequest.RequestType, CurrentRequest.RequestId, _requestRepository, _navigationService);
					WBSField.IsMandatory = false;
					WBSField.OnValueChanged += OnValueChanged;
				}
				else if ("ItemCode".Equals(property.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					_activityProperty = (RequestProperty<string>)property;

					ActivityField = new EntityBrowserCellModel(_activityProperty, CurrentRequest.RequestType, CurrentRequest.RequestId, _requestRepository, _navigationService);
					ActivityField.IsMandatory = true;
					ActivityField.OnValueChanged += OnValueChanged;

					// If the activity depends on a "BudgetLine" parent, that parent is swapped for
					// a fresh property with an empty value. The activity browser then still sees a
					// BudgetLine dependency, but without the definition's own value.
					var budgetLineParent = _activityProperty.DependencyParents?.FirstOrDefault(x => x.Name.Equals("BudgetLine", StringComparison.OrdinalIgnoreCase));

					if (null != budgetLineParent)
					{
						// The index is taken before removal so Insert puts the replacement back in
						// the same slot. For example, parents [ProjectNumber, BudgetLine, X] give
						// index 1, and the new property goes back in at 1.
						var order = _activityProperty.DependencyParents.IndexOf(budgetLineParent);
						_activityProperty.DependencyParents.Remove(budgetLineParent);

						var prop = new RequestProperty<string>()
						{
							Name = "BudgetLine",
							DataType = DataType.Int
						};
						prop.SetInitialValue("");

						_activityProperty.DependencyParents.Insert(order, prop);
					}
				}
				else if ("DocumentID".Equals(property.Name))
				{
					_documentProperty = (RequestProperty<Guid?>)property;

					DocumentField = new EntityBrowserCellModel(_documentProperty, CurrentRequest.RequestType, CurrentRequest.RequestId, _requestRepository, _navigationService);
					DocumentField.OnValueChanged += OnValueChanged;
				}
				else if (null == CurrentRequest.Description || !CurrentRequest.Description.Equals(property))
				{
					// Precedence makes this IsMandatory && (IsEmpty || PSAShowAllMandatoryFields).
					// A mandatory empty property is always returned, and a filled one only when
					// the server asks to show all mandatory fields. Optional properties are never
					// returned.
					if (property.IsMandatory && property.IsEmpty() || (property.IsMandatory && _applicationInfo.ServerInfo.PSAShowAllMandatoryFields))
					{
						result.Add(property);
					}
				}
			}

			// Only date, project and account are checked. With project and account missing and
			// default texts, the string builds to " ,Project ,Account", and the prefix strip below
			// turns it into "Project ,Account".
			var missing = false;
			var missingFields = string.Empty;

			if (null == _startDateProperty)
			{
				missingFields += " ," + Translator.Translate("8516", "Date");
				missing = true;
			}

			if (null == _projectProperty)
			{
				missingFields += " ," + Translator.Translate("8657", "Project");
				missing = true;
			}

			if (null == _accountProperty)
			{
				missingFields += " ," + Translator.Translate("8", "Account");
				missing = true;
			}

			if (missing)
			{
				AnalyticsCore.SendEvent(AnalyticsScreenName, "MissingMandatoryFields");

				if (missingFields.StartsWith(" ,", System.StringComparison.Ordinal))
				{
					missingFields = missingFields.Substring(2);
				}

				NotificationService.ShowNotificationBarOnly(
					$"The following fields are missing from your Hour entry definition: {missingFields}. This may result in unexpected behavior.",
					Translator.Translate("3749", "Warning"), -1, 0, true, 7, "");
			}

			// The project field is preset only when the definition has a ProjectNumber property.
			ProjectField?.PresetValue();

			// The returned list holds only the leftover mandatory properties; the dedicated fields
			// are published through the properties below.
			return result;
		}

		#endregion Helper Methods

		#region Properties

		/// <summary>
		/// GetStream is called on every read, so each binding read gets its own stream.
		/// </summary>
		public Stream DurationIcon => SvgIconLoader.GetStream(CoreIcons.StopWatch);

		private string _durationCaption;

		/// <summary>
		/// This setter and every one below it returns early on an equal value, so PropertyChanged
		/// fires only on a real change.
		/// </summary>
		public string DurationCaption
		{
			get => _durationCaption;
			set
			{
				if (string.Equals(_durationCaption, value, StringComparison.Ordinal))
				{
					return;
				}

				_durationCaption = value;
				OnPropertyChanged();
			}
		}

		private string _durationText;

		public string Duration
		{
			get => _durationText;
			set
			{
				if (string.Equals(_durationText, value, StringComparison.Ordinal))
				{
					return;
				}

				_durationText = value;
				OnPropertyChanged();
			}
		}

		private IconLabelButtonViewModel _cancelButton;

		public IconLabelButtonViewModel CancelButton
		{
			get => _cancelButton;
			set
			{
				if (Equals(_cancelButton, value))
				{
					return;
				}

				_cancelButton = value;
				OnPropertyChanged();
			}
		}

		private IconLabelButtonViewModel _saveButton;

		public IconLabelButtonViewModel SaveButton
		{
			get => _saveButton;
			set
			{
				if (Equals(_saveButton, value))
				{
					return;
				}

				_saveButton = value;
				OnPropertyChanged();
			}
		}

		private DateTimeCellModel _startDateField;

		public DateTimeCellModel StartDateField
		{
			get => _startDateField;
			set
			{
				if (Equals(_startDateField, value))
				{
					return;
				}

				_startDateField = value;
				OnPropertyChanged();
			}
		}

		private EntityBrowserCellModel _projectField;

		public EntityBrowserCellModel ProjectField
		{
			get => _projectField;
			set
			{
				if (Equals(_projectField, value))
				{
					return;
				}

				_projectField = value;
				OnPropertyChanged();
			}
		}

		private PSAAccountBrowserCellModel _accountField;

		public PSAAccountBrowserCellModel AccountField
		{
			get => _accountField;
			set
			{
				if (Equals(_accountField, value))
				{
					return;
				}

				_accountField = value;
				OnPropertyChanged();
			}
		}

		private EntityBrowserCellModel _activityField;

		public EntityBrowserCellModel ActivityField
		{
			get => _activityField;
			set
			{
				if (Equals(_activityField, value))
				{
					return;
				}

				_activityField = value;
				OnPropertyChanged();
			}
		}

		private EntityBrowserCellModel _wbsField;

		public EntityBrowserCellModel WBSField
		{
			get => _wbsField;
			set
			{
				if (Equals(_wbsField, value))
				{
					return;
				}

				_wbsField = value;
				OnPropertyChanged();
			}
		}

		private EntityBrowserCellModel _deliverableField;

		public EntityBrowserCellModel DeliverableField
		{
			get => _deliverableField;
			private set
			{
				if (Equals(_deliverableField, value))
				{
					return;
				}

				_deliverableField = value;
				OnPropertyChanged();
			}
		}

		private EntityBrowserCellModel _documentField;

		public EntityBrowserCellModel DocumentField
		{
			get => _documentField;
			private set
			{
				if (Equals(_documentField, value))
				{
					return;
				}

				_documentField = value;
				OnPropertyChanged();
			}
		}

		private TextCellModel _descriptionField;

		public TextCellModel DescriptionField
		{
			get => _descriptionField;
			private set
			{
				if (Equals(_descriptionField, value))
				{
					return;
				}

				_descriptionField = value;
				OnPropertyChanged();
			}
		}

		private bool _isWBSVisible;

		public bool IsWBSVisible
		{
			get => _isWBSVisible;
			set
			{
				if (_isWBSVisible == value)
				{
					return;
				}

				_isWBSVisible = value;
				OnPropertyChanged();
			}
		}

		private bool _isDeliverableVisible;

		public bool IsDeliverableVisible
		{
			get => _isDeliverableVisible;
			private set
			{
				if (_isDeliverableVisible == value)
				{
					return;
				}

				_isDeliverableVisible = value;
				OnPropertyChanged();
			}
		}

		private bool _isStartDateVisible;

		public bool IsStartDateVisible
		{
			get => _isStartDateVisible;
			set
			{
				if (_isStartDateVisible == value)
				{
					return;
				}

				_isStartDateVisible = value;
				OnPropertyChanged();
			}
		}

		private bool _isDurationVisible;

		public bool IsDurationVisible
		{
			get => _isDurationVisible;
			set
			{
				if (_isDurationVisible == value)
				{
					return;
				}

				_isDurationVisible = value;
				OnPropertyChanged();
			}
		}

		private bool _isProjectVisible;

		public bool IsProjectVisible
		{
			get => _isProjectVisible;
			set
			{
				if (_isProjectVisible == value)
				{
					return;
				}

				_isProjectVisible = value;
				OnPropertyChanged();
			}
		}

		private bool _isActivityVisible;

		public bool IsActivityVisible
		{
			get => _isActivityVisible;
			set
			{
				if (_isActivityVisible == value)
				{
					return;
				}

				_isActivityVisible = value;
				OnPropertyChanged();
			}
		}

		private bool _isAccountVisible;

		public bool IsAccountVisible
		{
			get => _isAccountVisible;
			set
			{
				if (_isAccountVisible == value)
				{
					return;
				}

				_isAccountVisible = value;
				OnPropertyChanged();
			}
		}

		private bool _isDependingFieldsVisible;

		public bool IsDependingFieldsVisible
		{
			get => _isDependingFieldsVisible;
			set
			{
				if (_isDependingFieldsVisible == value)
				{
					return;
				}

				_isDependingFieldsVisible = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Backed by the _isDocumentVisible field declared with the other private fields.
		/// </summary>
		public bool IsDocumentVisible
		{
			get => _isDocumentVisible;
			set
			{
				if (_isDocumentVisible == value)
				{
					return;
				}

				_isDocumentVisible = value;
				OnPropertyChanged();
			}
		}

		private bool _isAttachmentsVisible;

		public bool IsAttachmentsVisible
		{
			get => _isAttachmentsVisible;
			set
			{
				if (_isAttachmentsVisible == value)
				{
					return;
				}

				_isAttachmentsVisible = value;
				OnPropertyChanged();
			}
		}

		private bool _isDescriptionFieldVisible;

		public bool IsDescriptionFieldVisible
		{
			get => _isDescriptionFieldVisible;
			set
			{
				if (_isDescriptionFieldVisible == value)
				{
					return;
				}

				_isDescriptionFieldVisible = value;
				OnPropertyChanged();
			}
		}

		private ICommand _saveCommand;

		public ICommand SaveCommand
		{
			get => _saveCommand;
			set
			{
				if (Equals(_saveCommand, value))
				{
					return;
				}

				_saveCommand = value;
				OnPropertyChanged();
			}
		}

		private ICommand _cancelCommand;

		public ICommand CancelCommand
		{
			get => _cancelCommand;
			set
			{
				if (Equals(_cancelCommand, value))
				{
					return;
				}

				_cancelCommand = value;
				OnPropertyChanged();
			}
		}

		private ICommand _realizeNewDurationCommand;

		public ICommand RealizeNewDurationCommand
		{
			get => _realizeNewDurationCommand;
			set
			{
				if (Equals(_realizeNewDurationCommand, value))
				{
					return;
				}

				_realizeNewDurationCommand = value;
				OnPropertyChanged();
			}
		}

		#endregion Properties

		#region Commands

		private async void HandleCancelCommand()
		{
			// Leaves without saving; the analytics event is sent before navigation.
			AnalyticsCore.SendEvent(AnalyticsScreenName, "CancelTapped");
			await _navigationService.GoBack();
		}

		/// <summary>
		/// Stores the new hour entry on the day chosen (from midnight) and realizes it with the
		/// duration entered; the lists that show hours reload afterwards.
		/// </summary>
		private async void HandleSaveCommand(object obj)
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveTapped");

			// Validation runs before IsLoading is set, so a rejected save shows no loading state.
			if (!IsValid())
			{
				return;
			}

			// Every exit from here on resets IsLoading: the mandatory-fields branch, both catch
			// blocks and the success path.
			IsLoading = true;
			try
			{
				if (_startDateProperty?.Value != null)
				{
					// Keeps only the date part, so 14:30 on a chosen day is stored as midnight of
					// that day.
					_startDateProperty.Value = _startDateProperty.Value.Value.Date;
					// The entry lies on that day: the end, prefilled with the day the list offered, moves with it.
					if (CurrentRequest.RequestProperties.FirstOrDefault(p => "EndDate".Equals(p.Name, StringComparison.OrdinalIgnoreCase)) is RequestProperty<DateTime?> endDate)
					{
						endDate.Value = _startDateProperty.Value;
					}
				}

				// CurrentRequest is replaced with the request the repository returns, so the
				// attachment links and realization below use the saved RequestId. The cache gets
				// that same instance.
				CurrentRequest = await _requestRepository.SubmitRequest(CurrentRequest.RequestType, SelectRequestPropertiesForSave());
				RequestCache.SetRequest(CurrentRequest);

				// A null upload list gives an empty loop; each uploaded file is linked to the
				// saved request and marked with its id.
				foreach (var attachment in AttachmentBar.NewlyUploadedAttachments ?? Enumerable.Empty<AttachmentCellModel>())
				{
					await _requestRepository.SaveAttachmentToRequest(CurrentRequest.RequestId, attachment.Id, attachment.AttachmentFileName, attachment.AttachmentFileExtension);
					attachment.DocumentId = CurrentRequest.RequestId;
				}

				// Without a duration property the entry is realized with 0 hours.
				var result = await _repository.RealizeWithNewDuration(CurrentRequest.RequestId, _duration?.Value ?? 0);
				// When realization reports missing mandatory fields, the user is sent to the saved
				// request in MandatoryAction mode with the returned action. The normal go-back and
				// list refresh are skipped.
				if (result.ResultType == RealizeResult.RealizeResultType.RealizeResultTypeMandatoryFields)
				{
					IsLoading = false;
					await _navigationService.NavigateTo<IRequestCardEditViewModel>(new RequestNavigationParameter(result.Request.RequestId, CardMode.MandatoryAction, result.Action));
					return;
				}
			}
			catch (CalvetroAuthenticationException ex)
			{
				await Utilities.HandleAuthenticationException(ex);
				IsLoading = false;
				return;
			}
			catch (Exception ex)
			{
				await Utilities.HandleException(ex);
				IsLoading = false;
				return;
			}

			IsLoading = false;

			// Navigation back finishes before the refresh message is sent, and it is reached only
			// after a fully successful save.
			await _navigationService.GoBack();
			SendRefreshMessage();
		}

		/// <summary>
		/// An hour entry needs a day, hours above zero, and a project when the request type has
		/// one; each missing part is named to the user.
		/// </summary>
		private bool IsValid()
		{
			// The else-if chain reports only the first gap, checked in the order date, duration,
			// project. With zero hours and no project, only the duration caption is shown. A null
			// duration also counts as missing, because null > 0 is false.
			string missing = null;
			if (_startDateProperty != null && _startDateProperty.Value == null)
			{
				missing = _startDateProperty.Caption;
			}
			else if (_duration != null && !(_duration.Value > 0))
			{
				missing = DurationCaption;
			}
			else if (_projectProperty != null && string.IsNullOrEmpty(_projectProperty.Value))
			{
				missing = _projectProperty.Caption;
			}

			if (missing != null)
			{
				Utilities.ShowMessage($"{Translator.Translate("1795", "Mandatory")}: {missing}");
				return false;
			}

			return true;
		}

		private void SendRefreshMessage()
		{
			// Subscribers listen for "refreshlist" on senders typed as
			// IProjectHourEditCardViewModel.
			MessagingCenter.Instance.Send<IProjectHourEditCardViewModel>(this, "refreshlist");
		}

		#region RealizeNewDurationCommand

		/// <summary>
		/// Opens the duration picker flyout seeded with the current hours; taps arriving while
		/// _doubleTapPreventer is set only log "DoubleTapped".
		/// </summary>
		private void HandleRealizeNewDuration()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "ChangeDurationTapped");

			if (!_doubleTapPreventer)
			{
				AnalyticsCore.SendEvent(AnalyticsScreenName, "RealizeNewDurationTapped");
				_doubleTapPreventer = true;

				// The reset runs on a separate task after a 500 ms sleep and does not wait for the
				// picker to close.
				new System.Threading.Tasks.Task(() =>
				 {
					 System.Threading.Thread.Sleep(500);
					 _doubleTapPreventer = false;
				 }).Start();

				// The picker is resolved fresh from the container on each tap, and
				// IfUnresolved.Throw makes a missing registration throw instead of returning null.
				var vm = CyveTix.App.IoC.Container.Resolve<IDurationPickerViewModel>(IfUnresolved.Throw) as DurationPickerViewModel;
				vm.IsFromNewMode = true;

				// On Done the chosen hours go into _duration, the display text is rebuilt through
				// Realize, and the flyout closes.
				vm.DoneTapped += (donesender, donee) =>
				{
					_duration.Value = donee;
					Realize(donee);
					vm.Close(true);
				};
				_navigationService.ShowFlyout<IDurationPickerViewModel>(vm, _duration.Value);
			}
			else
			{
				AnalyticsCore.SendEvent(AnalyticsScreenName, "DoubleTapped");
			}
		}

		/// <summary>
		/// Stores the new hours and rebuilds the duration text; a formatting exception is passed to
		/// the shared handler instead of escaping this async void method.
		/// </summary>
		private async void Realize(double newDuration)
		{
			try
			{
				_duration.Value = newDuration;
				Duration = PSAHelpers.DurationStringFromQuantity(_duration.Value) ?? "";
			}
			catch (Exception ex)
			{
				await Utilities.HandleException(ex);
			}
		}

		#endregion RealizeNewDurationCommand

		#endregion Commands

		#region Private Methods

		/// <summary>
		/// Overrides the mode OnInitialized just set: the attachment bar is editable only when the
		/// attachments property is mandatory. Loading then ends.
		/// </summary>
		private void GetData()
		{
			if (null != CurrentRequest && null != CurrentRequest.Attachments && CurrentRequest.Attachments.IsMandatory)
			{
				AttachmentBar.SetMode(CardMode.Edit);
			}
			else
			{
				AttachmentBar.SetMode(CardMode.None);
			}

			IsLoading = false;
		}

		/// <summary>
		/// When the project ends up empty, every dependent field is cleared. Visibility is
		/// recomputed from the project value, new uploads are dropped, and the project search is
		/// reset.
		/// </summary>
		private void ProjectField_OnValueCleared(object sender, EventArgs e)
		{
			if (_isClearing)
			{
				return;
			}

			_isClearing = true;

			if (String.IsNullOrEmpty(_projectProperty.Value))
			{
				AccountField?.Clear();
				WBSField?.Clear();
				ActivityField?.Clear();
				DeliverableField?.Clear();
				DocumentField?.Clear();
			}

			IsDependingFieldsVisible = !String.IsNullOrEmpty(_projectProperty.Value);
			// An empty project hides all four dependents; with a project set, a dependent shows
			// only if its field exists, so a definition without WBSLine keeps IsWBSVisible false.
			IsDeliverableVisible = IsDependingFieldsVisible && null != DeliverableField;
			IsWBSVisible = IsDependingFieldsVisible && null != WBSField;
			IsActivityVisible = IsDependingFieldsVisible && null != ActivityField;
			IsDocumentVisible = IsDependingFieldsVisible && null != DocumentField;
			IsAttachmentsVisible = IsDependingFieldsVisible;
			AttachmentBar?.ClearNewAttachments();

			ProjectField?.ResetSearch();

			_isClearing = false;
		}

		/// <summary>
		/// Clearing the account also clears the project and the WBS, activity and deliverable
		/// fields. The document is emptied through its property and redrawn. Visibility then
		/// follows whatever project value remains after those clears.
		/// </summary>
		private void AccountField_OnValueCleared(object sender, EventArgs e)
		{
			if (_isClearing)
			{
				return;
			}

			_isClearing = true;
			ProjectField?.ResetSearch();
			ProjectField?.Clear();
			WBSField?.Clear();
			ActivityField?.Clear();
			DeliverableField?.Clear();

			IsDependingFieldsVisible = !String.IsNullOrEmpty(_projectProperty.Value);
			IsDeliverableVisible = IsDependingFieldsVisible && null != DeliverableField;
			IsWBSVisible = IsDependingFieldsVisible && null != WBSField;
			IsActivityVisible = IsDependingFieldsVisible && null != ActivityField;
			IsDocumentVisible = IsDependingFieldsVisible && null != DocumentField;
			IsAttachmentsVisible = IsDependingFieldsVisible;
			AttachmentBar?.ClearNewAttachments();

			_documentProperty?.Clear();
			DocumentField?.Redraw();

			_isClearing = false;
		}

		/// <summary>
		/// Copies a browser selection into its property by property name and redraws that field.
		/// Senders that are not EntityBrowserCellModel are ignored, and the event args are read as
		/// BrowserEventArgs with the chosen row.
		/// </summary>
		private void OnValueChanged(object sender, EventArgs e)
		{
			if (sender is EntityBrowserCellModel model)
			{
				var eventArgs = e as BrowserEventArgs;
				var missingFields = string.Empty;

				if ("ProjectNumber".Equals(model.Property.Name))
				{
					_projectProperty.Value = eventArgs.Row.Value;
					_projectProperty.BrowserDisplayDescription = eventArgs.Row.DisplayDescription;
					ProjectField.Redraw();
					ProjectField.IsClearVisible = true;

					AccountField?.Redraw();
					// The account browser is redrawn and prefetched with the account name taken
					// from the chosen project row.
					AccountField?.DoPrefetch(ProjectBrowserRows.AccountName(eventArgs.Row));

					IsDependingFieldsVisible = !String.IsNullOrEmpty(_projectProperty.Value);

					// When the chosen project row calls for deliverables and WBS lines, both
					// fields turn mandatory and visible, lose any earlier value and refresh.
					// Either field missing from the definition is named in one error message.
					if (IsDependingFieldsVisible && ProjectBrowserRows.UseDeliverableWBS(eventArgs.Row))
					{
						if (null != DeliverableField)
						{
							DeliverableField.IsMandatory = true;
							IsDeliverableVisible = true;
							_deliverableProperty.Clear();
							DeliverableField.Refresh();
						}
						else
						{
							missingFields += " ," + Translator.Translate("32961", "Deliverable");
						}

						if (null != WBSField)
						{
							WBSField.IsMandatory = true;
							IsWBSVisible = true;
							_wbsProperty.Clear();
							WBSField.Refresh();
						}
						else
						{
							missingFields += " ," + Translator.Translate("39756", "WBS Line");
						}

						if (null != ActivityField)
						{
							// The activity list is refreshed so it matches the newly chosen
							// project.
							ActivityField.Refresh();
						}

						if (!string.IsNullOrEmpty(missingFields))
						{
							AnalyticsCore.SendEvent(AnalyticsScreenName, "MissingWBSORDeliveryMandatoryFields");

							if (missingFields.StartsWith(" ,", System.StringComparison.Ordinal))
							{
								missingFields = missingFields.Substring(2);
							}

							Utilities.ShowErrorMessage($"The following fields are missing from your Hour entry definition: {missingFields}. This may result in unexpected behavior.");
						}
					}
					else
					{
						// Otherwise both fields become optional and hidden, and any value they
						// hold is left in place.
						if (null != DeliverableField)
						{
							DeliverableField.IsMandatory = false;
							IsDeliverableVisible = false;
						}

						if (null != WBSField)
						{
							WBSField.IsMandatory = false;
							IsWBSVisible = false;
						}
					}

					IsActivityVisible = IsDependingFieldsVisible && null != ActivityField;
					IsAttachmentsVisible = IsDependingFieldsVisible;
					// Document visibility here checks _documentProperty; it is set together with
					// DocumentField in OnPrepareProperties.
					IsDocumentVisible = IsDependingFieldsVisible && null != _documentProperty;
				}
				else if ("AccountID".Equals(model.Property.Name))
				{
					// The row value is parsed with new Guid, which throws FormatException if it is
					// not a Guid; the same holds for WBS and document below.
					_accountProperty.Value = new Guid(eventArgs.Row.Value);
					_accountProperty.BrowserDisplayDescription = eventArgs.Row.DisplayDescription;
					AccountField.Redraw();
					AccountField.IsClearVisible = true;

					// After an account is chosen, the project browser's search is reset.
					ProjectField?.ResetSearch();
				}
				else if ("ItemCode".Equals(model.Property.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					_activityProperty.Value = eventArgs.Row.Value;
					_activityProperty.BrowserDisplayDescription = eventArgs.Row.DisplayDescription;
					ActivityField.Redraw();
				}
				else if ("DeliverableCode".Equals(model.Property.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					_deliverableProperty.Value = eventArgs.Row.Value;
					_deliverableProperty.BrowserDisplayDescription = eventArgs.Row.DisplayDescription;
					DeliverableField.Redraw();
				}
				else if ("WBSLine".Equals(model.Property.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					_wbsProperty.Value = new Guid(eventArgs.Row.Value);
					_wbsProperty.BrowserDisplayDescription = eventArgs.Row.DisplayDescription;
					WBSField.Redraw();
				}
				else if ("DocumentID".Equals(model.Property.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					_documentProperty.Value = new Guid(eventArgs.Row.Value);
					_documentProperty.BrowserDisplayDescription = eventArgs.Row.DisplayDescription;
					DocumentField?.Redraw();
				}
			}
		}

		#endregion Private Methods
	}
}
