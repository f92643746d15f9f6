/*
 * Drives the survey question screen in three modes chosen by the QAViewParameter. In single mode
 * it shows one question, matched by its text, and on save notifies the summary and goes back. In
 * question mode it steps one question at a time through _fullList, with _currentCell tracking the
 * position. In group mode it shows every active question of a group and moves between groups
 * through the parent group view model. Save and Back first save every shown cell, then reload or
 * navigate. LoadingOverlayIsVisible doubles as a guard against overlapping saves. Parameter must
 * be set before OnInitialized, which builds the title bar and loads the first data.
 */
namespace TorveDor.Survey.ViewModels
{
    using Controls.Cells.CellModels;
    using CyveTix.App;
    using CyveTix.App.Controls.ViewModels;
    using CyveTix.App.Constants;
    using CyveTix.App.Helpers;
    using CyveTix.App.Interfaces;
    using CyveTix.App.ViewModels;
    using CyveTix.App.ViewModels.BaseClasses;
    using CyveTix.App.Views;
    using CyveTix.Helpers;
    using TorveDor.Survey.Controls.Cells;
    using TorveDor.Survey.Controls.CellModels;
    using TorveDor.Survey.DataSources;
    using TorveDor.Survey.Models;
    using TorveDor.Survey.Repositories;
    using TorveDor.Survey.ViewModels;
    using TorveDor.Survey.Views;
    using SkiaSharp.Views.Forms;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    /// <summary>
    /// Navigation input for the screen: SurveyGroupItem being non-null selects group mode,
    /// IsSingleMode with Question selects one question, and PrefilledList, when given, replaces
    /// fetching questions from the repository.
    /// </summary>
    public class QAViewParameter
    {
        public string Question { get; set; }
        public string SurveyHeaderID { get; set; }
        public GroupParameter SurveyGroupItem { get; set; }
        public ISurveyGroupViewModel Parent { get; set; }
        public int TotalNumberOfQuestions { get; set; }
        public bool IsSingleMode { get; set; }
        public List<SurveyQuestion> PrefilledList { get; set; }
    }

    public class SurveyQAViewModel : BaseViewModel, ISurveyQAViewModel
    {
        private readonly ISurveySettingsDataSource _surveySettings;
        private readonly INavigationService _navigationService;
        private readonly ISurveyRepository _surveyRepository;
        private Command _saveCommand;
        private Command _backCommand;
        /// <summary>
        /// The question shown in question and single mode; in question mode its index in _fullList
        /// is the current position.
        /// </summary>
        private BaseSurveyCellModel _currentCell;
        /// <summary>
        /// Questions of the survey, or of the current group in group mode; cached across reloads so
        /// the repository is hit only when it is still null.
        /// </summary>
        private List<SurveyQuestion> _fullList;

        public event EventHandler<EntityResult> EntityHandled;

        public Command SaveCommand
        {
            get => _saveCommand;
            set
            {
                if (Equals(_saveCommand, value))
                {
                    return;
                }

                _saveCommand = value;
                OnPropertyChanged(nameof(SaveCommand));
            }
        }

        public Command BackCommand
        {
            get => _backCommand;
            set
            {
                if (Equals(_backCommand, value))
                {
                    return;
                }

                _backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        public SurveyQAViewModel(INavigationService navigationService, ISurveyRepository surveyRepository, ISurveySettingsDataSource surveySettings)
        {
            AnalyticsScreenName = "SurveyQAView";

            _surveySettings = surveySettings;
            _navigationService = navigationService;
            _surveyRepository = surveyRepository;

            SaveCommand = new Command(HandleSaveCommand);
            BackCommand = new Command(HandleBackCommand);
            SurveyQAList = new ObservableCollection<BaseSurveyCellModel>();
        }

        /// <summary>
        /// Saves all shown answers and moves to the previous group or question, or leaves the
        /// screen when there is none.
        /// </summary>
        private void HandleBackCommand(object obj)
        {
            if (Parameter.SurveyGroupItem != null)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "PreviousGroupTapped");
            }
            else
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "PreviousQuestionTapped");
            }

            DoSave(true);
        }

        /// <summary>
        /// Only the analytics event name depends on the mode; the save and navigation are the same
        /// DoSave path.
        /// </summary>
        private async void HandleSaveCommand(object obj)
        {
            if (Parameter.IsSingleMode)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveTapped");
            }
            else if (Parameter.SurveyGroupItem != null)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "NextGroupTapped");
            }
            else
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "NextQuestionTapped");
            }
            await DoSave();
        }

        /// <summary>
        /// Returning true consumes the hardware back press so navigation happens only after answers
        /// are saved.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            BackButtonAsync();
            return true;
        }

        /// <summary>
        /// Unlike DoSave this does not check the overlay first and always leaves the screen without
        /// moving to another question.
        /// </summary>
        public async Task BackButtonAsync()
        {
            LoadingOverlayIsVisible = true;
            foreach (BaseSurveyCellModel item in SurveyQAList)
            {
                await item.SaveQuestion(true);
            }
            LoadingOverlayIsVisible = false;
            await _navigationService.GoBack();
        }

        /// <summary>
        /// Saves every cell, then picks the next screen: single mode returns to the summary, group
        /// mode asks the parent for the adjacent group, question mode moves _currentCell by one;
        /// reaching either end navigates back.
        /// </summary>
        private async Task DoSave(bool fromBack = false)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveCommand");
            // The overlay acts as a busy flag, so a second tap while a save is running is ignored.
            if (LoadingOverlayIsVisible)
            {
                return;
            }
            LoadingOverlayIsVisible = true;

            foreach (BaseSurveyCellModel item in SurveyQAList)
            {
                await item.SaveQuestion(true);
            }
            if (Parameter.IsSingleMode)
            {
                LoadingOverlayIsVisible = false;
                // Tells listeners that answers changed so the summary can refresh before the view
                // returns to it.
                MessagingCenter.Instance.Send<ISurveyQAViewModel>(this, "updatesummary");
                await _navigationService.GoBack();
            }
            else
            {
                if (Parameter != null && Parameter.SurveyGroupItem != null)
                {
                    // fromBack picks the previous group, otherwise the next; a null result means
                    // the first or last group was reached.
                    var nextGroup = fromBack ? Parameter.Parent.GetPreviousGroup(Parameter.SurveyGroupItem.Group)
                                                 : Parameter.Parent.GetNextGroup(Parameter.SurveyGroupItem.Group);
                    if (nextGroup != null)
                    {
                        Parameter.SurveyGroupItem = nextGroup;
                        // Replacing SurveyGroupItem and reloading on the main thread rebuilds the
                        // list for the new group without leaving the page.
                        Device.InvokeOnMainThreadAsync(() => { GetData(false); });
                    }
                    else
                    {
                        LoadingOverlayIsVisible = false;
                        await _navigationService.GoBack();
                    }
                }
                else
                {
                    // Moves _currentCell forward or back; false means there was no neighbouring
                    // question.
                    var continueAfterGettingNextCell = DetermineCurrentCell(fromBack);
                    if (continueAfterGettingNextCell)
                    {
                        LoadingOverlayIsVisible = false;
                        GetData(false);
                    }
                    else
                    {
                        LoadingOverlayIsVisible = false;
                        await _navigationService.GoBack();
                    }
                }
            }
            // Clears the overlay on every path, including those that already navigated away.
            LoadingOverlayIsVisible = false;
        }

        /// <summary>
        /// IsSingleMode here is true also for plain question mode, while GetData checks
        /// Parameter.IsSingleMode, so only that flag selects the one-named-question path.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            IsGroupMode = Parameter.SurveyGroupItem != null;
            IsSingleMode = Parameter.IsSingleMode || !IsGroupMode;
            Titlebar = new TitlebarViewModel(string.Empty, false, false);

            // Single mode shows one Save button; the other modes show Back and Save arrows that
            // step through questions or groups.
            if (Parameter.IsSingleMode)
            {
                Titlebar.AddRightButton(
                    SvgIconLoader.GetStream(CoreIcons.OK),
                    Translator.Translate("24522", "Save"),
                    SaveCommand);
            }
            else
            {
                Titlebar.AddRightButton(
                    SvgIconLoader.GetStream(CoreIcons.ChevronLeft),
                    Translator.Translate("24522", "Back"),
                    BackCommand);

                Titlebar.AddRightButton(
                    SvgIconLoader.GetStream(CoreIcons.ChevronRight),
                    Translator.Translate("24522", "Save"),
                    SaveCommand);
            }


            GetData(false);
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            // Cancels repository requests still running when the view leaves, so their results are
            // not applied to a hidden page.
            _surveyRepository.Cancel();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _surveyRepository.Cancel();
        }


        public QAViewParameter Parameter { get => _parameter;
                               set
                               {
                                   if (Equals(_parameter, value))
                                   {
                                       return;
                                   }
                                   _parameter = value;
                                   OnPropertyChanged(nameof(Parameter));
                               }
        }
        private QAViewParameter _parameter;

        public bool ProgressBarIsVisible { get => _progressBarIsVisible;
                                           set
                                           {
                                               if (_progressBarIsVisible == value)
                                               {
                                                   return;
                                               }
                                               _progressBarIsVisible = value;
                                               OnPropertyChanged(nameof(ProgressBarIsVisible));
                                           }
        }
        private bool _progressBarIsVisible;

        public bool GroupTitleIsVisible { get => _groupTitleIsVisible;
                                          set
                                          {
                                              if (_groupTitleIsVisible == value)
                                              {
                                                  return;
                                              }
                                              _groupTitleIsVisible = value;
                                              OnPropertyChanged(nameof(GroupTitleIsVisible));
                                          }
        }
        private bool _groupTitleIsVisible;

        public string GroupTitle { get => _groupTitle;
                                   set
                                   {
                                       if (string.Equals(_groupTitle, value, StringComparison.Ordinal))
                                       {
                                           return;
                                       }
                                       _groupTitle = value;
                                       OnPropertyChanged(nameof(GroupTitle));
                                   }
        }
        private string _groupTitle;

        public string GroupCode { get => _groupCode;
                                  set
                                  {
                                      if (string.Equals(_groupCode, value, StringComparison.Ordinal))
                                      {
                                          return;
                                      }
                                      _groupCode = value;
                                      OnPropertyChanged(nameof(GroupCode));
                                  }
        }
        private string _groupCode;

        /// <summary>
        /// Derived in OnInitialized from the parameter and the group mode, not copied from
        /// Parameter.IsSingleMode.
        /// </summary>
        public bool IsSingleMode { get => _isSingleMode;
                                   set
                                   {
                                       if (_isSingleMode == value)
                                       {
                                           return;
                                       }
                                       _isSingleMode = value;
                                       OnPropertyChanged(nameof(IsSingleMode));
                                   }
        }
        private bool _isSingleMode;

        public bool IsGroupMode { get => _isGroupMode;
                                  set
                                  {
                                      if (_isGroupMode == value)
                                      {
                                          return;
                                      }
                                      _isGroupMode = value;

                                      OnPropertyChanged(nameof(IsGroupMode));
                                  }
        }
        private bool _isGroupMode;

        public bool IsRefreshing { get => _isRefreshing;
                                   set
                                   {
                                       if (_isRefreshing == value)
                                       {
                                           return;
                                       }
                                       _isRefreshing = value;

                                       OnPropertyChanged(nameof(IsRefreshing));
                                   }
        }
        private bool _isRefreshing;

        /// <summary>
        /// Fraction from 0 to 1 shown by the progress bar; GetData computes it with double division
        /// so it is not truncated to 0.
        /// </summary>
        public double Progress { get => _progress;
                                 set
                                 {
                                     if (_progress == value)
                                     {
                                         return;
                                     }
                                     _progress = value;

                                     OnPropertyChanged(nameof(Progress));
                                 }
        }
        private double _progress;

        /// <summary>
        /// GetData assigns a new collection on each load rather than clearing the old one, so
        /// bindings get a property change for every reload.
        /// </summary>
        public ObservableCollection<BaseSurveyCellModel> SurveyQAList
        {
            get => _surveyQAList;
            set
            {
                if (Equals(_surveyQAList, value))
                {
                    return;
                }

                _surveyQAList = value;
                OnPropertyChanged(nameof(SurveyQAList));
            }
        }
        private ObservableCollection<BaseSurveyCellModel> _surveyQAList;

        public TitlebarViewModel Titlebar
        {
            get => _titleBar;
            set
            {
                if (Equals(_titleBar, value))
                {
                    return;
                }

                _titleBar = value;
                OnPropertyChanged(nameof(Titlebar));
            }
        }
        private TitlebarViewModel _titleBar;

        /// <summary>
        /// Besides showing the overlay, DoSave reads this to ignore a save while another is
        /// running.
        /// </summary>
        public bool LoadingOverlayIsVisible
        {
            get => _loadingOverlayIsVisible;
            set
            {
                if (_loadingOverlayIsVisible == value)
                {
                    return;
                }

                _loadingOverlayIsVisible = value;
                OnPropertyChanged(nameof(LoadingOverlayIsVisible));
            }
        }
        private bool _loadingOverlayIsVisible;

        /// <summary>
        /// Runs as async void, so callers do not wait for it; exceptions are caught here and passed
        /// to Utilities.HandleException. The refreshing flag only selects which indicator,
        /// IsRefreshing or IsLoading, is shown.
        /// </summary>
        private async void GetData(bool refreshing)
        {
            try
            {
                if (refreshing)
                {
                    IsRefreshing = true;
                }
                else
                {
                    IsLoading = true;
                }
                SurveyQAList = new ObservableCollection<BaseSurveyCellModel>();

                if (Parameter.IsSingleMode)
                {
                    ProgressBarIsVisible = false;
                    GroupTitleIsVisible = false;

                    // The full survey is fetched once and reused when the same screen is reloaded.
                    if (_fullList == null)
                    {
                        _fullList = await _surveyRepository.GetSurveyQA(Parameter.SurveyHeaderID);
                    }
                    // The question is matched by its exact text; if none matches, the list stays
                    // empty.
                    var item = _fullList.FirstOrDefault(f => { return f.Question.Equals(Parameter.Question); });

                    if (item != null)
                    {
                        _currentCell = DetermineCellModel(item);
                        SurveyQAList.Add(_currentCell);
                        _currentCell.SetFocus();
                    }

                    IsLoading = false;
                    IsRefreshing = false;
                    return;
                }

                if (Parameter.SurveyGroupItem == null)
                {
                    // A prefilled list replaces _fullList on every load, so the questions come
                    // from the caller instead of the repository.
                    if (Parameter.PrefilledList != null)
                    {
                        var selection = Parameter.PrefilledList;
                        _fullList = selection;
                    }
                    if (_fullList == null)
                    {
                        _fullList = await _surveyRepository.GetSurveyQA(Parameter.SurveyHeaderID);
                    }
                    // On the first load picks the first unanswered question; later loads reuse the
                    // cell DoSave already advanced to.
                    if (_currentCell == null)
                    {
                        DetermineCurrentCell();
                    }
                    if (_currentCell == null)
                    {
                        return;
                    }
                    // Position is the 1-based index of the current question: the third of ten
                    // questions shows "Question 3/10" and Progress 0.3.
                    Titlebar.Title = $"{Translator.Translate("6340", "Question")} {_fullList.IndexOf(_currentCell._surveyQAItem) + 1}/{_fullList.Count}";
                    SurveyQAList.Add(_currentCell);
                    _currentCell.SetFocus();
                    Progress = ((double)_fullList.IndexOf(_currentCell._surveyQAItem) + 1) / (double)_fullList.Count;
                    GroupTitleIsVisible = false;
                    ProgressBarIsVisible = true;
                }
                else
                {
                    Titlebar.Title = $"{Translator.Translate("294909", "Question group")} {Parameter.SurveyGroupItem.CurrentGroup}/{Parameter.SurveyGroupItem.TotalGroups}";
                    GroupTitleIsVisible = true;
                    ProgressBarIsVisible = true;
                    GroupTitle = Parameter.SurveyGroupItem.Group.GroupDescription;
                    GroupCode = Parameter.SurveyGroupItem.Group.GroupCode;

                    if (Parameter.PrefilledList != null)
                    {
                        // Keeps only the prefilled questions whose group code matches this group,
                        // compared with ordinal string equality.
                        _fullList = Parameter.PrefilledList.Where(q => { return q.SurveyGroupCode.Equals(Parameter.SurveyGroupItem.Group.GroupCode); }).ToList();
                        var firstQuestionInSelection = _fullList.FirstOrDefault();
                        var index = Parameter.PrefilledList.IndexOf(firstQuestionInSelection) + 1;
                        // Progress is the position of the group's first question in the whole
                        // prefilled list: first at index 4 of 20 gives 5/20 = 0.25; an empty group
                        // gives IndexOf -1, so progress 0.
                        Progress = ((double)index) / (double)Parameter.PrefilledList.Count;
                    }
                    else
                    {
                        _fullList = await _surveyRepository.GetSurveyQA(Parameter.SurveyHeaderID, Parameter.SurveyGroupItem.Group.GroupCode);
                        // Without a prefilled list progress counts groups instead, e.g. group 2 of
                        // 5 gives 0.4.
                        Progress = (double)Parameter.SurveyGroupItem.CurrentGroup / (double)Parameter.SurveyGroupItem.TotalGroups;
                    }

                    if (_fullList != null)
                    {
                        // Only group mode hides inactive questions; question mode steps through
                        // them all.
                        foreach (SurveyQuestion item in _fullList.Where(q => !q.QuestionInActive))
                        {
                            SurveyQAList.Add(DetermineCellModel(item));
                        }
                    }

                    SurveyQAList.FirstOrDefault()?.SetFocus();

                    // Scrolls back to the first cell so a new group does not open at the previous
                    // group's scroll position.
                    if (_page.CurrentView is SurveyQAView view)
                    {
                        view.ScrollToTop(SurveyQAList.FirstOrDefault());
                    }
                    // Passes the number of shown cells, so a group whose questions are all
                    // inactive is reported as having no data.
                    CheckNoDataFound(SurveyQAList.Count);
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            IsLoading = false;
            IsRefreshing = false;
        }

        /// <summary>
        /// Returns whether a question to show was found. With no current cell it picks the first
        /// unanswered question, or the first question when all are answered, and fails only for an
        /// empty list. Otherwise it steps one index back or forward; at the ends it returns false
        /// and leaves _currentCell unchanged. With five questions and the current one at index 4, a
        /// forward step fails and DoSave navigates back.
        /// </summary>
        private bool DetermineCurrentCell(bool forBack = false)
        {
            if (_currentCell == null)
            {
                var item = _fullList.FirstOrDefault(q => !q.IsAnswered);
                if (item == null)
                {
                    item = _fullList.FirstOrDefault();
                }
                if (item != null)
                {
                    _currentCell = DetermineCellModel(item);

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // If the current question is no longer in the list, IndexOf gives -1, so a forward
                // step lands on index 0 and a back step fails.
                var indexOfCurrentCell = _fullList.IndexOf(_currentCell._surveyQAItem);

                if (forBack)
                {
                    if (indexOfCurrentCell > 0)
                    {
                        // A fresh cell model is built for each step, so the cell starts from the
                        // answer stored on the question.
                        _currentCell = DetermineCellModel(_fullList[indexOfCurrentCell - 1]);

                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (indexOfCurrentCell < _fullList.Count() - 1)
                    {
                        _currentCell = DetermineCellModel(_fullList[indexOfCurrentCell + 1]);

                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Each answer type gets its own cell model, seeded with the stored answer in that type's
        /// field: text, text plus amount for items, number, amount, or the whole question for check
        /// box and choice types. Unrecognised types fall back to a text cell.
        /// </summary>
        private BaseSurveyCellModel DetermineCellModel(SurveyQuestion item)
        {
            BaseSurveyCellModel cell;
            switch (item.AnswerType)
            {
                case AnswerType.Text:
                    cell = new TextQuestionCellModel(item, _surveyRepository, _navigationService, item.AnswerText);
                    break;
                case AnswerType.Item:
                    cell = new ItemQuestionCellModel(item, _surveyRepository, _navigationService, item.AnswerText, item.AnswerAmount);
                    break;
                case AnswerType.Number:
                    cell = new NumberQuestionCellModel(item, _surveyRepository, _navigationService, item.AnswerNumber);
                    break;
                case AnswerType.Amount:
                    cell = new DecimalNumericCellModel(item, _surveyRepository, _navigationService, item.AnswerAmount);
                    break;
                case AnswerType.CheckBox:
                    cell = new CheckQuestionCellModel(item, _surveyRepository, _navigationService, item);
                    break;
                case AnswerType.SingleChoice:
                    cell = new SingleChoiceQuestionCellModel(item, _surveyRepository, _navigationService, item);
                    break;
                case AnswerType.MultipleChoice:
                    cell = new MultipleChoiceQuestionCellModel(item, _surveyRepository, _navigationService, item);
                    break;
                default:
                    cell = new TextQuestionCellModel(item, _surveyRepository, _navigationService, item.AnswerText);
                    break;
            }

            return cell;
        }
    }
}
