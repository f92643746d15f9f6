/*
 * Drives a popup progress dialog from progress events, which come from a work repository, an
 * optional master data repository, or direct calls to UpdateProgress. Each event is dispatched by
 * its type. StepStart resets the dialog to a centered spinner with an empty line list, and
 * LineStart switches to the list and adds a new cell. LineDone and MessageProgress update the cell
 * whose Index matches, and the message types update the texts and optionally the bar. SetDone
 * shows the final state, and the done command then calls Close(true); _noDefaultClose stays set
 * until IsDoneVisible turns true.
 */
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.Repositories;
using System.Collections.ObjectModel;
using System.Linq;

using CyveTix.App.Constants;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    public class ProgressViewModel : BasePopupViewModel, IProgressViewModel
    {
        IWorkRepository _workRepository;
        IMasterDataRepository _masterDataRepository;

        private string _mainText;
        private string _subText;
        private string _warningMessage;
        private ObservableCollection<ProgressCellModel> _cells;
        private double _progressValue;
        private bool _isProgressbarVisible;
        private bool _isListVisible;
        private LayoutOptions _verticalAlignment;
        private bool _isGenericSpinnerVisible;
        private bool _isFinished;
        private string _doneLabel;

        public ProgressViewModel(IWorkRepository workRepository, IMasterDataRepository masterDataRepository) : base()
        {
            Cells = new ObservableCollection<ProgressCellModel>();
            ShowCloseButton = false;
            // Default closing is blocked from the start and is released only through the
            // IsDoneVisible setter.
            _noDefaultClose = true;
            _workRepository = workRepository;
            _masterDataRepository = masterDataRepository;
            // Both repositories feed this one handler, so their events share and overwrite the
            // same dialog state.
            _workRepository.UpdateProgress += workRepository_UpdateProgress;

            // if master data repository is not null, subscribe for the same event from both repositories
            if (_masterDataRepository != null)
            {
                _masterDataRepository.UpdateProgress += workRepository_UpdateProgress;
            }

            WarningMessage = Translator.Translate("42069", "Please do not lock your device, close the app or switch to another app while downloading.");
            DoneLabel = Translator.Translate("120945", "Close");

            DoneCommand = new Command(HandleDoneCommand);
        }

        public void SetTitle(string title)
        {
            base.SetTitle(title);
        }

        protected override void OnBeforeClose()
        {
            base.OnBeforeClose();
        }

        public void UpdateProgress(ProgressEventArgs e)
        {
            // Lets callers push an event without a repository; it takes the same path as a
            // repository event, with this view model as sender.
            workRepository_UpdateProgress(this, e);
        }

        #region Commands

        /// <summary>
        /// The method is async void because command actions return nothing, so the awaited Close
        /// runs without the caller waiting on it.
        /// </summary>
        async void HandleDoneCommand()
        {
            // We do not want the progress dialog to stay when all is done
            await Close(true);
        }

        #endregion

        private void workRepository_UpdateProgress(object sender, Repositories.ProgressEventArgs e)
        {
            // Every event hides the done button, so an event arriving after SetDone hides it again
            // and re-blocks default closing.
            IsDoneVisible = false;
            // The lookup happens once before branching. It is null when no cell has this Index,
            // for example after StepStart cleared the list. With duplicate indices it finds the
            // newest, because new cells go to the front.
            var cellForId = Cells.FirstOrDefault(x => x.Index == e.Index);

            if (e.Type == ProgressEventArgs.UpdateType.LineStart)
            {
                //main text was not updated
                ProgressSubText = e.ProgressSubText;
                VerticalAlignment = LayoutOptions.FillAndExpand;
                IsListVisible = true;
                IsGenericSpinnerVisible = false;
                IsProgressbarVisible = true;

                var cell = new ProgressCellModel(e);
                if (Cells.Count == 0)
                {
                    Cells.Add(cell);
                }
                else
                {
                    Cells.Insert(0, cell);
                }

            }
            else if (e.Type == ProgressEventArgs.UpdateType.LineDone)
            {
                // The bar moves even when no matching cell exists; only the cell's done mark
                // depends on the lookup.
                ProgressValue = e.Percentage;
                if (cellForId != null)
                {
                    cellForId.SetDone();
                }
            }
            else if (e.Type == ProgressEventArgs.UpdateType.StepStart)
            {
                ProgressMainText = e.ProgressMainText;
                ProgressSubText = e.ProgressSubText;
                // Clearing drops all earlier cells, so later LineDone or MessageProgress events
                // for their indices match nothing and leave the cells untouched.
                Cells.Clear();
                ProgressValue = 0;
                VerticalAlignment = LayoutOptions.Center;
                IsListVisible = false;
                IsGenericSpinnerVisible = true;
                IsProgressbarVisible = false;
            }
            else if (e.Type == ProgressEventArgs.UpdateType.MessageProgress)
            {
                if (cellForId != null)
                {
                    cellForId.Update(e);
                }
            }
            else if (e.Type == ProgressEventArgs.UpdateType.JustMessage || e.Type == ProgressEventArgs.UpdateType.MessageWithPercentage)
            {
                // Blank or whitespace texts keep the previous text. LineStart and StepStart, by
                // contrast, overwrite their texts unconditionally, even with null.
                if (!string.IsNullOrWhiteSpace(e.ProgressMainText))
                {
                    ProgressMainText = e.ProgressMainText;
                }

                if (!string.IsNullOrWhiteSpace(e.ProgressSubText))
                {
                    ProgressSubText = e.ProgressSubText;
                }

                VerticalAlignment = LayoutOptions.Center;
                IsListVisible = false;
                IsGenericSpinnerVisible = true;

                // Only MessageWithPercentage shows the bar, and it shows it next to the spinner
                // rather than in place of it.
                if (e.Type == ProgressEventArgs.UpdateType.MessageWithPercentage)
                {
                    IsProgressbarVisible = true;
                    ProgressValue = e.Percentage;
                }
                else
                {
                    IsProgressbarVisible = false;
                }
            }

        }

        /// <summary>
        /// Setting IsDoneVisible true also clears _noDefaultClose, so after this call the dialog
        /// can close by default.
        /// </summary>
        public void SetDone()
        {
            // Set ui done
            IsDoneVisible = true;
            IsListVisible = false;
            IsProgressbarVisible = false;
            IsGenericSpinnerVisible = false;
            ProgressMainText = Translator.Translate("43654", "All Done!");
            ProgressSubText = "";
            WarningMessage = "";
            VerticalAlignment = LayoutOptions.Center;
        }

        #region Properties
        /// <summary>
        /// Each setter compares first and notifies only on a real change, so repeated events with
        /// identical values raise no updates; strings compare ordinally.
        /// </summary>
        public string ProgressMainText { get => _mainText; set { if (string.Equals(_mainText, value, System.StringComparison.Ordinal)) return; _mainText = value; Notify(); } }
        public string ProgressSubText { get => _subText; set { if (string.Equals(_subText, value, System.StringComparison.Ordinal)) return; _subText = value; Notify(); } }
        public string WarningMessage { get => _warningMessage; set { if (string.Equals(_warningMessage, value, System.StringComparison.Ordinal)) return; _warningMessage = value; Notify(); } }
        public ObservableCollection<ProgressCellModel> Cells { get => _cells; set { if (object.Equals(_cells, value)) return; _cells = value; Notify(); } }
        /// <summary>
        /// Exact double comparison: 50.0 followed by 50.0 notifies once, while 50.0 followed by
        /// 50.0000001 notifies twice.
        /// </summary>
        public double ProgressValue { get => _progressValue; set { if (_progressValue == value) return; _progressValue = value; Notify(); } }
        public bool IsProgressbarVisible { get => _isProgressbarVisible; set { if (_isProgressbarVisible == value) return; _isProgressbarVisible = value; Notify(); } }
        public bool IsListVisible { get => _isListVisible; set { if (_isListVisible == value) return; _isListVisible = value; Notify(); } }
        public LayoutOptions VerticalAlignment { get => _verticalAlignment; set { if (System.Collections.Generic.EqualityComparer<LayoutOptions>.Default.Equals(_verticalAlignment, value)) return; _verticalAlignment = value; Notify(); } }
        public bool IsGenericSpinnerVisible { get => _isGenericSpinnerVisible; set { if (_isGenericSpinnerVisible == value) return; _isGenericSpinnerVisible = value; Notify(); } }
        /// <summary>
        /// Each read of this property calls SvgIconLoader.GetStream again.
        /// </summary>
        public Stream OkIcon => SvgIconLoader.GetStream(CoreIcons.OK);
        public ICommand DoneCommand { get; }
        public string DoneLabel { get => _doneLabel; set { if (string.Equals(_doneLabel, value, System.StringComparison.Ordinal)) return; _doneLabel = value; Notify(); } }

        public bool IsDoneVisible
        {
            get { return _isFinished; }
            set
            {
                // Besides notifying, this setter keeps _noDefaultClose as the inverse of the done
                // state: true hides nothing and allows closing, false blocks it again.
                if (_isFinished == value) return;
                _isFinished = value;
                Notify();
                // Allow the default close once the dialog is done
                _noDefaultClose = !value;

            }
        }
        #endregion
    }
}
