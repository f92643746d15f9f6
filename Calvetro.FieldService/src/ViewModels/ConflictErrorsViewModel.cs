/*
 * Provides the popup that lists conflict errors for one service order: ErrorDetailsParameter
 * carries the errors and the order description, PageTitle shows the description, and OnInitialized
 * flattens the errors into the single ErrorText string.
 */
using System;
using System.Collections.Generic;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using Calvetro.FieldService.DataModels.Database;

namespace Calvetro.FieldService.ViewModels
{

    public class ErrorDetailsParameter
    {
        public List<DBError> Errors { get; set; }

        public string ServiceOrderDescription { get; set; }
    }

    public class ConflictErrorsViewModel : BasePopupViewModel, IConflictErrorsViewModel
    {
        private ErrorDetailsParameter parameter;
        private string errorText;

        public ConflictErrorsViewModel()
        {
            this.SetTitle(Translator.Translate("13319", "Conflict"));
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            foreach (var myError in Parameter?.Errors ?? new List<DBError>())
            {
                if (myError.LineNumber > 0)
                    ErrorText += "\n " + Translator.Translate("8725", "Line") + " " + myError.LineNumber.ToString();

                ErrorText += "\n" + myError.Description;
            } 
        }

        public string PageTitle => Parameter?.ServiceOrderDescription ?? "";

        public ErrorDetailsParameter Parameter
        {
            get => this.parameter;
            set
            {
                if (Equals(this.parameter, value))
                {
                    return;
                }

                this.parameter = value;
                // PageTitle is computed from Parameter, so its change is announced along with it.
                OnPropertyChanged(nameof(PageTitle));
                OnPropertyChanged(nameof(Parameter));
            }
        }

        public string ErrorText
        {
            get
            {
                return this.errorText;
            }
            set
            {
                if (string.Equals(this.errorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.errorText = value;
                this.OnPropertyChanged(nameof(this.ErrorText));
            }
        }
    }
}
