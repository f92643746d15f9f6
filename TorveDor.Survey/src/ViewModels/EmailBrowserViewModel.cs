/*
 * Backs a popup that lists email addresses handed in through a parameter object and reports the
 * one tapped. The caller sets Parameter before the popup initializes. OnInitialized then copies
 * the parameter's list into EmailAddresses, or reports no data when the parameter is missing or
 * its list is empty. A tap invokes the parameter's EmailSelected handler with the address, then
 * closes the popup.
 */
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Survey.Models;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Survey.ViewModels
{
    public class EmailBrowserViewModel : BasePopupViewModel, IEmailBrowserViewModel
    {
        private readonly INavigationService _navigationService;

        public EmailBrowserViewModel(INavigationService navigationService)
        {
            AnalyticsScreenName = "SurveyEmailBrowser";
            TapCommand = new Command<EmailAddress>(HandleTapCommand);
            _navigationService = navigationService;

            SetTitle(Translator.Translate("39343", "Email"));
        }

        private void HandleTapCommand(EmailAddress obj)
        {
            // The null-conditional calls let a tap with no parameter or no handler still close the
            // popup.
            Parameter?.EmailSelected?.Invoke(this, obj);

            Close(true);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The list is taken by reference, so the view shows the caller's own list object
            // rather than a copy.
            if (Parameter != null && Parameter.EmailAddresses.Count > 0)
            {
                EmailAddresses = Parameter.EmailAddresses;
            }
            else
            {
                CheckNoDataFound(0);
            }
        }

        /// <summary>
        /// Equality rests only on the navigation service, so two view models built with equal
        /// services compare equal whatever their parameters or lists hold.
        /// </summary>
        public override bool Equals(object obj)
        {
            var model = obj as EmailBrowserViewModel;
            return model != null &&
                   EqualityComparer<INavigationService>.Default.Equals(_navigationService, model._navigationService);
        }

        private EmailBrowserParameter parameter;
        public EmailBrowserParameter Parameter
        {
            get => parameter;
            set
            {
                // The parameter type keeps reference equality, so assigning the same object again
                // raises no property change.
                if (Equals(parameter, value))
                {
                    return;
                }

                parameter = value;
                OnPropertyChanged();
            }
        }

        private ICommand tapCommand;
        public ICommand TapCommand
        {
            get => tapCommand;
            set
            {
                if (Equals(tapCommand, value))
                {
                    return;
                }

                tapCommand = value;
                OnPropertyChanged();
            }
        }

        private List<EmailAddress> emailAddresses;
        public List<EmailAddress> EmailAddresses
        {
            get => emailAddresses;
            set
            {
                if (Equals(emailAddresses, value))
                {
                    return;
                }

                emailAddresses = value;
                OnPropertyChanged();
            }
        }
    }
}
