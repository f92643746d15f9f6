/*
 * Drives the survey header screen for one survey request. On initialization it loads the request
 * for Parameter.ID. If the request has no header yet, it creates and saves one; otherwise it loads
 * the existing header. It then loads the question list and fills the bindable display and status
 * properties. When no request or header is found and the list item has a completed date, it shows
 * a read-only completed view built from Parameter.ListItemData. A "QuestionAnswered" message only
 * sets a flag, so the reload happens the next time the view appears; Save writes the start date
 * and remarks back into the header.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request;
using TorveDor.Survey.Constants;
using TorveDor.Survey.Controls.Cells.CellModels;
using TorveDor.Survey.DataSources;
using TorveDor.Survey.Helpers;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;
using Xamarin.Forms;

namespace TorveDor.Survey.ViewModels
{
    /// <summary>
    /// Data flows from GetData into the bindable properties below, and from StartDate and
    /// RemarkEditor back into the header through SaveData.
    /// </summary>
    public class SurveyHeaderViewModel : BaseViewModel, ISurveyHeaderViewModel
    {
        #region Constructors

        /// <summary>
        /// Null until GetData finds or creates a header; SaveData does nothing while it is null,
        /// and a null value here also allows the completed view.
        /// </summary>
        private SurveyHeader _surveyHeader;
        /// <summary>
        /// Request loaded for Parameter.ID; when it is null, the navigation commands fall back to
        /// values from Parameter.ListItemData.
        /// </summary>
        private SurveyRequest _surveyRequest;
        /// <summary>
        /// Holds every question, inactive ones included, so each count and each list passed on
        /// filters out QuestionInActive.
        /// </summary>
        private List<SurveyQuestion> _fullQuestionList;
        /// <summary>
        /// Set by the QuestionAnswered message and cleared in OnViewIsAppearing once a reload has
        /// been started.
        /// </summary>
        private bool _needsRefresh;
        private readonly ISurveySettingsDataSource _surveySettings;
        private readonly ISurveyRepository _surveyRepository = null;
        private readonly INavigationService _navigationService = null;
        /// <summary>
        /// Supplies the current user's ResourceId, which becomes ConductedBy on newly created
        /// headers.
        /// </summary>
        private readonly IApplicationInfo _applicationInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        public SurveyHeaderViewModel(ISurveyRepository surveyRepository, INavigationService navigationService, IApplicationInfo applicationInfo, ISurveySettingsDataSource surveySettings)
        {
            _surveySettings = surveySettings;
            _surveyRepository = surveyRepository;
            // The application info is resolved from the DryIoc container rather than taken from
            // the constructor argument.
            _navigationService = navigationService;            _applicationInfo = DryIoc.Resolver.Resolve<IApplicationInfo>(IoC.Container);
            Titlebar = new TitlebarViewModel(Translator.Translate("294900", "Survey"), true, false);
            RequestCommand = new Command(HandleRequestCommand);
            SaveCommand = new Command(HandleSaveCommand);
            SurveyCommand = new Command(HandleSurveyCommand);
            AllQACommand = new Command(ShowALLQACommand);
            // Memo editor starts empty; GetData and OnViewIsAppearing fill it from the header's
            // AdditionalRemarks.
            RemarkEditor = new EditableFieldViewModel(EditableFieldViewModel.FieldType.Memo,
                                                      Translator.Translate("40917", "Additional remarks"),
                                                      "",
                                                      true);
            AnalyticsScreenName = "SurveyHeader";
            // Unsubscribing first keeps at most one QuestionAnswered handler registered for this
            // instance.
            MessagingCenter.Instance.Unsubscribe<BaseSurveyCellModel>(this, "QuestionAnswered");
            MessagingCenter.Instance.Subscribe<BaseSurveyCellModel>(this, "QuestionAnswered", UpdateValues);
            // The Save button added here is removed again when the completed view is shown.
            Titlebar.AddRightButton(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("24522", "Save"), SaveCommand);

        }

        /// <summary>
        /// Only flags the data as stale, so answers given on later screens are picked up when this
        /// view appears again instead of reloading in the background.
        /// </summary>
        private void UpdateValues(BaseSurveyCellModel obj)
        {
            _needsRefresh = true;
        }

        /// <summary>
        /// First load of the screen; GetData reads Parameter, so Parameter must be set by this
        /// point.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            GetData();
        }
		
        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            // Asks the repository to cancel its in-flight work when the view goes away.
            _surveyRepository.Cancel();
            base.OnViewIsDisappearing(sender, e);
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            // Remarks that were typed but never saved are replaced by the header's stored value
            // each time the view reappears.
            if(_surveyHeader != null)
            {
                RemarkEditor.UpdateTextValue(_surveyHeader.AdditionalRemarks);
            }
            // GetData is async void and not awaited, so the flag is cleared as soon as the reload
            // starts; GetData itself sets IsLoading back to false.
            if(_needsRefresh)
            {
                IsLoading = true;
                GetData();
                _needsRefresh = false;
            }
        }
        #endregion //Constructors

        #region Commands

        public ICommand SaveCommand { get; }
        public ICommand SurveyCommand { get; }
        public ICommand AllQACommand { get; }

        /// <summary>
        /// Default caption combines "View results" and "Sign"; the completed view reduces it to
        /// "View results" alone.
        /// </summary>
        private string _resultsCaption = $"{Translator.Translate("294912", "View results")} / {Translator.Translate("40861", "Sign")}";
        public string ResultsCaption
        {
            get { return _resultsCaption; }
            set
            {
                if (string.Equals(_resultsCaption, value, StringComparison.Ordinal)) return;
                _resultsCaption = value;
                NotifyPropertyChanged();
            }
        }

        public ICommand RequestCommand { get; }
        /// <summary>
        /// The _itemTapped guard ignores further taps until the awaited navigation returns,
        /// preventing duplicate pushes.
        /// </summary>
        private async void HandleRequestCommand()
        {
            if (!_itemTapped)
            {
                _itemTapped = true;
                    // Uses the loaded request's RequestID when there is one, and otherwise the
                    // RequestId of the list item that opened this screen.
                    await _navigationService.NavigateToEntity<Guid>("Request", _surveyRequest == null ? Parameter.ListItemData.RequestId : _surveyRequest.RequestID);
                    _itemTapped = false;
            }
        }

        private void HandleSaveCommand()
        {
            // SaveData is async void, so the analytics event is sent without waiting for the save
            // to finish.
            SaveData();
            CyveTix.Helpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "SurveyHeader_SaveTapped");
        }

        private async void HandleSurveyCommand()
        {
            CyveTix.Helpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "SurveyHeader_SurveyTapped");
            // The condition reduces to "no preferences, or UseGrouped is set": that opens the
            // grouped view, and any other case opens the question-by-question view. Both branches
            // dereference _surveyRequest and _fullQuestionList, which matches the survey button
            // being visible only when both are loaded.
            if (_surveySettings.SurveyPreferences == null || (_surveySettings.SurveyPreferences != null && _surveySettings.UseGrouped))
            {
                GroupViewParameter parameter = new GroupViewParameter();
                parameter.SurveyCode = _surveyRequest.SurveyCode;
                parameter.SurveyHeaderID = _surveyRequest.SurveyHeaderID;
                // Only active questions are prefilled, matching the counts shown on this screen.
                parameter.PrefilledList = _fullQuestionList.Where(q => !q.QuestionInActive).ToList();
                _navigationService.NavigateTo<ISurveyGroupViewModel>(parameter);
            }
            else
            {
                QAViewParameter parameter = new QAViewParameter();
                parameter.SurveyHeaderID = _surveyRequest.SurveyHeaderID;
                // The total comes from the request's NumberQuestions rather than from the filtered
                // list's count.
                parameter.TotalNumberOfQuestions = _surveyRequest.NumberQuestions;
                parameter.PrefilledList = _fullQuestionList.Where(q => !q.QuestionInActive).ToList();
                _navigationService.NavigateTo<ISurveyQAViewModel>(parameter);
            }
        }

        private void ShowALLQACommand()
        {
            CyveTix.Helpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "SurveyHeader_AllQATapped");
            // Read-only only when no header exists and the list item has a completed date, the
            // same case that shows the completed view. With no loaded request, for example,
            // HeaderID comes from ListItemData.SurveyHeaderId, AccountID and ProjectNumber are
            // null, SurveyTypeEnterHours is false and RequestNumber is 0.
            _navigationService.NavigateTo<ISurveyAllQAViewModel>(new AllQAParameter()
            {
                IsReadOnly = _surveyHeader == null && !string.IsNullOrEmpty(Parameter.ListItemData.CompletedDate),
                HeaderID = _surveyRequest == null || _surveyRequest.SurveyHeaderID == null ? Parameter.ListItemData.SurveyHeaderId.ToString() : _surveyRequest.SurveyHeaderID,
                AccountID = _surveyRequest == null ? null : _surveyRequest.AccountID,
                AccountName = _surveyRequest == null || _surveyRequest.AccountName == null ? Parameter.ListItemData.AccountName : _surveyRequest.AccountName,
                ProjectNumber = _surveyRequest == null ? null : _surveyRequest.ProjectNumber,
                SurveyTypeEnterHours = _surveyRequest != null && _surveyRequest.SurveyTypeEnterHours,
                RequestNumber = _surveyRequest == null ? 0 : _surveyRequest.RequestNumber,
            });
        }
        #endregion //Commands

        #region Properties
        /// <summary>
        /// Every setter below returns early on an unchanged value (ordinal comparison for strings)
        /// so bindings are notified only on real changes. IsCompleted becomes true only in the
        /// completed view.
        /// </summary>
        public bool IsCompleted
        {
            get { return _isCompleted; }
            set
            {
                if (_isCompleted == value)
                {
                    return;
                }
                _isCompleted = value;
                NotifyPropertyChanged(GetPropertyName(() => IsCompleted));
            }
        }
        private bool _isCompleted;

        /// <summary>
        /// Set true at the start of every GetData and false in the completed view, which has no
        /// answer counts to show.
        /// </summary>
        public bool IsAnsweredVisible
        {
            get { return _isAnsweredVisible; }
            set
            {
                if (_isAnsweredVisible == value)
                {
                    return;
                }
                _isAnsweredVisible = value;
                NotifyPropertyChanged(GetPropertyName(() => IsAnsweredVisible));
            }
        }
        private bool _isAnsweredVisible;

        public string EndDateLabel
        {
            get
            {
                return Translator.Translate("22526", "End date");
            }
        }


        /// <summary>
        /// GetData uses ID to find the request and ListItemData as the fallback source for the
        /// completed view and the commands.
        /// </summary>
        public SurveyHeaderParameter Parameter
        {
            get { return _parameter; }
            set
            {
                if (Equals(_parameter, value))
                {
                    return;
                }
                _parameter = value;
                NotifyPropertyChanged(GetPropertyName(() => Parameter));
            }
        }
        private SurveyHeaderParameter _parameter;


        /// <summary>
        /// Filled only in the completed view, from ListItemData.CompletedDate as given.
        /// </summary>
        public string EndDateText
        {
            get { return _endDateText; }
            set
            {
                if (string.Equals(_endDateText, value, StringComparison.Ordinal)) return;
                _endDateText = value;
                NotifyPropertyChanged(GetPropertyName(() => EndDateText));
            }
        }
        private string _endDateText;

        public string SurveyHeaderTitle
        {
            get { return _surveyHeaderTitle; }
            set 
            { 
                if (string.Equals(_surveyHeaderTitle, value, StringComparison.Ordinal)) return;
                _surveyHeaderTitle = value;
                NotifyPropertyChanged(GetPropertyName(() => SurveyHeaderTitle));
            }
        }
        private string _surveyHeaderTitle;

        public string SurveyTypeNumber
        {
            get { return _surveyTypeNumber; }
            set
            {
                if (string.Equals(_surveyTypeNumber, value, StringComparison.Ordinal)) return;
                _surveyTypeNumber = value;
                NotifyPropertyChanged(GetPropertyName(() => SurveyTypeNumber));
            }
        }
        private string _surveyTypeNumber;

        public string SurveyType
        {
            get { return _surveyType; }
            set
            {
                if (string.Equals(_surveyType, value, StringComparison.Ordinal)) return;
                _surveyType = value;
                NotifyPropertyChanged(GetPropertyName(() => SurveyType));
            }
        }
        private string _surveyType;

        public string SurveyNumber
        {
            get { return _surveyNumber; }
            set
            {
                if (string.Equals(_surveyNumber, value, StringComparison.Ordinal)) return;
                _surveyNumber = value;
                NotifyPropertyChanged(GetPropertyName(() => SurveyNumber));
            }
        }
        private string _surveyNumber;

        public string SurveyNumberCaption
        {
            get
            {
                return Translator.Translate("35748", "Request ID");
            }
        }

        /// <summary>
        /// Formatted as "/N" so it reads after NumberAnswered: 4 answered of 10 active questions
        /// shows "4" and "/10". The completed view sets a plain "0" instead.
        /// </summary>
        public string NumberOfQuestions
        {
            get { return _numberOfQuestions; }
            set
            {
                if (string.Equals(_numberOfQuestions, value, StringComparison.Ordinal)) return;
                _numberOfQuestions = value;
                NotifyPropertyChanged(GetPropertyName(() => NumberOfQuestions));
            }
        }
        private string _numberOfQuestions;
        public string NumberAnswered
        {
            get { return _numberAnswered; }
            set
            {
                if (string.Equals(_numberAnswered, value, StringComparison.Ordinal)) return;
                _numberAnswered = value;
                NotifyPropertyChanged(GetPropertyName(() => NumberAnswered));
            }
        }
        private string _numberAnswered;

        public string NumberOfQuestionsCaption
        {
            get { return Translator.Translate("294954", "Answered"); }
        }

        /// <summary>
        /// Set only in the completed view; the normal path shows StartDate as a DateTime instead.
        /// </summary>
        public string StartDateText
        {
            get { return _startDateText; }
            set
            {
                if (string.Equals(_startDateText, value, StringComparison.Ordinal)) return;
                _startDateText = value;
                NotifyPropertyChanged(GetPropertyName(() => StartDateText));
            }
        }
        private string _startDateText;

        /// <summary>
        /// Orange for started, red for pending and green for completed, each read from the
        /// application resources.
        /// </summary>
        public Color StatusColor
        {
            get { return _statusColor; }
            set
            {
                if (_statusColor == value) return;
                _statusColor = value;
                NotifyPropertyChanged(GetPropertyName(() => StatusColor));
            }
        }
        private Color _statusColor;


        public Stream StatusIcon
        {
            get { return _statusIcon; }
            set
            {
                if (Equals(_statusIcon, value))
                {
                    return;
                }
                _statusIcon = value;
                NotifyPropertyChanged(GetPropertyName(() => StatusIcon));
            }
        }
        private Stream _statusIcon;

        /// <summary>
        /// Translated text for the same three states as StatusColor: started, pending or survey
        /// completed.
        /// </summary>
        public string StatusLabel
        {
            get { return _statusLabel; }
            set
            {
                if (string.Equals(_statusLabel, value, StringComparison.Ordinal)) return;
                _statusLabel = value;
                NotifyPropertyChanged(GetPropertyName(() => StatusLabel));
            }
        }
        private string _statusLabel;

        /// <summary>
        /// "Continue" when the survey is started, "Start survey" when it is pending.
        /// </summary>
        public string StartCaption
        {
            get { return _startCaption; }
            set
            {
                if (string.Equals(_startCaption, value, StringComparison.Ordinal)) return;
                _startCaption = value;
                NotifyPropertyChanged(GetPropertyName(() => StartCaption));
            }
        }
        private string _startCaption;

        /// <summary>
        /// Visible once the survey is started and in the completed view; hidden while pending.
        /// </summary>
        public bool IsResultsButtonVisible
        {
            get { return _isResultsButtonVisible; }
            set
            {
                if (_isResultsButtonVisible == value)
                {
                    return;
                }
                _isResultsButtonVisible = value;
                NotifyPropertyChanged(GetPropertyName(() => IsResultsButtonVisible));
            }
        }
        private bool _isResultsButtonVisible;
        /// <summary>
        /// Recomputed after each load and forced off in the completed view.
        /// </summary>
        public bool IsSurveyButtonVisible
        {
            get { return _isSurveyButtonVisible; }
            set
            {
                if (_isSurveyButtonVisible == value)
                {
                    return;
                }
                _isSurveyButtonVisible = value;
                NotifyPropertyChanged(GetPropertyName(() => IsSurveyButtonVisible));
            }
        }
        private bool _isSurveyButtonVisible;

        public TitlebarViewModel Titlebar
        {
            get { return _titlebarViewModel; }
            set
            {
                if (Equals(_titlebarViewModel, value))
                {
                    return;
                }
                _titlebarViewModel = value;
                NotifyPropertyChanged(GetPropertyName(() => Titlebar));
            }
        }
        private TitlebarViewModel _titlebarViewModel;

        public EditableFieldViewModel RemarkEditor
        {
            get { return _remarkEditor; }
            set
            {
                if (Equals(_remarkEditor, value))
                {
                    return;
                }
                _remarkEditor = value;
                NotifyPropertyChanged(GetPropertyName(() => RemarkEditor));
            }
        }
        private EditableFieldViewModel _remarkEditor;

        public string StartDateLabel
        {
            get { return Translator.Translate("3392", "Start date"); }
        }

        /// <summary>
        /// Fetches the icon stream on every read.
        /// </summary>
        public Stream ChevronRightIcon
        {
            get { return SvgIconLoader.GetStream(CoreIcons.ChevronRight); }
        }

        /// <summary>
        /// Stays at default(DateTime) when the header has no start date, and SaveData writes
        /// whatever value it holds into the header.
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                if (DateTime.Equals(_startDate, value)) return;
                _startDate = value;
                NotifyPropertyChanged(GetPropertyName(() => StartDate));
            }
        }
        private DateTime _startDate;
        #endregion //Properties

        #region Methods
        /// <summary>
        /// Get data from local database
        /// </summary>
        private async void GetData()
        {
            // Any failure while loading goes to Utilities.HandleException; the button and
            // completed-view logic after the catch runs in both cases.
            try
            {
                _surveyRequest = await _surveyRepository.GetSurveyRequest(Parameter.ID);
                IsAnsweredVisible = true;
                if (_surveyRequest != null)
                {
                    // No header exists yet for this request, so one is built from the request ID,
                    // the survey code and the current user, then saved at once so later loads find
                    // it by ID.
                    if (_surveyRequest.SurveyHeaderID == null)
                    {
                        _surveyHeader = new SurveyHeader
                        {
                            RequestID = _surveyRequest.RequestID,
                            SurveyCode = _surveyRequest.SurveyCode,
                            ConductedBy = _applicationInfo.UserInfo.ResourceId
                        };
                        // An empty or unparseable SurveyStartDate falls back to today's date at
                        // midnight. For example, "not a date" yields DateTime.Now.Date, while a
                        // parseable string is converted using the current culture.
                        if (!string.IsNullOrEmpty(_surveyRequest.SurveyStartDate))
                        {
                            DateTime requestStartDate;
                            if (DateTime.TryParse(_surveyRequest.SurveyStartDate, out requestStartDate))
                            {
                                _surveyHeader.StartDate = requestStartDate;
                            }
                            else
                            {
                                _surveyHeader.StartDate = DateTime.Now.Date;
                            }
                        }
                        else
                        {
                            _surveyHeader.StartDate = DateTime.Now.Date;
                        }
                        // The saved header replaces the local one because it carries the
                        // SurveyHeaderID used below.
                        _surveyHeader = await _surveyRepository.SaveSurveyHeader(_surveyHeader);
                    }
                    else
                    {
                        _surveyHeader = await _surveyRepository.GetSurveyHeader(_surveyRequest.SurveyHeaderID);
                    }
                    // Copying the ID back onto the request lets the navigation commands use it
                    // without going back to the list item.
                    _surveyRequest.SurveyHeaderID = _surveyHeader.SurveyHeaderID;
                    // Questions can only be loaded once the header ID is known.
                    _fullQuestionList = await _surveyRepository.GetSurveyQA(_surveyRequest.SurveyHeaderID);

                    if (_surveyHeader != null)
                    {
                        // Inactive questions are excluded from both counts. With 12 questions, 2
                        // of them inactive and 4 answered active ones, this shows "4" and "/10".
                        var totalQuestions = _fullQuestionList.Count(q => !q.QuestionInActive);

                        SurveyHeaderTitle = _surveyRequest.RequestDescription;
                        SurveyNumber = NumberHelper.EntityNumberFromInt(_surveyRequest.RequestNumber);
                        SurveyType = _surveyRequest.SurveyDescription;
                        SurveyTypeNumber = _surveyRequest.SurveyCode;
                        NumberOfQuestions = string.Format("/{0}", totalQuestions);
                        NumberAnswered = string.Format("{0}", _fullQuestionList.Where(q => q.IsAnswered && !q.QuestionInActive).Count());

                        // The header's start date is nullable; when it is missing, StartDate keeps
                        // its previous value.
                        if (_surveyHeader.StartDate != null)
                        {
                            StartDate = (DateTime)_surveyHeader.StartDate;
                        }
                        RemarkEditor.UpdateTextValue(_surveyHeader.AdditionalRemarks);
                        // SurveyStarted chooses between the in-progress styling and the pending
                        // styling, including whether results can be opened.
                        if (_surveyRequest.SurveyStarted)
                        {
                            StatusColor = (Color)Application.Current.Resources["OrangeMedium"];
                            StatusIcon = SvgIconLoader.GetStream(typeof(SurveyIcons),SurveyIcons.SurveyInProgress);
                            StatusLabel = Translator.Translate("38765", "Started");
                            IsResultsButtonVisible = true;
                            StartCaption = Translator.Translate("3949", "Continue");
                        }
                        else
                        {
                            StatusColor = (Color)Application.Current.Resources["RedMedium"];
                            StatusIcon = SvgIconLoader.GetStream(typeof(SurveyIcons),SurveyIcons.SurveyOpen);
                            StatusLabel = Translator.Translate("35108", "Pending");
                            IsResultsButtonVisible = false;
                            StartCaption = Translator.Translate("294911", "Start survey");
                        }
                    }
                }
                // Reached even when no request was found, so the loading indicator always clears.
                IsLoading = false;
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
                IsLoading = false;
            }
            // If loading failed before the question list arrived, the survey button stays hidden
            // because its command needs both the request and the list.
            IsSurveyButtonVisible = _surveyRequest != null && _fullQuestionList != null;
            // The completed view needs both a missing request or header and a non-blank completed
            // date; with no completed date, the screen keeps whatever values were set before.
            if (_surveyRequest == null || _surveyHeader == null)
            {
                if (!string.IsNullOrWhiteSpace(Parameter.ListItemData.CompletedDate))
                {
                    ResultsCaption = Translator.Translate("294912", "View results");
                    RemarkEditor.SetReadOnly(true);
                    // Removing the title bar buttons drops Save, since a completed survey has no
                    // header to write.
                    Titlebar.RightButtons.Clear();
                    IsAnsweredVisible = false;
                    IsCompleted = true;
                    EndDateText = Parameter.ListItemData.CompletedDate;
                    SurveyHeaderTitle = Parameter.ListItemData.Name;
                    SurveyType = Parameter.ListItemData.Description;
                    SurveyTypeNumber = Parameter.ListItemData.ProjectNumber;
                    // No question list is loaded here, so both counts are shown as plain zeros.
                    NumberOfQuestions = "0";
                    NumberAnswered = "0";
                    StartDateText = Parameter.ListItemData.StartDate;
                    SurveyNumber = NumberHelper.EntityNumberFromInt(Parameter.ListItemData.RequestNumber);
                    StatusColor = (Color)Application.Current.Resources["GreenMedium"];
                    StatusIcon = SvgIconLoader.GetStream(typeof(SurveyIcons),SurveyIcons.SurveyDone);
                    StatusLabel = Translator.Translate("294952", "Survey completed");

                    // A completed survey cannot be started again, but its results can still be
                    // opened.
                    IsSurveyButtonVisible = false;
                    IsResultsButtonVisible = true;
                    
                }
            }

        }

        /// <summary>
        /// Saves data into the local database
        /// </summary>
        private async void SaveData()
        {
            try
            {
                // Nothing is saved while no header is loaded, for example in the completed view.
                if (_surveyHeader != null)
                {
                    // Copies the editable screen values into the header before writing it; the
                    // returned header is not kept.
                    _surveyHeader.StartDate = StartDate;
                    _surveyHeader.AdditionalRemarks = RemarkEditor.TextValue;
                    IsLoading = true;
                    await _surveyRepository.SaveSurveyHeader(_surveyHeader);
                    IsLoading = false;
                }
            }
            catch (Exception ex)
            {
                // A failed save is passed to the shared exception handler, and the loading
                // indicator is cleared.
                await Utilities.HandleException(ex);
                IsLoading = false;
            }
        }

        #endregion //Methods
    }
}
