/*
 * Runs a form for creating or editing a contact. The constructor builds the field, button and
 * command view models, and OnInitialized fills them according to Parameter.Sender, so Parameter
 * must be set before initialization for any of those branches to apply. An account is picked
 * through a pop-up account browser whose result handler writes _account and _accountType. On save,
 * BuildContact turns the field values into a Contact. For the AccountCard sender it goes back to
 * the caller's callback; otherwise it is stored through the repository, registered as opened,
 * announced with a "ContactsRefresh" message, and the page navigates back.
 */
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using TorveDor.Account.Models.Accounts;
using TorveDor.Account.Models.Contacts;
using TorveDor.Account.Repositories;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Account.ViewModels
{
    public class EditContactViewModel : BaseViewModel, IEditContactViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IContactRepository _repository;
        /// <summary>
        /// Set either by a pick in the account browser or by FillAccountFromParameter; while null,
        /// BuildContact leaves the contact's account fields as they already are.
        /// </summary>
        private AccountListItem _account;
        /// <summary>
        /// Customer type description of the account shown in AccountField, written on a browser
        /// pick, from the parameter, or from the contact being edited.
        /// </summary>
        private string _accountType;
        private TitleListItem _title;

        /// <summary>
        /// Starts at zero thickness and becomes a top margin of -30 once a non-null Title is set.
        /// </summary>
        private Thickness titleLabelPosition;
        public Thickness TitleLabelPosition
        {
            get => titleLabelPosition;
            set
            {
                // The equality guards in these setters skip PropertyChanged when the value is
                // unchanged, so bindings are not refreshed needlessly.
                if (titleLabelPosition == value)
                    return;

                titleLabelPosition = value;
                OnPropertyChanged();
            }
        }

        private Color titleLabelColor;
        public Color TitleLabelColor
        {
            get => titleLabelColor;
            set
            {
                if(titleLabelColor == value)
                    return;

                titleLabelColor = value;
                OnPropertyChanged();
            }
        }

        public ICommand CancelCommand { get; }

        private void HandleCancelCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "CancelTapped");
            // GoBack is not awaited here, so the command returns before navigation completes.
            _navigationService.GoBack();
        }

        private void AccountField_Tapped()
        {
            // Each tap resolves a fresh browser view model and attaches a new handler to it, so
            // handlers do not pile up on a shared instance. The `as` cast needs the container to
            // return an AccountBrowserViewModel for the subscription below to work.
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AccountTapped");

            var viewModel = IoC.Container.Resolve<IAccountBrowserViewModel>() as AccountBrowserViewModel;
            viewModel.ResultTapped += (sender, e) =>
            {
                // The picked item becomes the account used by BuildContact, its name is shown in
                // the field, and the popup is closed with true.
                _account = e;
                AccountField.UpdateTextValue(e.AccountName);
                _accountType = e.CustomerTypeDescription;
                ((AccountBrowserViewModel)sender).Close(true);
            };
            _navigationService.ShowPopUp<IAccountBrowserViewModel>(viewModel, null, true);
        }

        public ICommand SaveCommand { get; }

        /// <summary>
        /// In the AccountCard mode nothing is persisted: the contact goes to the caller's callback,
        /// and a null callback means it is simply dropped before navigating back. Every other mode
        /// saves through the repository.
        /// </summary>
        private async void HandleSaveCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveTapped");

            IsLoading = true;

            var contact = BuildContact();

            if (Parameter != null && Parameter.Sender == EditContactParameter.SendingViewmModel.AccountCard)
            {
                Parameter.Callback?.NewAccountCallback(contact);
                await _navigationService.GoBack();
            }
            else
            {
                try
                {
                    // The Id registered as opened comes from the contact returned by the
                    // repository, not from the local object, so a newly created contact gets its
                    // assigned Id.
                    var createdContact = await _repository?.SaveContact(contact);
                    _repository.RegisterContactOpened(createdContact.Id);

                    // Sent with this view model as sender so that subscribers to "ContactsRefresh"
                    // can reload their contact lists before this page is left.
                    MessagingCenter.Instance.Send(this, "ContactsRefresh");
                    await _navigationService.GoBack();
                }
                catch (Exception ex)
                {
                    // On failure GoBack is skipped, so the form stays open with the user's input
                    // intact.
                    await Utilities.HandleException(ex);
                }
                finally
                {
                    // Clears the loading state whether saving succeeded or threw.
                    IsLoading = false;
                }
            }
        }

        public string ContactLabel
        {
            get
            {
                // The translation is resolved on every read with the given fallback text rather
                // than cached.
                return Translator.Translate("8403", "Contact");
            }
        }

        public string TitleLabel
        {
            get
            {
                return Translator.Translate("1672", "Title");
            }
        }

        public TitleListItem Title
        {
            get
            {
                return _title;
            }
            set
            {
                // Setting null stores null but leaves TitleLabelPosition and TitleLabelColor in
                // their raised state; only a non-null title changes them.
                if (Equals(_title, value))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged();


                if (value != null)
                {
                    TitleLabelPosition = new Thickness(0, -30, 0, 0);
                    // The resource must exist in the application dictionary and be a Color, or the
                    // cast fails.
                    TitleLabelColor = (Color)Application.Current.Resources["NeutralSuperDark"];
                }
            }
        }

        private ObservableCollection<TitleListItem> titles;
        public ObservableCollection<TitleListItem> Titles
        {
            get => titles;
            set
            {
                if (Equals(titles, value))
                    return;

                titles = value;
                OnPropertyChanged();
            }
        }

        private IconLabelButtonViewModel cancelButton;
        public IconLabelButtonViewModel CancelButton
        {
            get => cancelButton;
            set
            {
                if (Equals(cancelButton, value))
                    return;

                cancelButton = value;
                OnPropertyChanged();
            }
        }

        private IconLabelButtonViewModel saveButton;
        public IconLabelButtonViewModel SaveButton
        {
            get => saveButton;
            set
            {
                if (Equals(saveButton, value))
                    return;

                saveButton = value;
                OnPropertyChanged();
            }
        }

        private EditableFieldViewModel firstNameField;
        public EditableFieldViewModel FirstNameField
        {
            get => firstNameField;
            set
            {
                if (Equals(firstNameField, value))
                    return;

                firstNameField = value;
                OnPropertyChanged();
            }
        }

        private EditableFieldViewModel middleNameField;

        public EditableFieldViewModel MiddleNameField
        {
            get => middleNameField;
            set
            {
                if (Equals(middleNameField, value))
                    return;

                middleNameField = value;
                OnPropertyChanged();
            }
        }

        private EditableFieldViewModel lastNameField;
        public EditableFieldViewModel LastNameField
        {
            get => lastNameField;
            set
            {
                if (Equals(lastNameField, value))
                    return;

                lastNameField = value;
                OnPropertyChanged();
            }
        }

        private EditableFieldViewModel jobTitleField;
        public EditableFieldViewModel JobTitleField
        {
            get => jobTitleField;
            set
            {
                if (Equals(jobTitleField, value))
                    return;

                jobTitleField = value;
                OnPropertyChanged();
            }
        }

        private EditableFieldViewModel phoneField;
        public EditableFieldViewModel PhoneField
        {
            get => phoneField;
            set
            {
                if (Equals(phoneField, value))
                    return;

                phoneField = value;
                OnPropertyChanged();
            }
        }

        private EditableFieldViewModel emailField;
        public EditableFieldViewModel EmailField
        {
            get => emailField;
            set
            {
                if (Equals(emailField, value))
                    return;

                emailField = value;
                OnPropertyChanged();
            }
        }

        private EditableFieldViewModel mobileField;
        public EditableFieldViewModel MobileField
        {
            get => mobileField;
            set
            {
                if (Equals(mobileField, value))
                    return;

                mobileField = value;
                OnPropertyChanged();
            }
        }


        private EditableFieldViewModel accountField;
        public EditableFieldViewModel AccountField
        {
            get => accountField;
            set
            {
                if (Equals(accountField, value))
                    return;

                accountField = value;
                OnPropertyChanged();
            }
        }

        private TitlebarViewModel titlebar;
        public TitlebarViewModel Titlebar
        {
            get => titlebar;
            set
            {
                if (Equals(titlebar, value))
                    return;

                titlebar = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Decides the form's mode; it is read by OnInitialized, HandleSaveCommand,
        /// FillAccountFromParameter and BuildContact.
        /// </summary>
        private EditContactParameter parameter;

        public EditContactParameter Parameter
        {
            get => parameter;
            set
            {
                if (Equals(parameter, value))
                {
                    return;
                }

                parameter = value;
                OnPropertyChanged();
            }
        }

        public EditContactViewModel(INavigationService navigationService, IContactRepository contactRepository)
        {
            _navigationService = navigationService;
            _repository = contactRepository;

            AnalyticsScreenName = "EditContactCard";

            SaveCommand = new Command(HandleSaveCommand);
            CancelCommand = new Command(HandleCancelCommand);

            // Both buttons are bound to the commands created above. Only SaveButton is placed in
            // the title bar here, while CancelButton is exposed as a property.
            SaveButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("24522", "Save"), false, false, false, false, false)
            {
                Command = SaveCommand
            };
            CancelButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Cancel), Translator.Translate("1021", "Cancel"), false, false, false, false, false)
            {
                Command = CancelCommand
            };

            IsNavigationBarVisible = false;

            // The title starts empty and is replaced in OnInitialized according to the mode.
            Titlebar = new TitlebarViewModel("", true);

            Titlebar.AddRightButton(SaveButton);

            FirstNameField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.Text, Translator.Translate("1673", "First Name"), "");

            MiddleNameField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.Text, Translator.Translate("30003", "Middle Name"), "")
            {
                ReturnType = ReturnType.Next
            };

            LastNameField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.Text, Translator.Translate("207", "Last Name"), "")
            {
                ReturnType = ReturnType.Next
            };

            JobTitleField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.Text, Translator.Translate("2541", "Job Description"), "");

            // Phone and Mobile use the numeric keyboard. Fields marked ReturnType.Next show a
            // next-style return key.
            PhoneField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.Text, Translator.Translate("22179", "Phone number"), "")
            {
                KeyboardType = Keyboard.Numeric,
                ReturnType = ReturnType.Next
            };

            EmailField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.Text, Translator.Translate("39343", "Email"), "")
            {
                KeyboardType = Keyboard.Email,
                ReturnType = ReturnType.Next
            };

            MobileField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.Text, Translator.Translate("24549", "Mobile"), "")
            {
                KeyboardType = Keyboard.Numeric
            };

            // A Browser field raises Tapped instead of taking typed text, which opens the account
            // picker. It is the only field marked mandatory.
            AccountField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.Browser, Translator.Translate("8", "Account"), "");

            AccountField.Tapped += AccountField_Tapped;
            AccountField.SetAsMandatory();

            // Initial label state before any title is chosen; the Title setter moves the label and
            // darkens it once a title is picked.
            TitleLabelPosition = new Thickness(0);
            TitleLabelColor = (Color)Application.Current.Resources["NeutralDark"];
        }

        /// <summary>
        /// Titles are loaded before any fields are filled, because FillFields matches the contact's
        /// title against this list. If loading throws, Titles stays null and the ?. in FillFields
        /// leaves Title null. A Sender value outside the three handled ones leaves the title bar
        /// text empty.
        /// </summary>
        protected async override void OnInitialized()
        {
            base.OnInitialized();

            try
            {
                Titles = new ObservableCollection<TitleListItem>(await _repository.GetTitles());
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            if(Parameter != null)
            {
                // Opened from an account card: the account is fixed, and Save becomes an OK
                // button, matching HandleSaveCommand handing the contact back instead of saving
                // it. Parameter.Contact may be null, in which case FillFields does nothing.
                if(Parameter.Sender == EditContactParameter.SendingViewmModel.AccountCard)
                {
                    Titlebar.Title = Translator.Translate("25204", "New Contact");

                    FillAccountFromParameter();
                    AccountField.SetReadOnly(true);

                    FillFields(Parameter.Contact);

                    if (SaveButton != null)
                    {
                        SaveButton.Icon = SvgIconLoader.GetStream(CoreIcons.OK);
                        SaveButton.Label = Translator.Translate("9830", "OK");
                    }

                    if (CancelButton != null)
                    {
                        CancelButton.Icon = SvgIconLoader.GetStream(CoreIcons.ArrowLeft);
                    }
                }
                else if(Parameter.Sender == EditContactParameter.SendingViewmModel.Monitor)
                {
                    // New contact for a given account: the account is prefilled and locked, and
                    // the other fields start empty.
                    Titlebar.Title = Translator.Translate("25204", "New Contact");

                    FillAccountFromParameter();
                    AccountField.SetReadOnly(true);
                }
                else if(Parameter.Sender == EditContactParameter.SendingViewmModel.ContactCard)
                {
                    Titlebar.Title = Translator.Translate("40535", "Edit Contact");

                    // Editing an existing contact. FillFields does not set _account, so
                    // BuildContact keeps the account data already on Parameter.Contact.
                    FillFields(Parameter.Contact);
                    AccountField.SetReadOnly(true);
                }
            }
            else
            {
                // No parameter means a plain new contact, so the user must pick the account.
                Titlebar.Title = Translator.Translate("25204", "New Contact");
                AccountField.SetReadOnly(false);
            }

            IsLoading = false;
        }

		/// <summary>
		/// Cancelling the loading state also cancels pending repository work, so an interrupted
		/// load or save is stopped as well.
		/// </summary>
		public override void OnLoadingCancelled()
		{
			base.OnLoadingCancelled();
			_repository.Cancel();
		}

		private void FillAccountFromParameter()
        {
            // _account is built only when an Id is present. For example, with AccountId null and
            // AccountName "X", the field shows "X" but _account stays null, so BuildContact sets
            // no account fields from it.
            if (Parameter.AccountId.HasValue)
            {
                _account = new AccountListItem
                {
                    AccountName = Parameter.AccountName,
                    Id = Parameter.AccountId.Value
                };
            }

            AccountField.UpdateTextValue(Parameter.AccountName);
            _accountType = Parameter.AccountTypeDescription;
        }

        /// <summary>
        /// A null contact leaves every field empty. When no title has a matching TitleCode,
        /// FirstOrDefault yields null and the title label keeps its initial state.
        /// </summary>
        private void FillFields(Contact contact)
        {
            if (contact == null)
                return;

            Title = Titles?.FirstOrDefault(x => x.TitleCode.Equals(contact.Title));
            FirstNameField.UpdateTextValue(contact.FirstName);
            MiddleNameField.UpdateTextValue(contact.MiddleName);
            LastNameField.UpdateTextValue(contact.LastName);
            JobTitleField.UpdateTextValue(contact.JobDescription);
            EmailField.UpdateTextValue(contact.EmailAddress);
            PhoneField.UpdateTextValue(contact.PhoneNumber);
            MobileField.UpdateTextValue(contact.MobileNumber);

            // Any loaded contact locks the account field, whatever the mode, so the account shown
            // cannot be changed here.
            AccountField.SetReadOnly(true);
            AccountField.UpdateTextValue(contact.AccountName);
            _accountType = contact.AccountTypeDescription;
        }

        private Contact BuildContact()
        {
            var contact = new Contact();

            if (Parameter != null)
            {
                if(Parameter.Contact != null)
                {
                    // Parameter.Contact is reused and changed in place, so the caller's object
                    // receives these edits even if the later save fails.
                    contact = Parameter.Contact;
                }
            }

            contact.FirstName = FirstNameField.TextValue;
            contact.MiddleName = MiddleNameField.TextValue;
            contact.LastName = LastNameField.TextValue;
            contact.JobDescription = JobTitleField.TextValue;
            contact.EmailAddress = EmailField.TextValue;
            contact.PhoneNumber = PhoneField.TextValue;
            contact.MobileNumber = MobileField.TextValue;
            
            // Title fields are only written when a title is selected, so an edited contact without
            // a selection keeps its previous title.
            if (Title != null)
            {
                contact.Title = Title.TitleCode;
                contact.TitleDescription = Title.Description;
            }

            // Account fields are only written when an account was picked or supplied with an Id;
            // otherwise a reused contact keeps its own account data.
            if (_account != null)
            {
                contact.AccountId = _account.Id;
                contact.AccountName = _account.AccountName;
                contact.AccountType = _account.CustomerType;
                contact.AccountTypeDescription = _account.CustomerTypeDescription;
            }


            return contact;
        }
    }
}
