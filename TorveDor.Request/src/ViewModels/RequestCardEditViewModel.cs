/*
 * Edit card for a request, built on the shared request base. When the navigation parameter is set,
 * it stores the pending action and settles the mode. Initialization then reads both to pick the
 * title-bar button. Property preparation trims the field list in the mandatory modes, and the
 * confirm command runs the stored action once no mandatory field is empty. OnInitialized relies on
 * the mode and _nextAction stored by OnNavigationParameterSet, so the confirm button appears only
 * if the parameter was set before initialization.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.Helpers;
using CyveTix.App.Interfaces;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;
using Action = TorveDor.Request.Models.Action;

namespace TorveDor.Request.ViewModels
{
    /// <summary>
    /// Creates or edits a request. In the mandatory modes it shows only the fields that the
    /// pending step (MandatoryAction) or the rejection (MandatoryReject) still needs, and its
    /// confirm button runs that step once they are filled.
    /// </summary>
    public class RequestCardEditViewModel : BaseRequestViewModel, IRequestCardEditViewModel
    {
        /// <summary>
        /// The step to run on confirm. It is used only when the card is in a mandatory mode.
        /// </summary>
        private Action _nextAction;

        public RequestCardEditViewModel(INavigationService navigationService, IRequestRepository requestRepository, IMediaHandler mediaHandler)
            : base(navigationService, requestRepository, mediaHandler)
        {
            AnalyticsScreenName = "RequestCardEdit";
            ProcessFlow?.SetAnalyticsScreenName(AnalyticsScreenName);
            // Pull-to-refresh reloads nothing on this card. It only stops the spinner by clearing
            // IsRefreshing.
            RefreshCommand = new Command(() => IsRefreshing = false);
            ConfirmCommand = new Command(HandleConfirmCommand);
        }

        public ICommand RefreshCommand { get; }

        public ICommand ConfirmCommand { get; }

        public bool IsRefreshing { get; set; }

        public bool ShowMandatoryText => IsMandatoryMode;

        public string MandatoryText => Mode == CardMode.MandatoryReject
            ? Translator.Translate("41574", "Fill in the mandatory field(s) to reject this request")
            : Translator.Translate("41573", "Fill in mandatory field(s)");

        private bool IsMandatoryMode => Mode == CardMode.MandatoryAction || Mode == CardMode.MandatoryReject;

        protected override void OnNavigationParameterSet(RequestNavigationParameter parameter)
        {
            _nextAction = parameter.NextAction;
            // A parameter that carries no mode opens the card in plain edit mode. Any mode it does
            // carry, the mandatory ones included, is kept.
            if (Mode == CardMode.None)
            {
                Mode = CardMode.Edit;
            }
            // Both texts are computed from Mode, so change notifications are raised by hand once
            // the mode is settled.
            OnPropertyChanged(nameof(ShowMandatoryText));
            OnPropertyChanged(nameof(MandatoryText));
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Both conditions are needed. A mandatory mode with no action falls back to the
            // ordinary save button. The confirm button shows the action's caption, or a Save text
            // when the caption is null.
            if (IsMandatoryMode && _nextAction != null)
            {
                Titlebar?.AddRightButton(new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), _nextAction.Caption ?? Translator.Translate("24522", "Save"))
                {
                    Command = ConfirmCommand
                });
            }
            else
            {
                Titlebar?.AddRightButton(SaveButton);
            }
        }

        /// <summary>
        /// The mandatory modes list only the empty fields that block the step.
        /// </summary>
        protected override List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties)
        {
            if (!IsMandatoryMode)
            {
                return properties;
            }

            // The flag selects the rejection's mandatory fields instead of the action's. Filtering
            // with Contains keeps the incoming order and drops every property that is not in the
            // empty set.
            var empty = RequestTools.GetEmptyMandatoryFields(CurrentRequest, Mode == CardMode.MandatoryReject);
            return properties.Where(empty.Contains).ToList();
        }

        protected override void OnRedrawScreen()
        {
            // The request type description appears as the subtitle only while a new request is
            // being created.
            if (CurrentRequest != null && CurrentRequest.IsNew)
            {
                Titlebar?.SetSubTitle(CurrentRequest.RequestTypeDescription);
            }
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            // Cancelling the load also cancels whatever the repository is running.
            _requestRepository.Cancel();
        }

        private async void HandleConfirmCommand()
        {
            // The count is taken again at confirm time because the shown fields may still be
            // empty. A single empty field blocks the action and shows a message.
            if (RequestTools.CountEmptyMandatoryFields(CurrentRequest, Mode == CardMode.MandatoryReject) > 0)
            {
                await Utilities.ShowMessage(Translator.Translate("41573", "Fill in mandatory field(s)"));
                return;
            }

            AnalyticsCore.SendEvent(AnalyticsScreenName, "ConfirmTapped");
            // Runs the stored step with an empty text and the properties selected for saving, so
            // the newly filled fields go with it.
            DoAction(_nextAction, string.Empty, SelectRequestPropertiesForSave(), true);
        }
    }
}
