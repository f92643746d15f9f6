/*
 * A view model for a sick-leave card, built on the base request view model. The constructor fixes
 * new-card mode, hides the navigation bar, and wires the save and cancel commands into a titlebar
 * save button and a cancel button. When the base supplies the request's properties,
 * OnPrepareProperties moves Description and StartDate into their own cell models, drops
 * ResourceID, and returns the rest for the generic list. Save runs the base DoSave; cancel
 * navigates back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.DataModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;

namespace TorveDor.Absence.ViewModels
{
    /// <summary>
    /// ViewModel for creating a new sick leave request with simplified form
    /// </summary>
    public class NewSickLeaveViewModel : BaseRequestViewModel, INewSickLeaveViewModel
    {
        /// <summary>
        /// Set in OnPrepareProperties when a StartDate property arrives, and backs StartDateField.
        /// </summary>
        private RequestProperty<DateTime?> _startDate;

        public NewSickLeaveViewModel(
            INavigationService navigationService, 
            IRequestRepository requestRepository,
            IMediaHandler mediaHandler) : 
            base(navigationService, requestRepository, mediaHandler)
        {
            Mode = CardMode.New;
            IsNavigationBarVisible = false;

            // Initialize commands
            SaveCommand = new Command(HandleSaveCommand);
            CancelCommand = new Command(HandleCancelCommand);
            
            // The cancel button runs CancelCommand, so CancelCommand must be assigned before this
            // point.
            CancelButton = new IconLabelButtonViewModel(
                SvgIconLoader.GetStream(CoreIcons.Cancel), 
                Translator.Translate("1021", "cancel"), 
                false, false, false, false, false)
            {
                Command = CancelCommand
            };

            // Set up titlebar with save button
            Titlebar.Title = Translator.Translate("37718", "Sick Leave");
            Titlebar.AddRightButton(SvgIconLoader.GetStream(CoreIcons.OK), 
                Translator.Translate("24522", "save"), SaveCommand);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Picks the analytics screen name from the request: "NewSickLeaveCard" when it is new,
            // "EditSickLeaveCard" otherwise.
            AnalyticsScreenName = CurrentRequest.IsNew ? "NewSickLeaveCard" : "EditSickLeaveCard";
        }

        TextCellModel _descriptionField;
        /// <summary>
        /// The setters of this and the other bindable properties skip the change notification when
        /// the value is unchanged.
        /// </summary>
        public TextCellModel DescriptionField
        {
            get { return _descriptionField; }
            set 
            {
                if (Equals(_descriptionField, value)) return;
                _descriptionField = value;
                RaisePropertyChanged(() => DescriptionField);
            }
        }

        DateTimeCellModel _startDateField;
        public DateTimeCellModel StartDateField
        {
            get { return _startDateField; }
            set
            {
                if (Equals(_startDateField, value)) return;
                _startDateField = value;
                RaisePropertyChanged(() => StartDateField);
            }
        }

        IconLabelButtonViewModel _cancelButton;
        public IconLabelButtonViewModel CancelButton
        {
            get { return _cancelButton; }
            set
            {
                if (Equals(_cancelButton, value)) return;
                _cancelButton = value;
                RaisePropertyChanged(() => CancelButton);
            }
        }

        bool _showDescription;
        public bool ShowDescription
        {
            get { return _showDescription; }
            set 
            {
                if (_showDescription == value) return;
                _showDescription = value;
                RaisePropertyChanged(() => ShowDescription);
            }
        }

        protected override List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties)
        {
            // Reset first, so the description stays shown only if this property list holds a
            // Description entry.
            ShowDescription = false;
            List<IRequestProperty> props = new List<IRequestProperty>();
            foreach(IRequestProperty propObj in properties)
            {
                // Names are matched without regard to case, so "description" and "DESCRIPTION"
                // both match. The cast below assumes the property is a RequestProperty<string> and
                // throws InvalidCastException otherwise.
                if ("Description".Equals(propObj.Name, StringComparison.OrdinalIgnoreCase))
                {
                    RequestProperty<string> prop = (RequestProperty<string>)propObj;
                    DescriptionField = new TextCellModel(prop, null);
                    ShowDescription = true;
                }
                else if (!"ResourceID".Equals(propObj.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // StartDate is shown through its own date cell, so it is kept out of the
                    // returned list.
                    if ("StartDate".Equals(propObj.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        _startDate = (RequestProperty<DateTime?>)propObj;
                        StartDateField = new DateTimeCellModel(_startDate);
                    }
                    else
                    {
                        // For a new request, only mandatory properties reach the generic list. For
                        // example, an optional property is dropped on a new card but kept when an
                        // existing request is edited.
                        if (CurrentRequest.IsNew && !propObj.IsMandatory)
                        {
                            continue;
                        }
                        props.Add(propObj);
                    }
                }
            }

            // With no Description property in the list, the field falls back to the request's own
            // Description value. ShowDescription stays false in that case.
            if (DescriptionField == null && CurrentRequest.Description != null)
            {
                DescriptionField = new TextCellModel(CurrentRequest.Description, null);
            }

            // Holds every property except Description, StartDate and ResourceID, after the
            // mandatory filter for new requests.
            return props;
        }

        protected override void OnRedrawScreen()
        {
        }

        protected override void OnScreenRedrawn()
        {
            base.OnScreenRedrawn();

            // After a redraw, a new request gets the "Sick Leave" title again. An existing request
            // keeps whatever title the base redraw set.
            if (CurrentRequest.IsNew)
            {
                Titlebar.Title = Translator.Translate("37718", "Sick Leave");
            }
        }

        ICommand _saveCommand;
        public ICommand SaveCommand
        {
            get { return _saveCommand; }
            set
            {
                if (Equals(_saveCommand, value)) return;
                _saveCommand = value;
                RaisePropertyChanged(() => SaveCommand);
            }
        }

        void HandleSaveCommand()
        {
            // Saving is handled entirely by the base DoSave.
            DoSave();
        }

        ICommand _cancelCommand;
        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (Equals(_cancelCommand, value)) return;
                _cancelCommand = value;
                RaisePropertyChanged(() => CancelCommand);
            }
        }

        async void HandleCancelCommand()
        {
            // Leaves the card by going back through the navigation service.
            await _navigationService.GoBack();
        }
    }
} 
