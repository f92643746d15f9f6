/*
 * Backs the view model for a single expense claim card: it shows the claim's amount, currency,
 * status colour, next-stage subtitle and edit button. OnPrepareProperties takes the request's
 * property list, pulls the Amount property out into the Amount and Currency fields, drops
 * ResourceID and SecurityLevel, and moves AccountID and ProjectNumber to the top of the returned
 * list. OnInitialized sets the subtitle and its colour from the request's completion, rejection
 * and current stage. Both read CurrentRequest. The edit button sends an analytics event and then
 * opens the new-claim screen in edit mode for the same request id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Synergy.DataModels;
using TorveDor.Expense.Views;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using TorveDor.Request.Views;
using Xamarin.Forms;
namespace TorveDor.Expense.ViewModels {
    public class ExpenseClaimViewModel : BaseRequestViewModel, IExpenseClaimViewModel {
        /// <summary>
        /// These ids are compared with CurrentRequest.StatusId in BuildSpecificFields.
        /// ApprovedStatusId is used as a lower bound there, so every id from 3 upward except 5
        /// counts as approved.
        /// </summary>
        private const int RejectedStatusId = 2;
        private const int ApprovedStatusId = 3;
        private const int CancelledStatusId = 5;
        /// <summary>
        /// This is set from the list passed to OnPrepareProperties. If a later call's list has no
        /// Amount entry, the value found on an earlier call stays, and the fallback search is
        /// skipped.
        /// </summary>
        private RequestProperty<double?> _amountProperty;
        private Color _statusColor;
        private string _amount;
        private string _currency;
        private bool _nextActionsButtonVisible;
        private Color _nextActionColor;
        private string _requestTypeDescription;
        private ICommand _editCommand;
        /// <summary>
        /// Creates a new ExpenseClaimViewModel
        /// </summary>
        /// <param name="navigationService"></param>
        /// <param name="requestRepository"></param>
        /// <param name="mediaHandler"></param>
        public ExpenseClaimViewModel(
            INavigationService navigationService,
            IRequestRepository requestRepository,
            IMediaHandler mediaHandler
            ) : base(navigationService, requestRepository, mediaHandler) {
            // Setup titlebar and possible titlebar buttons
            Titlebar = new TitlebarViewModel("", true, false);
            // An expense claim is edited on its own card, so the edit button takes this card's command.
            EditCommand = new Command(HandleEditCommand);
            // The command is created first so the button receives it rather than null. The button
            // then goes into the title bar's right-hand slot.
            EditButton.Command = EditCommand;
            Titlebar.AddRightButton(EditButton);
        }
        /// <summary>Gets or sets the status color.</summary>
        /// <value>The status color.</value>
        public Color StatusColor {
            get => _statusColor;
            set {
                // Returning on an equal value stops a no-op assignment from raising
                // PropertyChanged. Every setter in this class uses the same guard, with ordinal
                // comparison for strings.
                if (_statusColor == value) {
                    return;
                }
                _statusColor = value;
                NotifyPropertyChanged(nameof(StatusColor));
            }
        }
        /// <summary>Gets or sets the amount.</summary>
        /// <value>The amount.</value>
        public string Amount {
            get => _amount;
            set {
                if (string.Equals(_amount, value, StringComparison.Ordinal)) {
                    return;
                }
                _amount = value;
                NotifyPropertyChanged(nameof(Amount));
            }
        }
        /// <summary>Gets or sets the currency.</summary>
        /// <value>The currency.</value>
        public string Currency {
            get => _currency;
            set {
                if (string.Equals(_currency, value, StringComparison.Ordinal)) {
                    return;
                }
                _currency = value;
                NotifyPropertyChanged(nameof(Currency));
            }
        }
        /// <summary>Gets or sets a value indicating whether the next actions button is visible.</summary>
        /// <value>
        ///   <c>true</c> if the next actions button is visible; otherwise, <c>false</c>.</value>
        public bool NextActionsButtonIsVisible {
            get => _nextActionsButtonVisible;
            set {
                if (_nextActionsButtonVisible == value) {
                    return;
                }
                _nextActionsButtonVisible = value;
                NotifyPropertyChanged(nameof(NextActionsButtonIsVisible));
            }
        }
        /// <summary>Gets or sets the color of the next action.</summary>
        /// <value>The color of the next action.</value>
        public Color NextActionColor {
            get => _nextActionColor;
            set {
                if (_nextActionColor == value) {
                    return;
                }
                _nextActionColor = value;
                NotifyPropertyChanged(nameof(NextActionColor));
            }
        }
        /// <summary>Gets the actions label.</summary>
        /// <value>The actions label.</value>
        public string ActionsLabel => Translator.Translate("5794", "Actions");
        /// <summary>Override OnPrepareProperties to set the specific fields</summary>
        /// <param name="properties"></param>
        /// <returns></returns>
        protected override List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties) {
            //Setup all Expense Claim specific fields
            Titlebar.SetTitle(CurrentRequest.Description.Value);
            // The list collects the properties shown in the main section, in their incoming order.
            // The caller gets this list back, not the original one.
            var mainProperties = new List<IRequestProperty>();
            IRequestProperty accountIdProperty = null;
            IRequestProperty projectNumberProperty = null;
            
            // The next-actions button is hidden every time properties are prepared, whatever the
            // request's state.
            NextActionsButtonIsVisible = false;
            
            // Names are matched case-insensitively. Amount, AccountID and ProjectNumber are held
            // aside, ResourceID and SecurityLevel are dropped, and everything else is kept. If a
            // name appears twice, the last AccountID or ProjectNumber wins.
            foreach (var property in properties) {
                if ("Amount".Equals(property.Name, StringComparison.OrdinalIgnoreCase)) {
                    _amountProperty = (RequestProperty<double?>) property;
                }
                else if ("AccountID".Equals(property.Name, StringComparison.OrdinalIgnoreCase)) {
                    accountIdProperty = property;
                }
                else if ("ProjectNumber".Equals(property.Name, StringComparison.OrdinalIgnoreCase)) {
                    projectNumberProperty = property;
                }
                else if (!"ResourceID".Equals(property.Name, StringComparison.OrdinalIgnoreCase) &&
                         !"SecurityLevel".Equals(property.Name, StringComparison.OrdinalIgnoreCase)) {
                    mainProperties.Add(property);
                }
            }

            if (_amountProperty == null) {
                // The fallback lookup uses exact, case-sensitive equality, unlike the loop above,
                // and searches the request's full property set instead of the passed list.
                _amountProperty = (RequestProperty<double?>) CurrentRequest.RequestProperties.Find(p => p.Name == "Amount");
            }
            if (_amountProperty == null) {
                // With no amount property at all, the card shows currency "EUR" and an amount of
                // 0, which BuildSpecificFields formats as a fixed-point zero.
                BuildSpecificFields("EUR",0);
            }
            else {
                // The currency comes from the amount's related property. If that property is
                // missing or not a string property, the currency is null.
                var currencyProperty = _amountProperty?.RelatedProperty as RequestProperty<string>;
                BuildSpecificFields(currencyProperty?.Value, _amountProperty.Value);
            }
            if (projectNumberProperty != null) {
                // ProjectNumber is inserted at index 0 first and AccountID after it, so AccountID
                // ends up first. For example, [Description, ProjectNumber, AccountID, Remarks]
                // comes back as [AccountID, ProjectNumber, Description, Remarks].
                mainProperties.Insert(0, projectNumberProperty);
            }
            if (accountIdProperty != null) {
                mainProperties.Insert(0, accountIdProperty);
            }
            return mainProperties;
        }
        private void BuildSpecificFields(string currencyAbbreviation, double? amount) {
            Currency = currencyAbbreviation;
            if (amount != null) {
                // The "F" format gives fixed-point text in the current culture with its default
                // decimal count. Under a culture with two decimals, 12.5 becomes "12.50".
                Amount = amount.Value.ToString("F") ?? "";
            }
            else {
                Amount = string.Empty;
            }
            // The order of these checks matters. Cancelled (5) is tested before the ">= 3" branch,
            // or it would turn green. Worked through: id 2 is red, id 5 is orange, ids 3, 4 and 6
            // are green, and id 1 is neutral.
            if (CurrentRequest.StatusId == RejectedStatusId) {
                StatusColor = (Color)Application.Current.Resources["RedMedium"];
            } else if (CurrentRequest.StatusId == CancelledStatusId) {
                
                StatusColor = (Color)Application.Current.Resources["OrangeMedium"];
            } else if (CurrentRequest.StatusId >= ApprovedStatusId) {
                StatusColor = (Color)Application.Current.Resources["GreenMedium"];
            } else {
                StatusColor = (Color)Application.Current.Resources["NeutralLight"];
            }
        }
        /// <inheritdoc />
        public override void OnLoadingCancelled() {
            base.OnLoadingCancelled();
            // Stops the repository's pending work when loading of this card is cancelled.
            _requestRepository.Cancel();
        }
        /// <inheritdoc />
        protected override void OnInitialized() {
            base.OnInitialized();
            // This screen name is passed to the process flow and reused by HandleEditCommand for
            // its analytics event.
            AnalyticsScreenName = "ExpenseClaimCard";
            ProcessFlow?.SetAnalyticsScreenName(AnalyticsScreenName);
            RequestTypeDescription = CurrentRequest.RequestTypeDescription;
            // CurrentStage may be null, in which case the stage caption is null.
            var nextStageDescription = CurrentRequest.CurrentStage?.Caption;
            // Completed requests take the status description as subtitle and are shown green.
            // Rejected requests are shown red, and the subtitle becomes the translated "rejected
            // by" text plus the rejecter's name when one is known. Otherwise the stage caption
            // stays.
            if (CurrentRequest.IsCompleted) {
                NextActionColor = (Color)Application.Current.Resources["GreenMedium"];
                nextStageDescription = CurrentRequest.StatusDescription;
            } else if (CurrentRequest.IsRejected) {
                NextActionColor = (Color)Application.Current.Resources["RedMedium"];
                var rejectedBy = CurrentRequest.CurrentStage?.RejectedBy;
                if (rejectedBy != null ) {
                    nextStageDescription = Translator.Translate("14598", "rejected by") + " " + rejectedBy.Name;
                }
            }else if (CurrentRequest.CurrentStage != null && CurrentRequest.Actions.FirstOrDefault(x => x.Name.Equals(CurrentRequest.CurrentStage.Name)) != null) {
                // When the current stage's name matches one of the request's actions, the colour
                // is neutral, the same as in the final branch.
                NextActionColor = (Color)Application.Current.Resources["NeutralLight"];
            } else {
                NextActionColor = (Color)Application.Current.Resources["NeutralLight"];
            }
            // The subtitle may end up null when there is no current stage and the request is
            // neither completed nor rejected.
            Titlebar?.SetSubTitle(nextStageDescription);
        }
        /// <summary>Gets or sets the request type description.</summary>
        /// <value>The request type description.</value>
        public string RequestTypeDescription {
            get => _requestTypeDescription;
            set {
                if (string.Equals(_requestTypeDescription, value, StringComparison.Ordinal)) {
                    return;
                }
                _requestTypeDescription = value;
                NotifyPropertyChanged(nameof(RequestTypeDescription));
            }
        }
        /// <inheritdoc />
        protected override void OnRedrawScreen() {
            
        }
        /// <summary>
        /// Gets or sets the edit command.
        /// </summary>
        /// <value>The edit command.</value>
        public ICommand EditCommand {
            get => _editCommand;
            set {
                if (Equals(_editCommand, value)) {
                    return;
                }
                _editCommand = value;
                NotifyPropertyChanged(nameof(EditCommand));
            }
        }
        private void HandleEditCommand() {
            // The event is sent before navigating, so it is recorded even if navigation fails.
            AnalyticsCore.SendEvent(AnalyticsScreenName, "EditTapped");
            // The card opens the new-claim view model in edit mode for the same request id, not
            // this card's own view.
            _navigationService.NavigateTo<INewExpenseClaimViewModel>(
                new RequestNavigationParameter(CurrentRequest.RequestId, CardMode.Edit)
            );
        }
    }
}
