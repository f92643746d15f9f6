/*
 * Lets the user pick or clear the problem and solution of a MainCard, then save them back to the
 * work repository. Parameter holds the card as loaded, and EditValues is a working copy of its
 * eight problem and solution fields. The browser events and clear commands change only EditValues,
 * and SetValues then refreshes the bound display strings from it. Saving copies EditValues into
 * Parameter before sending the update. The back button compares the two cards to decide whether to
 * ask before leaving, and the commands use EditValues without a null check, so OnInitialized must
 * have found a card first.
 */
using System;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// IProblemSolutionViewModel is also the sender type of the "ProblemSolutionSaved" message, so
    /// subscribers listen on the interface and not on this class.
    /// </summary>
    public class ProblemSolutionViewModel : BaseFieldServiceViewModel, IProblemSolutionViewModel
    {
        #region Fields

        private INavigationService _navigationService;
        private IWorkRepository _workRepository;
        private IMasterDataRepository _masterDataRepository;
        private ISettings _settings;
        /// <summary>
        /// Created only in OnInitialized, and only when Parameter is not null. Until then it stays
        /// null, which OnBackButtonPressed and SetValues check for.
        /// </summary>
        private MainCard EditValues;

        /// <summary>
        /// Set in HandleReachability as the inverse of the "FieldServiceLocal" setting. When it is
        /// false, OnInitialized skips loading problem and solution data from the repository.
        /// </summary>
        private bool _online;
        private MainCard _parameter;
        private string problemValue;
        private string solutionValue;
        private string solutionNote;
        private string problemNote;
        private bool isEditable;
        private ConnectionTitlebarViewModel titlebarViewModel;

        private IconLabelButtonViewModel saveButton;
        private ICommand saveCommand;
        private ICommand changeProblemCommand;
        private ICommand changeSolutionCommand;
        private ICommand clearProblemCommand;
        private ICommand clearSolutionCommand;

        #endregion

        /// <summary>
        /// Each command is bound once here. The Done button gets SaveCommand, so tapping it runs
        /// HandleSaveCommand.
        /// </summary>
        public ProblemSolutionViewModel(INavigationService navigationService, IWorkRepository workRepository,
            IMasterDataRepository masterDataRepository, ISettings settings)
        {
            AnalyticsScreenName = "ProblemSolutionView";

            _settings = settings;
            _navigationService = navigationService;
            _workRepository = workRepository;
            _masterDataRepository = masterDataRepository;

            ChangeSolutionCommand = new Command(HandleChangeSolution);
            ChangeProblemCommand = new Command(HandleChangeProblem);
            ClearSolutionCommand = new Command(HandleClearSolution);
            ClearProblemCommand = new Command(HandleClearProblem);
            SaveCommand = new Command(HandleSaveCommand);

            // A starting value only: HandleReachability and OnInitialized narrow it once the card
            // and connection are known.
            IsEditable = true;

            Titlebar = new ConnectionTitlebarViewModel(Translator.Translate("40849", "Problem & Solution"), "", true);

            SaveButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.OK),
                Translator.Translate("31381", "Done"),
                false,
                true,
                false,
                false,
                false)
            { Command = SaveCommand };
        }

        /// <summary>
        /// Picks editability and the title bar status from three cases. With the local setting on,
        /// the card is editable unless it is realized or read-only, and the title shows Offline.
        /// Online without internet access it is always read-only and shows Disconnected. Online
        /// with internet it uses the same card rule as local mode and shows Connected. It reads
        /// Parameter, so Parameter must be assigned before this runs.
        /// </summary>
        protected override void HandleReachability()
        {
            base.HandleReachability();

            _online = !_settings.GetBoolValue("FieldServiceLocal");

            ConnectionStatus titleMessageType = ConnectionStatus.Connected;

            if (!_online)
            {
                IsEditable = !Parameter.ActualRealization && !Parameter.ReadOnly;
                titleMessageType = ConnectionStatus.Offline;
            }
            else if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                IsEditable = false;
                titleMessageType = ConnectionStatus.Disconnected;
            }
            else
            {
                IsEditable = !Parameter.ActualRealization && !Parameter.ReadOnly;
            }
            Titlebar?.SetStatus(titleMessageType);
        }

        /// <summary>
        /// The order matters: HandleReachability must run first so _online is known before deciding
        /// whether to enrich the card. IsLoading is cleared at the end even when no card is
        /// present.
        /// </summary>
        protected async override void OnInitialized()
        {
            base.OnInitialized();
            HandleReachability();
            if (_online)
            {
                // The enriched card replaces Parameter, so the later snapshot into EditValues
                // holds the loaded problem and solution fields.
                Parameter = await _workRepository.EnrichWithProblemSolution(Parameter);
            }
            if (Parameter != null)
            {
                // A separate instance, so picks and clears leave Parameter untouched until a save
                // succeeds.
                EditValues = new MainCard();
                CopyProblemSolution(Parameter, EditValues);
                SetValues();
                // This repeats the rule from HandleReachability for the loaded card. It only
                // narrows the editability that the connection branch set, so online mode without
                // internet stays read-only.
                IsEditable = IsEditable && !Parameter.ActualRealization && !Parameter.ReadOnly;
            }

            IsLoading = false;
        }

        #region Properties

        public MainCard Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                RaisePropertyChanged(() => Parameter);
            }
        }

        public string SaveLabel
        {
            get
            {
                return Translator.Translate("24522", "Save");
            }
        }

        public string ProblemLabel
        {
            get
            {
                return Translator.Translate("22010", "Problem");
            }
        }

        public string SolutionLabel
        {
            get
            {
                return Translator.Translate("7696", "Solution");
            }
        }

        /// <summary>
        /// Display text built by SetValues, for example code "P7" with description "Leak" gives "P7
        /// - Leak". It is empty when the code is null, even if a description exists.
        /// </summary>
        public string ProblemValue
        {
            get => problemValue;
            set
            {
                // Ordinal comparison means only an exact text change raises a notification. The
                // other note and value setters use the same check.
                if (string.Equals(problemValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                problemValue = value;
                RaisePropertyChanged(() => ProblemValue);
            }
        }

        public string SolutionValue
        {
            get => solutionValue;
            set
            {
                if (string.Equals(solutionValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                solutionValue = value;
                RaisePropertyChanged(() => SolutionValue);
            }
        }

        public string SolutionNote
        {
            get => solutionNote;
            set
            {
                if (string.Equals(solutionNote, value, StringComparison.Ordinal))
                {
                    return;
                }

                solutionNote = value;
                RaisePropertyChanged(() => SolutionNote);
            }
        }

        public string ProblemNote
        {
            get => problemNote;
            set
            {
                if (string.Equals(problemNote, value, StringComparison.Ordinal))
                {
                    return;
                }

                problemNote = value;
                RaisePropertyChanged(() => ProblemNote);
            }
        }

        public bool IsEditable
        {
            get => isEditable;
            set
            {
                if (isEditable == value)
                {
                    return;
                }

                isEditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }

        /// <summary>
        /// Each read of these icon properties calls the loader again rather than returning a stored
        /// stream.
        /// </summary>
        public System.IO.Stream BrowserIcon => SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.CalvetroBrowser);

        public System.IO.Stream BackSpaceIcon => SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.BackSpace);

        public ConnectionTitlebarViewModel Titlebar
        {
            get => titlebarViewModel;
            set
            {
                if (Equals(titlebarViewModel, value))
                {
                    return;
                }
                titlebarViewModel = value;
                RaisePropertyChanged(() => Titlebar);
            }
        }

        public IconLabelButtonViewModel SaveButton
        {
            get => saveButton;
            set
            {
                if (Equals(saveButton, value))
                {
                    return;
                }

                saveButton = value;
                RaisePropertyChanged(() => SaveButton);
            }
        }

        /// <summary>
        /// Fixed at true; nothing in this class changes it.
        /// </summary>
        public bool IsMandatory => true;

        public ICommand SaveCommand
        {
            get => saveCommand;
            set
            {
                if (Equals(saveCommand, value))
                {
                    return;
                }

                saveCommand = value;
                RaisePropertyChanged(() => SaveCommand);
            }
        }

        public ICommand ChangeProblemCommand
        {
            get => changeProblemCommand;
            set
            {
                if (Equals(changeProblemCommand, value))
                {
                    return;
                }

                changeProblemCommand = value;
                RaisePropertyChanged(() => ChangeProblemCommand);
            }
        }

        public ICommand ChangeSolutionCommand
        {
            get => changeSolutionCommand;
            set
            {
                if (Equals(changeSolutionCommand, value))
                {
                    return;
                }

                changeSolutionCommand = value;
                RaisePropertyChanged(() => ChangeSolutionCommand);
            }
        }

        public ICommand ClearProblemCommand
        {
            get => clearProblemCommand;
            set
            {
                if (Equals(clearProblemCommand, value))
                {
                    return;
                }

                clearProblemCommand = value;
                RaisePropertyChanged(() => ClearProblemCommand);
            }
        }

        public ICommand ClearSolutionCommand
        {
            get => clearSolutionCommand;
            set
            {
                if (Equals(clearSolutionCommand, value))
                {
                    return;
                }

                clearSolutionCommand = value;
                RaisePropertyChanged(() => ClearSolutionCommand);
            }
        }

        #endregion

        /// <summary>
        /// Validation rules: if both IDs are null, a message names "Problem &amp; Solution". If
        /// only the solution is missing, the message names "Solution". A solution without a problem
        /// passes this check, but the change and clear handlers empty the solution whenever the
        /// problem changes or is cleared.
        /// </summary>
        public async void HandleSaveCommand()
        {
            if (!IsEditable)
            {
                return;
            }

            if (EditValues.ProblemID == null && EditValues.SolutionID == null)
            {
                await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("1795", "Mandatory") + ": "
                    + Translator.Translate("40849", "Problem & Solution"));

                return;
            }

            if (EditValues.ProblemID != null && EditValues.SolutionID == null)
            {
                await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("1795", "Mandatory") + ": "
                    + Translator.Translate("7696", "Solution"));

                return;
            }

            // Cleared again only in the WithError branch. On Ok the page navigates back instead.
            IsLoading = true;

            // The edits are copied into Parameter before the update is sent. If the update does
            // not succeed, Parameter gets its previous values back, so the back button still sees
            // the difference and asks for confirmation.
            var original = new MainCard();
            CopyProblemSolution(Parameter, original);
            CopyProblemSolution(EditValues, Parameter);

            AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveTapped");

            // Sends Parameter, which now carries the edited fields, rather than EditValues, so the
            // rest of the card goes along unchanged.
            var result = await _workRepository.UpdateProblemSolution(Parameter);
            if (result.Type != DataModels.RepositoryResultType.Ok)
            {
                CopyProblemSolution(original, Parameter);
            }
            // Success first notifies subscribers and then navigates back, so listeners can refresh
            // before the previous page shows.
            if (result.Type == DataModels.RepositoryResultType.Ok)
            {
                MessagingCenter.Instance.Send<IProblemSolutionViewModel>(this, "ProblemSolutionSaved");
                await _navigationService.GoBack();
            }
            else if (result.Type == DataModels.RepositoryResultType.WithError)
            {
                await CyveTix.App.Helpers.Utilities.HandleException(result.Exception);
                IsLoading = false;
            }
        }

        /// <summary>
        /// Copies only the eight problem and solution fields and leaves every other card field as
        /// it was. It serves for the working copy, the pre-save snapshot and the rollback.
        /// </summary>
        private static void CopyProblemSolution(MainCard source, MainCard target)
        {
            target.SolutionID = source.SolutionID;
            target.SolutionCode = source.SolutionCode;
            target.SolutionNote = source.SolutionNote;
            target.SolutionDescription = source.SolutionDescription;
            target.ProblemID = source.ProblemID;
            target.ProblemCode = source.ProblemCode;
            target.ProblemNote = source.ProblemNote;
            target.ProblemDescription = source.ProblemDescription;
        }

        /// <summary>
        /// When the page is editable and a working copy exists, it compares all eight fields.
        /// Nullable IDs compare by value and strings by content, so reselecting the same entry
        /// still counts as unchanged. Any difference opens the confirmation dialog. Read-only
        /// pages, and pages without a loaded card, go back directly. It always returns true, and
        /// leaving the page is done through the navigation service.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (IsEditable && EditValues != null)
            {
                if (Parameter.SolutionID == EditValues.SolutionID
                    && Parameter.SolutionCode == EditValues.SolutionCode
                    && Parameter.SolutionNote == EditValues.SolutionNote
                    && Parameter.SolutionDescription == EditValues.SolutionDescription
                    && Parameter.ProblemID == EditValues.ProblemID
                    && Parameter.ProblemCode == EditValues.ProblemCode
                    && Parameter.ProblemNote == EditValues.ProblemNote
                    && Parameter.ProblemDescription == EditValues.ProblemDescription)
                {
                    // Not awaited, so the method can return its result at once.
                    _navigationService.GoBack();
                }
                else
                {
                    ShowBackButtonDialog();
                }
            }
            else
            {

                _navigationService.GoBack();
            }

            return true;
        }

        /// <summary>
        /// Goes back only when the user answers Yes. On No the page and its unsaved EditValues stay
        /// as they are.
        /// </summary>
        public async void ShowBackButtonDialog()
        {
            if (await CyveTix.App.Helpers.Utilities.ShowDialog(Translator.Translate("18944", "Are you sure you want to cancel?"),
                Translator.Translate("15595", "Your changes will not be saved"),
                Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No")))
            {
                await _navigationService.GoBack();
            }
        }

        /// <summary>
        /// Resolves a fresh problem browser from the container and subscribes to its selection
        /// event. The browser is shown as a flyout with the card's Division as its parameter. The
        /// flyout task is discarded, so the chosen problem arrives later through
        /// Browser_ProblemSelected.
        /// </summary>
        public void HandleChangeProblem()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ChangeProblemTapped");

            var problemBrowser = DryIoc.Resolver.Resolve<IProblemBrowserViewModel>(CyveTix.App.IoC.Container)
                as ProblemBrowserViewModel;

            problemBrowser.ProblemSelected += Browser_ProblemSelected;

            _ = _navigationService.ShowFlyout<IProblemBrowserViewModel>(problemBrowser, Parameter.Division);
        }

        /// <summary>
        /// Copies the picked problem into the working copy and then empties the solution, since the
        /// solution browser is keyed by the problem ID. ClearSolution also calls SetValues, which
        /// refreshes both display strings.
        /// </summary>
        void Browser_ProblemSelected(object sender, Models.Problem e)
        {
            EditValues.ProblemID = new Guid(e.ProblemId);
            EditValues.ProblemCode = e.ProblemCode;
            EditValues.ProblemDescription = e.ProblemDescription;
            EditValues.ProblemNote = e.ProblemNote;

            ClearSolution();
        }

        /// <summary>
        /// Does nothing until a problem is chosen, because the solution browser needs the problem
        /// ID, passed as its string form.
        /// </summary>
        public void HandleChangeSolution()
        {
            if (EditValues.ProblemID.HasValue)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "ChangeSolutionTapped");

                var solutionBrowser = DryIoc.Resolver.Resolve<ISolutionBrowserViewModel>(CyveTix.App.IoC.Container)
                    as SolutionBrowserViewModel;

                solutionBrowser.SolutionSelected += Browser_SolutionSelected;

                _ = _navigationService.ShowFlyout<ISolutionBrowserViewModel>(solutionBrowser, EditValues.ProblemID.ToString());
            }
        }

        /// <summary>
        /// Fills only the solution fields; the problem already chosen stays, and SetValues
        /// refreshes the display.
        /// </summary>
        void Browser_SolutionSelected(object sender, Models.Solution e)
        {
            EditValues.SolutionID = new Guid(e.SolutionID);
            EditValues.SolutionCode = e.SolutionCode;
            EditValues.SolutionDescription = e.SolutionDescription;
            EditValues.SolutionNote = e.SolutionNote;

            SetValues();
        }

        /// <summary>
        /// Clearing the problem also clears the solution, which keeps a solution from staying
        /// attached to no problem.
        /// </summary>
        public void HandleClearProblem()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ClearProblemTapped");
            EditValues.ProblemID = null;
            EditValues.ProblemCode = null;
            EditValues.ProblemDescription = null;
            EditValues.ProblemNote = null;

            ClearSolution();

            SetValues();
        }

        /// <summary>
        /// Clears only the solution, so the chosen problem and its display text stay.
        /// </summary>
        public void HandleClearSolution()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ClearSolutionTapped");
            ClearSolution();
        }

        /// <summary>
        /// Shared by the problem handlers and the clear-solution command. It refreshes the display
        /// itself, so callers see the emptied solution at once.
        /// </summary>
        private void ClearSolution()
        {
            EditValues.SolutionID = null;
            EditValues.SolutionCode = null;
            EditValues.SolutionDescription = null;
            EditValues.SolutionNote = null;

            SetValues();
        }

        /// <summary>
        /// The only place the bound strings are set from EditValues. It is skipped while no working
        /// copy exists, for example before OnInitialized has found a card.
        /// </summary>
        private void SetValues()
        {
            if (EditValues != null)
            {
                ProblemValue = (EditValues.ProblemCode != null) ? EditValues.ProblemCode + " - " + EditValues.ProblemDescription : "";
                SolutionValue = (EditValues.SolutionCode != null) ? EditValues.SolutionCode + " - " + EditValues.SolutionDescription : "";
                SolutionNote = EditValues.SolutionNote;
                ProblemNote = EditValues.ProblemNote;
            }
        }
    }
}
