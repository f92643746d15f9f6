/*
 * Popup that marks an opportunity as lost, with a reason and a competitor picked from browser
 * flyouts. OnInitialized loads both lists for Parameter and then makes each field mandatory when
 * its setting is true, so Parameter has to be set before the view is initialized. Tapping a field
 * opens an OpportunityLostBrowserViewModel; its SelectionChanged puts the description into the
 * field and keeps the code in _reasonCode or _competitorCode. HandleSaveCommand checks the
 * mandatory fields, writes the codes, texts and status into Parameter, and updates it through the
 * repository. It raises FailedWithSuccess only when the update threw nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Models;
using CyveTix.Synergy.Interfaces;
using TorveDor.Opportunity.Models;
using TorveDor.Opportunity.Repositories;
using Xamarin.Forms;

namespace TorveDor.Opportunity.ViewModels
{
    public class OpportunityLostViewModel : BasePopupViewModel, IOpportunityLostViewModel
    {
        private List<ReasonLostListItem> _reasons;
        private List<CompetitorListItem> _competitors;
        private readonly IOpportunityRepository _repository;
        private readonly IApplicationInfo _applicationInfo;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Codes picked in the browsers; the fields show only the descriptions, and save writes
        /// both.
        /// </summary>
        private string _reasonCode;
        private string _competitorCode;

        /// <summary>
        /// Raised with null event arguments after an update that threw no exception.
        /// </summary>
        public event EventHandler FailedWithSuccess;

        private Models.Opportunity _parameter;
        public Models.Opportunity Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                    return;

                _parameter = value;
                OnPropertyChanged();
            }
        }

        private EditableFieldViewModel _reasonField;
        public EditableFieldViewModel ReasonField
        {
            get => _reasonField;
            set
            {
                if (Equals(_reasonField, value))
                    return;

                _reasonField = value;
                OnPropertyChanged();
            }
        }

        private EditableFieldViewModel _competitorField;
        public EditableFieldViewModel CompetitorField
        {
            get => _competitorField;
            set
            {
                if (Equals(_competitorField, value))
                    return;

                _competitorField = value;
                OnPropertyChanged();
            }
        }

        public string SaveLabel => Translator.Translate("34948","Lost");

        private void BrowserOnSelectionChanged(object sender, KeyValuePair<string, string> s)
        {
            // The browser's CurrentType chooses the field; the handler is then removed and the
            // browser closed, so each browser delivers one selection.
            if (sender is OpportunityLostBrowserViewModel browser)
            {
                if (browser.CurrentType == OpportunityLostBrowserViewModel.BrowserType.Competitors)
                {
                    CompetitorField.UpdateTextValue(s.Value);
                    _competitorCode = s.Key;
                }
                else if (browser.CurrentType == OpportunityLostBrowserViewModel.BrowserType.Reasons)
                {
                    ReasonField.UpdateTextValue(s.Value);
                    _reasonCode = s.Key;
                }

                // unsubscribe
                browser.SelectionChanged -= BrowserOnSelectionChanged;

                // close browser
                browser.Close(true);
            }
        }

        public ICommand SaveCommand { get; }

        private async void HandleSaveCommand()
        {
            // Save is blocked only for a field that has no code and shows the mandatory icon. For
            // example, with the reason mandatory and none picked, the message appears and nothing
            // is written.
            if ((string.IsNullOrEmpty(_competitorCode) && CompetitorField.IsMandatoryIconVisible) ||
                (string.IsNullOrEmpty(_reasonCode) && ReasonField.IsMandatoryIconVisible))
            {
                await Utilities.ShowMessage(Translator.Translate("4467", "Error"),
                    Translator.Translate("41573", "Fill in mandatory fields"));
                return;
            }

            IsLoading = true;

            // Parameter is changed before the update, so after a failed update it still holds the
            // lost values.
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
            catch (Exception exception)
            {
                // On failure the error is shown and FailedWithSuccess is not raised.
                failedWithFailure = true;
                await Utilities.HandleException(exception);
            }
            IsLoading = false;
            
            if (!failedWithFailure)
            {
                FailedWithSuccess?.Invoke(this, null);
            }
        }

        public OpportunityLostViewModel(IOpportunityRepository repository, IApplicationInfo applicationInfo, INavigationService navigationService)
        {
            _repository = repository;
            _applicationInfo = applicationInfo;
            _navigationService = navigationService;

            // HandleSaveCommand is async void, so the command returns before the update ends.
            SaveCommand = new Command(HandleSaveCommand);
            AnalyticsScreenName = "OpportunityLostCard";

            SetTitle(Translator.Translate("34948", "Lost"));
            // Both fields start optional here; OnInitialized sets them mandatory from the settings.
            ReasonField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.Selection, Translator.Translate("34678","Reason"), "",isMandatory: false);
            ReasonField.Tapped += ReasonField_Tapped;

            CompetitorField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.Selection, Translator.Translate("34822", "Lost to Competitor"), "", isMandatory: false);
            CompetitorField.Tapped += CompetitorField_Tapped;
        }

        private void CompetitorField_Tapped()
        {
            var browser = new OpportunityLostBrowserViewModel();
            // If loading the lists failed, _competitors is still null, so an empty list is shown.
            browser.InitCompetitors(_competitors ?? new List<CompetitorListItem>());
            // The handler is removed again in BrowserOnSelectionChanged once a row is picked.
            browser.SelectionChanged += BrowserOnSelectionChanged;
            _navigationService.ShowFlyout<IOpportunityLostBrowserViewModel>(browser);
        }

        private void ReasonField_Tapped()
        {
            var browser = new OpportunityLostBrowserViewModel();
            browser.InitReasons(_reasons ?? new List<ReasonLostListItem>());
            browser.SelectionChanged += BrowserOnSelectionChanged;
            _navigationService.ShowFlyout<IOpportunityLostBrowserViewModel>(browser);
        }
     
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            SetCustomSize(-1, 240);
            IsLoading = true;
            
            // Settings are applied only after the lists have loaded, so the fields turn mandatory
            // at the end of loading.
            await LoadOpportunity();
         
            // A non-null setting value is cast to bool, so a value of another type throws
            // InvalidCastException.
            var reasonSetting = _applicationInfo.SynergySettings["ReasonLost"].Value;
            if (reasonSetting != null && (bool)reasonSetting)
            {
                ReasonField.SetAsMandatory(true);
            }

            var competitorSetting = _applicationInfo.SynergySettings["LostToCompetitor"].Value;
            if (competitorSetting != null && (bool) competitorSetting)
            {
                CompetitorField.SetAsMandatory(true);
            }
            
            IsLoading = false;
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            // Cancels the repository's pending requests when loading is cancelled.
            _repository.Cancel();
        }

        public async Task LoadOpportunity()
        {
            try
            {
                // The two loads run one after the other. If the reasons fail, the competitors are
                // not requested and both lists stay null, which the tap handlers turn into empty
                // lists.
                _reasons = await _repository.GetReasonsLost();
                _competitors = await _repository.GetCompetitorList(Parameter.Id);
            }
            catch (Exception exception)
            {
                await Utilities.HandleException(exception);
            }
        }
    }
}
