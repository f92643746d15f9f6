/*
 * Drives the edit card for creating or editing an expense claim. The constructor sets edit mode, a
 * cancel button and a title bar save button. When OnPrepareProperties is invoked, it pulls the
 * description and amount into dedicated cell models, hides some properties, and returns the rest
 * with account and project number placed first. Save runs the inherited DoSave, cancel navigates
 * back, and cancelling a load also cancels both repositories. After each redraw, focus moves to
 * the description field on the main thread.
 */
using System;
using Xamarin.Forms;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix;
using CyveTix.App;
using CyveTix.App.Interfaces;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.Controls.Controls.CellViews;
using CyveTix.Synergy.DataModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using System.Collections.Generic;
using System.Windows.Input;
using DryIoc;
using TorveDor.Expense.Repositories;

namespace TorveDor.Expense.ViewModels
{
    public class NewExpenseClaimViewModel: BaseRequestViewModel, INewExpenseClaimViewModel
    {
        private readonly IExpenseRepository _expenseRepository;
        /// <summary>
        /// Keeps the amount property that the amount cell model wraps.
        /// </summary>
        private RequestProperty<double?> _amount;
        private TextCellModel _descriptionField;
        private AmountCellModel _amountField;
        private ICommand _saveCommand;
        private ICommand _cancelCommand;

        public NewExpenseClaimViewModel(
            IRequestRepository requestRepository, 
            INavigationService navigationService,
            IExpenseRepository expenseRepository,
            IMediaHandler mediaHandler) : base(navigationService, requestRepository, mediaHandler)
        {
            // IsLoading starts true. The title bar calls are null-conditional, so the save button
            // and title are skipped when there is no title bar.
            Mode = CardMode.Edit;
            IsNavigationBarVisible = false;
            IsLoading = true;

            _expenseRepository = expenseRepository;

            SaveCommand = new Command(HandleSaveCommand);
            CancelCommand = new Command(HandleCancelCommand);
            // The cancel button runs the same command as CancelCommand, so both paths navigate
            // back.
            CancelButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Cancel), Translator.Translate("1021", "cancel"), false, false) { Command = CancelCommand };

            Titlebar?.SetTitle(Translator.Translate("40572", "Expense Claim"));
            Titlebar?.AddRightButton(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("24522", "save"), SaveCommand);
        }

        public IconLabelButtonViewModel CancelButton { get; set; }

        public TextCellModel DescriptionField
        {
            get => _descriptionField;
            private set
            {
                // Equal values return early, so no redundant PropertyChanged is raised; the other
                // setters below follow the same pattern.
                if (Equals(_descriptionField, value))
                    return;
                _descriptionField = value;
                OnPropertyChanged();
            }
        }

        public AmountCellModel AmountField
        {
            get => _amountField;
            private set
            {
                if (Equals(_amountField, value))
                    return;
                _amountField = value;
                OnPropertyChanged();
            }
        }

        public ICommand SaveCommand
        {
            get => _saveCommand;
            set
            {
                if (Equals(_saveCommand, value))
                    return;
                _saveCommand = value;
                OnPropertyChanged();
            }
        }

        void HandleSaveCommand()
        {
            DoSave();
        }

        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                if (Equals(_cancelCommand, value))
                    return;
                _cancelCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The Command calls this without awaiting it, so the caller does not wait for GoBack to
        /// finish.
        /// </summary>
        async void HandleCancelCommand()
        {
            await _navigationService.GoBack();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // The analytics name distinguishes new from existing requests and is forwarded to the
            // process flow only when one exists.
            if(CurrentRequest.IsNew)
            {
                AnalyticsScreenName = "NewExpenseCard";
            }
            else
            {
                AnalyticsScreenName = "EditExpenseCard";
            }

            ProcessFlow?.SetAnalyticsScreenName(AnalyticsScreenName);
        }

        /// <summary>
        /// The empty body means redraw requests do no work in this view model.
        /// </summary>
        protected override void OnRedrawScreen()
        {
            //NO-OP
        }

        protected override void OnScreenRedrawn()
        {
            base.OnScreenRedrawn();

            // Focus is set through the main thread dispatcher because UI controls are touched
            // there; a null description field is skipped.
            Device.BeginInvokeOnMainThread(() =>
            {
                DescriptionField?.SetFocus();
            });
        }

        /// <summary>
        /// Properties are matched by name, ignoring case. Description and Amount become dedicated
        /// fields, AccountID and ProjectNumber are held back, and ResourceID and SecurityLevel are
        /// dropped. Any other property is kept for existing requests, or for new ones only when
        /// mandatory.
        /// </summary>
        protected override List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties)
        {
            IRequestProperty projectNumber = null;
            IRequestProperty account = null;
            var fields = new List<IRequestProperty>();

            foreach (var prop in properties)
            {
                if (nameof(CurrentRequest.Description).Equals(prop.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // The cast requires the Description property to be string-typed; any other
                    // type throws InvalidCastException.
                    DescriptionField = new TextCellModel((RequestProperty<string>)prop, _page);
                }
                else if ("Amount".Equals(prop.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // The cast requires a nullable double property; any other type throws
                    // InvalidCastException.
                    _amount = (RequestProperty<double?>)prop;
                    var locale = IoC.Container.Resolve<ILocale>();
                    AmountField = new AmountCellModel(_amount, CurrentRequest.RequestType, CurrentRequest.RequestId, _requestRepository, _navigationService, locale, _page);
                    // Each value change redraws the amount cell through
                    // AmountField_OnValueChanged.
                    AmountField.OnValueChanged += AmountField_OnValueChanged;
                    // A read-only amount property shows a disabled cell.
                    AmountField.IsEnabled = !prop.IsReadOnly;
                }
                else if ("AccountID".Equals(prop.Name, StringComparison.OrdinalIgnoreCase))
                {
                    account = prop;
                }
                else if ("ProjectNumber".Equals(prop.Name, StringComparison.OrdinalIgnoreCase))
                {
                    projectNumber = prop;
                }
                else if ("ResourceID".Equals(prop.Name, StringComparison.OrdinalIgnoreCase) || "SecurityLevel".Equals(prop.Name, StringComparison.OrdinalIgnoreCase))
                {
                    //Don't show the fields
                }
                else if (!CurrentRequest.IsNew || prop.IsMandatory)
                {
                    fields.Add(prop);
                }
            }

            // When no Description property arrived, a field is still built from the request's own
            // description, with no page.
            if(DescriptionField == null && CurrentRequest.Description != null)
            {
                DescriptionField = new TextCellModel(CurrentRequest.Description, null);
            }

            // Project number and then account are inserted at index 0, so the list starts with the
            // account: [A, B] becomes [AccountID, ProjectNumber, A, B].
            if (projectNumber != null)
            {
                fields.Insert(0, projectNumber);
            }

            if(account != null)
            {
                fields.Insert(0, account);
            }

            return fields;
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            // Cancelling the load also calls Cancel on both repositories this card uses.
            _expenseRepository.Cancel();
            _requestRepository.Cancel();
        }

        /// <summary>
        /// Redraws the amount cell so it reflects the newly changed value.
        /// </summary>
        private void AmountField_OnValueChanged(object sender, EventArgs e)
        {
            AmountField.Redraw();
        }
    }
}
