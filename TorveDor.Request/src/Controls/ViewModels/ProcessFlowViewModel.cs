/*
 * Drives a process-flow strip that shows a request's stages as step cells. RedrawStages builds one
 * RequestStepViewModel per stage and marks each as past, current or future. It fills the fixed
 * Step1 to Step4 slots along with their visibility flags and star-width columns, then publishes
 * every cell in StageCells with one preselected. Step cells call back into this class when a
 * person or the multiple-people area is tapped; those handlers send analytics under a screen name
 * derived from the parent screen and delegate to the IProcessFlowActions given at construction.
 * StepSelectedCommand moves the selection flag between cells.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Controls.Views;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using SvgIconLoader = CyveTix.App.Helpers.SvgIconLoader;

namespace TorveDor.Request.Controls.ViewModels
{
    public class ProcessFlowViewModel : BaseUserControl<ProcessFlowView, ProcessFlowViewTablet>
    {
        private readonly IProcessFlowActions _actions;
        /// <summary>
        /// Passed unchanged into every RequestStepViewModel that RedrawStages creates.
        /// </summary>
        private readonly int _myId;
        /// <summary>
        /// Grouped actor list rebuilt on each multiple-people tap and handed to
        /// ShowOtherPeopleList.
        /// </summary>
        private List<GroupingCollection<ActorCellModel>> _otherPeopleList;
        private string _analyticsScreenName;
        private int _stagePosition;
        /// <summary>
        /// False while RedrawStages rebuilds the cells, true once they are in place.
        /// </summary>
        private bool _initialized;
        private StackOrientation _orientation;
        private bool _isStep1Visible;
        private bool _isStep2Visible;
        private bool _isStep3Visible;
        private bool _isStep4Visible;
        /// <summary>
        /// Columns for the four fixed step slots; RedrawStages gives an empty slot zero width and a
        /// filled one a single star, so filled columns share the width equally.
        /// </summary>
        private GridLength _column1Width;
        private GridLength _column2Width;
        private GridLength _column3Width;
        private GridLength _column4Width;
        private RequestStepViewModel _step1;
        private RequestStepViewModel _step2;
        private RequestStepViewModel _step3;
        private RequestStepViewModel _step4;
        private double _stepCircleSize;
        private ObservableCollection<RequestStepViewModel> _stageCells;
        private RequestStepViewModel _selectedStep;

        public ProcessFlowViewModel(IProcessFlowActions actions, int myId, string parentScreenName)
        {
            _actions = actions;
            _myId = myId;
            // Starts empty so bindings have a collection before the first RedrawStages call.
            StageCells = new ObservableCollection<RequestStepViewModel>();
            SetAnalyticsScreenName(parentScreenName);
            Orientation = StackOrientation.Horizontal;

            StepSelectedCommand = new Command<RequestStepViewModel>(HandleStepSelectedCommand);
        }

        public StackOrientation Orientation
        {
            get => _orientation;
            set
            {
                if (_orientation == value) return;
                _orientation = value;
                RaisePropertyChanged(() => Orientation);
            }
        }

        public bool IsStep1Visible
        {
            get => _isStep1Visible;
            set
            {
                if (_isStep1Visible == value) return;
                _isStep1Visible = value;
                RaisePropertyChanged(() => IsStep1Visible);
            }
        }

        public bool IsStep2Visible
        {
            get => _isStep2Visible;
            set
            {
                if (_isStep2Visible == value) return;
                _isStep2Visible = value;
                RaisePropertyChanged(() => IsStep2Visible);
            }
        }

        public bool IsStep3Visible
        {
            get => _isStep3Visible;
            set
            {
                if (_isStep3Visible == value) return;
                _isStep3Visible = value;
                RaisePropertyChanged(() => IsStep3Visible);
            }
        }

        public bool IsStep4Visible
        {
            get => _isStep4Visible;
            set
            {
                if (_isStep4Visible == value) return;
                _isStep4Visible = value;
                RaisePropertyChanged(() => IsStep4Visible);
            }
        }

        public GridLength Column1Width
        {
            get => _column1Width;
            set
            {
                if (Equals(_column1Width, value)) return;
                _column1Width = value;
                RaisePropertyChanged(() => Column1Width);
            }
        }

        public GridLength Column2Width
        {
            get => _column2Width;
            set
            {
                if (Equals(_column2Width, value)) return;
                _column2Width = value;
                RaisePropertyChanged(() => Column2Width);
            }
        }

        public GridLength Column3Width
        {
            get => _column3Width;
            set
            {
                if (Equals(_column3Width, value)) return;
                _column3Width = value;
                RaisePropertyChanged(() => Column3Width);
            }
        }

        public GridLength Column4Width
        {
            get => _column4Width;
            set
            {
                if (Equals(_column4Width, value)) return;
                _column4Width = value;
                RaisePropertyChanged(() => Column4Width);
            }
        }

        public RequestStepViewModel Step1
        {
            get => _step1;
            set
            {
                if (Equals(_step1, value)) return;
                _step1 = value;
                RaisePropertyChanged(() => Step1);
            }
        }

        public RequestStepViewModel Step2
        {
            get => _step2;
            set
            {
                if (Equals(_step2, value)) return;
                _step2 = value;
                RaisePropertyChanged(() => Step2);
            }
        }

        public RequestStepViewModel Step3
        {
            get => _step3;
            set
            {
                if (Equals(_step3, value)) return;
                _step3 = value;
                RaisePropertyChanged(() => Step3);
            }
        }

        public RequestStepViewModel Step4
        {
            get => _step4;
            set
            {
                if (Equals(_step4, value)) return;
                _step4 = value;
                RaisePropertyChanged(() => Step4);
            }
        }

        public double StepCircleSize
        {
            get => _stepCircleSize;
            set
            {
                if (_stepCircleSize == value) return;
                _stepCircleSize = value;
                RaisePropertyChanged(() => StepCircleSize);
            }
        }

        public string OtherPeopleHeader => Translator.Translate("37373","View All");

        public ObservableCollection<RequestStepViewModel> StageCells
        {
            get => _stageCells;
            set
            {
                if (Equals(_stageCells, value)) return;
                _stageCells = value;
                RaisePropertyChanged(() => StageCells);
            }
        }

        public RequestStepViewModel SelectedStep
        {
            get => _selectedStep;
            set
            {
                if (Equals(_selectedStep, value)) return;
                _selectedStep = value;
                RaisePropertyChanged(() => SelectedStep);
            }
        }

        /// <summary>
        /// Upper bound for a step circle's diameter, in the same units as the view width used by
        /// SizeChanged.
        /// </summary>
        private const int _maxCircleSize = 72;

        public Stream ChevronUpIcon => SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.ChevronDown);

        public Stream TriangleRight => SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.TriangleRight);

        public void SetAnalyticsScreenName(string parentScreenName)
        {
            // Appends ProcessFlow to the parent's name, e.g. "Parent" becomes "ParentProcessFlow";
            // every analytics event here uses the result.
            _analyticsScreenName = parentScreenName + "ProcessFlow";
        }

        public void SizeChanged(double newWidth, int stages)
        {
            // -1 is the width a Xamarin.Forms view reports before it is laid out; in that case the
            // previous circle size is kept.
            if (newWidth != -1)
            {
                // Splits the width evenly across stages less 8 each, capped at 72: width 400 with
                // 4 stages gives 400 / 4 - 8 = 92, capped to 72; with 8 stages, 50 - 8 = 42 is
                // used as is.
                var sizeChange = newWidth / stages - 8;
                StepCircleSize = sizeChange > _maxCircleSize ? _maxCircleSize : sizeChange;
            }
        }

        public void RedrawStages(Models.Request currentRequest)
        {
            _initialized = false;
            var stepsLIst = new List<RequestStepViewModel>();
            var found = false;
            // One-based stage position, which picks the fixed slot for the cell and tells the cell
            // whether it is the last stage.
            var position = 1;

            // Clears all four slots first, so a request with fewer stages than the previous one
            // does not leave old steps visible.
            IsStep1Visible = IsStep2Visible = IsStep3Visible = IsStep4Visible = false;
            Column1Width = Column2Width = Column3Width = Column4Width = new GridLength(0);

            // Recomputes the circle size from the current view width for this request's stage
            // count before any cells are built.
            SizeChanged(_baseContentView.Width, currentRequest.Stages.Count);

            foreach (var stage in currentRequest.Stages)
            {
                RequestStageStatus pointInTime;

                // Rejected takes precedence over completed: every stage of a rejected request is
                // future and every stage of a completed one is past, and neither ever gets a
                // current stage.
                if (currentRequest.IsRejected)
                {
                    pointInTime = RequestStageStatus.Future;
                }
                else if (currentRequest.IsCompleted)
                {
                    pointInTime = RequestStageStatus.Past;
                }
                else if (stage == currentRequest.CurrentStage)
                {
                    pointInTime = RequestStageStatus.Current;
                    found = true;
                }
                else
                {
                    // Stages before the current one are past and those after it future. For
                    // example, stages A, B, C with B current give A past (found still false), B
                    // current and C future; if no stage matches, every stage is past.
                    pointInTime = found ? RequestStageStatus.Future : RequestStageStatus.Past;
                }

                // Each cell gets the two tap handlers below as callbacks, and the last argument
                // flags the final stage, e.g. position 3 of 3.
                var cell = new RequestStepViewModel(_myId, stage, pointInTime, StageTappedCommand, MultiplePeopleTappedCommand, position, position == currentRequest.Stages.Count);

                // Only the first four stages get a fixed slot; a fifth or later stage is still
                // added to StageCells below.
                if (position == 1)
                {
                    Step1 = cell;
                    IsStep1Visible = true;
                    Column1Width = new GridLength(1, GridUnitType.Star);
                }
                else if (position == 2)
                {
                    Step2 = cell;
                    IsStep2Visible = true;
                    Column2Width = new GridLength(1, GridUnitType.Star);
                }
                else if (position == 3)
                {
                    Step3 = cell;
                    IsStep3Visible = true;
                    Column3Width = new GridLength(1, GridUnitType.Star);
                }
                else if (position == 4)
                {
                    Step4 = cell;
                    IsStep4Visible = true;
                    Column4Width = new GridLength(1, GridUnitType.Star);
                }

                position++;

                stepsLIst.Add(cell);
            }

            StageCells = new ObservableCollection<RequestStepViewModel>(stepsLIst);
            // By default the current stage is selected; rejected requests select the first cell
            // and completed ones the last, because neither has a current stage.
            var selected = StageCells.FirstOrDefault(x => x.PointInTime == RequestStageStatus.Current);

            if (currentRequest.IsRejected)
            {
                selected = StageCells.FirstOrDefault();
            }
            else if (currentRequest.IsCompleted)
            {
                selected = StageCells.LastOrDefault();
            }

            // Null when there are no stages, or when an active request has no stage matching
            // CurrentStage; nothing is then selected.
            if(selected != null)
            {
                selected.IsSelected = true;
                SelectedStep = selected;
            }

            _initialized = true;
        }

        /// <summary>
        /// Person-tap callback given to each step cell; logs the event and asks the actions host to
        /// open that employee.
        /// </summary>
        private void StageTappedCommand(int employeeId)
        {
            AnalyticsCore.SendEvent(_analyticsScreenName, "PersonTapped");
            _actions?.NavigateToEmployee(employeeId);
        }

        /// <summary>
        /// Groups the tapped stage's actors into up to three sections in a fixed order: remarked,
        /// then person, then role.
        /// </summary>
        private void MultiplePeopleTappedCommand(Stage stage)
        {
            AnalyticsCore.SendEvent(_analyticsScreenName, "OtherPeopleTapped");

            // The grouped list is rebuilt from the tapped stage on every tap.
            _otherPeopleList = null;
            if (_otherPeopleList == null)
            {
                _otherPeopleList = new List<GroupingCollection<ActorCellModel>>();

                if (stage.RemarkedActors != null && stage.RemarkedActors.Count > 0)
                {
                    var col = new GroupingCollection<ActorCellModel>(Translator.Translate("235", "Remarked"));
                    _otherPeopleList.Add(col);

                    foreach (var actor in stage.RemarkedActors)
                    {
                        col.Add(new ActorCellModel(actor));
                    }
                }

                if (stage.PersonActors != null && stage.PersonActors.Count > 0)
                {
                    var col = new GroupingCollection<ActorCellModel>(Translator.Translate("12", "Person"));
                    _otherPeopleList.Add(col);

                    foreach (var actor in stage.PersonActors)
                    {
                        // Person actors without a caption are skipped, so this group can end up
                        // empty while still being added.
                        if (!string.IsNullOrEmpty(actor.Caption))
                        {
                            col.Add(new ActorCellModel(actor));
                        }
                    }
                }

                // A role group is created whenever the stage has a role caption, and that caption
                // is its header.
                if (!string.IsNullOrEmpty(stage.RoleCaption))
                {
                    var col = new GroupingCollection<ActorCellModel>(stage.RoleCaption);
                    _otherPeopleList.Add(col);

                    if (stage.RoleActors != null && stage.RoleActors.Count > 0)
                    {
                        foreach (var actor in stage.RoleActors)
                        {
                            col.Add(new ActorCellModel(actor));
                        }
                    }
                    else
                    {
                        // With no role actors, the header switches to the generic Role text and
                        // the role caption is shown as the single entry instead.
                        col.GroupHeader = Translator.Translate("27454", "Role");
                        col.Add(new ActorCellModel(stage.RoleCaption));
                    }
                }
            }

            _actions?.ShowOtherPeopleList(_otherPeopleList);
        }

        #region Commands

        public System.Windows.Input.ICommand StepSelectedCommand { get; }

        /// <summary>
        /// Clears the flag on the previously selected cell before setting it on the new one, so the
        /// old and new cells do not both stay marked.
        /// </summary>
        void HandleStepSelectedCommand(RequestStepViewModel cell)
        {
            if (SelectedStep != null)
            {
                SelectedStep.IsSelected = false;
            }
            SelectedStep = cell;
            SelectedStep.IsSelected = true;

            // The tapped step's number is sent as text along with the event.
            AnalyticsCore.SendEvent(_analyticsScreenName, "StepChanged", cell.StepNumber.ToString(), 0);
        }
        #endregion
    }
}
