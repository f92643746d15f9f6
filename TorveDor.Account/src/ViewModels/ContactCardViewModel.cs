/*
 * Loads a single contact by its Guid in Parameter and presents it as a card with name, job title,
 * account, photo and call/email action buttons. Buttons appear only for the channels the contact
 * and device both support. OnInitialized starts GetData, which fills the bound properties, builds
 * the card and records that the contact was opened. Monitor items on the card get parameters from
 * the loaded contact, and the tablet tap handler shows an item's content inline in CardDetails. A
 * "ContactsRefresh" message from the edit screen reloads everything, and leaving the view or
 * cancelling the load cancels the repository's pending work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels;
using TorveDor.Account.Models;
using TorveDor.Account.Models.Contacts;
using TorveDor.Account.Repositories;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorveDor.Account.ViewModels
{
    public class ContactCardViewModel : BaseCardViewModel, IContactCardViewModel
    {
        /// <summary>
        /// Used to fetch the contact, to register that it was opened, and to cancel pending work
        /// when the view disappears or loading is cancelled.
        /// </summary>
        private readonly IContactRepository _repository;

        /// <summary>
        /// Set only by GetData and stays null until a load succeeds; the commands and most monitor
        /// parameters read its members, so they depend on a finished load.
        /// </summary>
        private Contact _contact;

        public ContactCardViewModel(INavigationService navigationService, IContactRepository repository, IApplicationInfo applicationInfo) : base(navigationService, applicationInfo)
        {
            this._repository = repository;
            this.EmailCommand = new Command(this.HandleEmailCommand);
            this.CallCommand = new Command(this.HandleCallCommand);
            this.AnalyticsScreenName = "ContactCard";

            // Checked once at construction; if the edit view model is not registered in the
            // container, the edit button is hidden for the lifetime of this card.
            this.IsEditButtonVisible = IoC.Container.IsRegistered<IEditContactViewModel>(); // Make sure the ViewModel will exist, otherwise we cannot go to it
            // Each message from an EditContactViewModel reruns the full GetData load; this
            // subscription is paired with the unsubscribe in OnViewDestroyed.
            MessagingCenter.Subscribe<EditContactViewModel>(this, "ContactsRefresh", sender => this.GetData());

            this.EditCommand = new Command(HandleEditCommand);
            this.EditButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Edit), Translator.Translate("25319", "Edit")) { Command = this.EditCommand };
            if (!IsEditButtonVisible)
            {
                // We need to set the visibility after creating the ViewModel as this property is also created in the constructor
                EditButton.SetVisible(false);
            }
        }

        public ICommand EditCommand { get; }
        private void HandleEditCommand()
        {
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, "EditTapped");
            // Hands the currently loaded contact to the edit screen and marks the contact card as
            // the sender.
            _navigationService.NavigateTo(typeof(IEditContactViewModel), new EditContactParameter { Sender = EditContactParameter.SendingViewmModel.ContactCard, Contact = this._contact });
        }

        public ICommand CallCommand { get; }
        private void HandleCallCommand()
        {
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, "CallTapped");
            // A FeatureNotSupportedException shows the user a message and is reported as
            // "Handled"; any other exception is only reported, with nothing shown.
            try
            {
                Messaging.DoPhoneCall(this._contact.MobileNumber);
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Call is not supported on this device
                Utilities.ShowMessage(Translator.TranslateToDo("Unable to make the call, check if your device supports calling."));

                AnalyticsCore.SendException(ex, nameof(ContactCardViewModel), nameof(HandleCallCommand), "Handled");
            }
            catch (Exception ex)
            {
                AnalyticsCore.SendException(ex, nameof(ContactCardViewModel), nameof(HandleCallCommand));
            }
        }

        public ICommand EmailCommand { get; }
        private void HandleEmailCommand()
        {
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, "EmailTapped");
            // When no mail client is selected, the tap only records the analytics event and does
            // nothing else.
            IMailClientHandler mailClientHandler = Utilities.GetSelectedMailClient();
            if (mailClientHandler != null)
            {
                try
                {
                    mailClientHandler.SendEmail(this._contact.EmailAddress);
                }
                catch (FeatureNotSupportedException ex)
                {
                    Utilities.ShowMessage(Translator.TranslateToDo("Unable to send email. Check if you have an email client configured."));

                    AnalyticsCore.SendException(ex, nameof(ContactCardViewModel), nameof(HandleEmailCommand), "Handled");
                }
                catch (Exception ex)
                {
                    AnalyticsCore.SendException(ex, nameof(ContactCardViewModel), nameof(HandleEmailCommand));
                }
            }
        }
     
        private IconLabelButtonViewModel _editButton;
        public IconLabelButtonViewModel EditButton
        {
            get => this._editButton;
            set
            {
                // The static Equals also covers null on either side, so clearing or first setting
                // the button still raises PropertyChanged correctly.
                if (!Equals(this._editButton, value))
                {
                    this._editButton = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The contact's Guid; GetData reads it at initialization, so it has to be set before then
        /// or the repository is queried with Guid.Empty.
        /// </summary>
        private Guid _parameter;
        public Guid Parameter
        {
            get => this._parameter;
            set
            {
                if (this._parameter == value) return;
                this._parameter = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Filled by HandleMonitorTapCommandForTablet with the content of the tapped monitor item.
        /// </summary>
        private ContentView _cardDetails;
        public ContentView CardDetails
        {
            get => this._cardDetails;
            set
            {
                if (!Equals(this._cardDetails, value))
                {
                    this._cardDetails = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        private ImageSource _image;
        public ImageSource Image
        {
            get => this._image;
            set
            {
                if (!Equals(this._image, value))
                {
                    this._image = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        private string _contactName;
        public string ContactName
        {
            get => this._contactName;
            set
            {
                // Ordinal comparison, so only an exact text change raises PropertyChanged; the
                // same rule applies to JobTitle and AccountName.
                if (string.Equals(this._contactName, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._contactName = value;
                this.RaisePropertyChanged();
            }
        }

        private string _jobTitle;
        public string JobTitle
        {
            get => this._jobTitle;
            set
            {
                if (string.Equals(this._jobTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._jobTitle = value;
                this.RaisePropertyChanged();
            }
        }

        private string _accountName;
        public string AccountName
        {
            get => this._accountName;
            set
            {
                if (string.Equals(this._accountName, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._accountName = value;
                this.RaisePropertyChanged();
            }
        }

        private bool _isEditButtonVisible;
        public bool IsEditButtonVisible
        {
            get => this._isEditButtonVisible;
            private set
            {
                if (this._isEditButtonVisible == value) return;
                this._isEditButtonVisible = value;
                this.RaisePropertyChanged();
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // GetData is async void, so initialization returns before the contact arrives, and any
            // later failures are handled inside GetData itself.
            this.GetData();
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            // Stops an in-flight repository request once the view leaves the screen.
            this._repository.Cancel();
        }

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();

            MessagingCenter.Unsubscribe<EditContactViewModel>(this, "ContactsRefresh");
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            this._repository.Cancel();
            // A cancelled load leaves the card with nothing to show, so the request is cancelled
            // and the user is sent back.
            _navigationService.GoBack();
        }

        /// <summary>
        /// Chooses parameters by the item's Identifier; a null or unrecognized identifier gives an
        /// empty dictionary. Only the "Document" branch works from Parameter alone, while the other
        /// branches read from the loaded contact.
        /// </summary>
        protected override Dictionary<string, object> GetParametersForMonitor(MonitorItem item)
        {
            var parameters = new Dictionary<string, object>();

            if (item.Identifier != null)
            {
                if (item.Identifier.Equals("Document"))
                {
                    parameters.Add(MonitorParameters.ContactId, this.Parameter);
                }
                else if (item.Identifier.Equals("Request"))
                {
                    parameters.Add(MonitorParameters.EntityName, "ContactPerson");
                    parameters.Add(MonitorParameters.EntityValue, this.Parameter);
                    parameters.Add(MonitorParameters.EntityDisplayValue, this._contact.FullName);
                    parameters.Add(MonitorParameters.AccountId, this._contact.AccountId);
                    parameters.Add(MonitorParameters.AccountName, this._contact.AccountName);
                
                // Only on non-tablet devices is this view model passed along as the screen to
                // return to.
                if (Device.Idiom != TargetIdiom.Tablet)
                    {
                        parameters.Add("BackToViewModel", this);
                    }
                }
                else if (item.Identifier.Equals("ContactCardInfo") || item.Identifier.Equals("ContactCardSocial"))
                {
                    parameters.Add(MonitorParameters.ContactObject, this._contact);
                }
                else if (item.Identifier.Equals("PersonLinks"))
                {
                    // GetData hides the PersonLinks item when PersonId is blank, so this branch is
                    // normally reached only with a value to parse.
                    parameters.Add(MonitorParameters.PersonId, Guid.Parse(this._contact.PersonId));
                }
            }

            return parameters;
        }

        protected override void HandleMonitorTapCommandForTablet(MonitorItem item)
        {
            // Instead of navigating away, the tapped item's content is placed into CardDetails on
            // the same page.
            CardDetails = _navigationService.GetNavigationContent(item.ViewModelType, _page, item);
        }

        /// <summary>
        /// Load order: fetch the contact, fill the text fields, set PersonLinks visibility, build
        /// the card, add action buttons, size them, clear the loading state, then load the photo
        /// last.
        /// </summary>
        private async void GetData()
        {
            try
            {
                _contact = await _repository.GetContact(Parameter);

                if (_contact != null)
                {
                    ContactName = _contact.FullName;
                    JobTitle = _contact.JobDescription;
                    AccountName = _contact.AccountName;

                    MonitorItem personLinks = this.MonitorItems.FirstOrDefault(x => x.Identifier.Equals("PersonLinks"));

                    if (personLinks != null)
                    {
                        // PersonLinks is hidden when PersonId is null, empty or whitespace and
                        // shown again otherwise, so a reload after editing can change it either
                        // way.
                        personLinks.IsHidden = string.IsNullOrWhiteSpace(_contact.PersonId);
                    }
                
                    // The card is built before the action buttons are added below.
                    BuildCard(true);

                    // Each button that is added takes the next free column. For example, with both
                    // a mobile number and an email, Call gets column 0, Email gets column 1 and
                    // the count is 2; with only an email, Email gets column 0 and the count is 1.
                    int actionButtonCount = 0;

                    // If there is a mobile number and the device is capable of making a phonecall add the call button
                    if (!string.IsNullOrEmpty(_contact.MobileNumber) && Messaging.CanMakePhonecall)
                    {
                        ActionButtons.Add(new CardSocialActionButton
                        {
                            Caption = Translator.Translate("6064", "Call"),
                            Icon = SvgIconLoader.GetStream(CoreIcons.Phone),
                            Action = this.CallCommand,
                            Column = actionButtonCount
                        });
                        actionButtonCount += 1;
                    }

                    // If there is an email address available and the device is capable of sending an email
                    IMailClientHandler selectedMailHandler = Utilities.GetSelectedMailClient();
                    // All three conditions must hold: a selected mail client, a non-blank address,
                    // and a client that reports it can send.
                    if (selectedMailHandler != null && !string.IsNullOrWhiteSpace(_contact.EmailAddress) && selectedMailHandler.CanSendEmail)
                    {
                        ActionButtons.Add(new CardSocialActionButton
                        {
                            Caption = Translator.Translate("39343", "Email"),
                            Icon = SvgIconLoader.GetStream(CoreIcons.Mail),
                            Action = this.EmailCommand,
                            Column = actionButtonCount
                        });
                        actionButtonCount += 1;
                    }

                // The final count of 0, 1 or 2 buttons decides their size.
                DeterminateActionButtonSize(actionButtonCount);

                    // Loading is cleared before the photo request, so the card shows without
                    // waiting for the image.
                    IsLoading = false;

                    Image = await ImageLoader.LoadContactImageAsync(_contact.Id);
                }

                // Runs after the null check, so the open is registered even when the repository
                // returned no contact.
                _repository.RegisterContactOpened(Parameter);
            }
            catch (CalvetroAuthenticationException authenticationException)
            {
                // Authentication failures are caught before the general handler, so they get their
                // own handling path.
                await Utilities.HandleAuthenticationException(authenticationException);            
            }
            catch (Exception exception)
            {
                await Utilities.HandleException(exception);
            }

            // Reached after success and after either catch, so the loading state is always
            // cleared, including when the contact was null or the load failed.
            IsLoading = false;
        }
    }
}
