/*
 * Popup that marks an opportunity as lost, recording a reason and the competitor it was lost to.
 * On initialization it loads the reason and competitor lists, then makes each field mandatory if
 * the matching application setting is true. Tapping a field opens an
 * OpportunityLostBrowserViewModel flyout over the loaded list; the chosen entry's description is
 * shown in the field and its code is kept in a private field. Saving checks the mandatory fields,
 * writes the codes, the descriptions and a lost status onto Parameter, and sends it to the
 * repository. FailedWithSuccess is raised only if the update did not throw.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Synergy.Interfaces;
using Calvetro.Synergy.Models;
using Calvetro.Synergy.Repositories;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Calvetro.Synergy.ViewModels
{
    public class OpportunityLostViewModel : BasePopupViewModel, IOpportunityLostViewModel
    {
        /// <summary>
        /// Filled by LoadOpportunity and handed to a browser flyout each time a field is tapped.
        /// </summary>
        List<ReasonLostListItem> _reasons;
        List<CompetitorListItem> _competitors;

        Repositories.IOpportunityRepository _repository;
        IApplicationInfo _applicationInfo;

        private readonly INavigationService _navigationService;
        /// <summary>
        /// Codes of the chosen reason and competitor. The fields show only descriptions; these
        /// codes are what Save writes as LostReason and LostTo.
        /// </summary>
        private string _reasonCode;
        private string _competitorCode;

        private Opportunity _parameter;
        private EditableFieldViewModel _reasonField;
        private EditableFieldViewModel _competitorField;

        /// <summary>
        /// Raised after a successful update, with null event args.
        /// </summary>
        public event EventHandler FailedWithSuccess;
        public Opportunity Parameter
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

        public EditableFieldViewModel ReasonField
        {
            get => _reasonField;
            set
            {
                if (Equals(_reasonField, value))
                {
                    return;
                }

                _reasonField = value;
                OnPropertyChanged();
            }
        }

        public EditableFieldViewModel CompetitorField
        {
            get => _competitorField;
            set
            {
                if (Equals(_competitorField, value))
                {
                    return;
                }

                _competitorField = value;
                OnPropertyChanged();
            }
        }

        public string SaveLabel => Translator.Translate("34948", "Lost");

        #region Constructor
        public OpportunityLostViewModel(IOpportunityRepository repository
            , IApplicationInfo applicationInfo,
            INavigationService navigationService)
        {
            _repository = repository;

            _applicationInfo = applicationInfo;

            _navigationService = navigationService;
            SaveCommand = new Command(HandleSaveCommand);

            AnalyticsScreenName = "OpportunityLostCard";

            SetTitle(Translator.Translate("34948", "Lost"));
            ReasonField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.BrowserField, Translator.Translate("34678", "Reason"), "");
            ReasonField.Tapped += ReasonField_Tapped;

            CompetitorField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.BrowserField, Translator.Translate("34822", "Lost to Competitor"), "");
            CompetitorField.Tapped += CompetitorField_Tapped;
        }

        private void CompetitorField_Tapped()
        {
            // A new browser is built for every tap, so each flyout holds only the current list's
            // rows.
            var vm = new OpportunityLostBrowserViewModel();
            vm.InitCompetitors(_competitors);

            vm.SelectionChanged += BrowserOnSelectionChanged;
            _navigationService.ShowFlyout<IOpportunityLostBrowserViewModel>(vm);
        }
        #endregion

        #region Events

        private void ReasonField_Tapped()
        {
            var vm = new OpportunityLostBrowserViewModel();
            vm.InitReasons(_reasons);

            vm.SelectionChanged += BrowserOnSelectionChanged;
            _navigationService.ShowFlyout<IOpportunityLostBrowserViewModel>(vm);
        }

        private void BrowserOnSelectionChanged(object sender, KeyValuePair<string, string> s)
        {
            // The browser's CurrentType decides which field and code receive the selection.
            // Unsubscribing before closing stops a closed browser from updating this form.
            if (sender is OpportunityLostBrowserViewModel provider)
            {
                if (provider.CurrentType == OpportunityLostBrowserViewModel.BrowserType.Competitors)
                {
                    CompetitorField.UpdateTextValue(s.Value);
                    _competitorCode = s.Key;
                }
                else if (provider.CurrentType == OpportunityLostBrowserViewModel.BrowserType.Reasons)
                {
                    ReasonField.UpdateTextValue(s.Value);
                    _reasonCode = s.Key;
                }
                provider.SelectionChanged -= BrowserOnSelectionChanged;
                provider.Close(true);
            }
        }
        #endregion

        #region Overrides
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            SetCustomSize(-1, 240);
            IsLoading = true;
            // Loading is awaited before the mandatory flags are applied, so the fields become
            // mandatory only after loading has ended.
            await LoadOpportunity();

            // Only a boolean setting value of true makes the field mandatory; false or any
            // non-boolean value leaves it optional.
            if (_applicationInfo.SynergySettings["ReasonLost"].Value is bool cast && cast)
            {
                ReasonField.SetAsMandatory();
            }

            if (_applicationInfo.SynergySettings["LostToCompetitor"].Value is bool cast1 && cast1)
            {
                CompetitorField.SetAsMandatory();
            }

            IsLoading = false;
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _repository.Cancel();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Both loads share one try block. If reasons fail, competitors are not requested and a
        /// list that did not load is left empty. Parameter must be set before this runs.
        /// </summary>
        public async Task LoadOpportunity()
        {
            try
            {
                _reasons = await _repository.GetReasonsLost();
                _competitors = await _repository.GetCompetitorList(Parameter.Id);
            }
            catch (Exception e)
            {
                _reasons = _reasons ?? new List<ReasonLostListItem>();
                _competitors = _competitors ?? new List<CompetitorListItem>();
                await Utilities.HandleException(e);
            }
        }
        #endregion

        #region Commands
        public ICommand SaveCommand { get; }

        private async void HandleSaveCommand()
        {
            // IsMandatoryIconVisible serves as the mandatory flag. For example, with Reason
            // mandatory and no reason chosen, the message is shown and nothing is saved or flagged
            // as loading.
            if ((string.IsNullOrEmpty(_competitorCode) && CompetitorField.IsMandatoryIconVisible) || (string.IsNullOrEmpty(_reasonCode) && ReasonField.IsMandatoryIconVisible))
            {
                await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.Translate("41573", "Fill in mandatory fields"));
                return;
            }

            IsLoading = true;
            // Parameter is changed in place before the update, and these values stay on it whether
            // or not the update succeeds. An optional field left unchosen writes a null code.
            Parameter.LostReason = _reasonCode;
            Parameter.LostReasonDescription = ReasonField.TextValue;
            Parameter.LostTo = _competitorCode;
            Parameter.LostToName = CompetitorField.TextValue;
            Parameter.DealStatus = "L";
            var failedWithFailure = false;
            try
            {
                await _repository.UpdateOpportunity(Parameter);
            }
            catch (Exception e)
            {
                failedWithFailure = true;
                await Utilities.HandleException(e);
            }

            IsLoading = false;

            // Only an update that completed without an exception raises FailedWithSuccess; on
            // failure the error goes to HandleException.
            if (!failedWithFailure)
            {
                FailedWithSuccess?.Invoke(this, null);
            }
        }
        #endregion
    }
}
