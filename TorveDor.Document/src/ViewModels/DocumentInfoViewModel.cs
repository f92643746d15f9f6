/*
 * Backs a popup that shows one document's details: its number, title and type, who created and
 * last modified it, an optional linked account and contact, and a chat action. The document comes
 * in through Parameter, and OnInitialized reads it once to fill the display strings and actor
 * cells and to set which related rows are visible. Parameter must therefore be set before
 * initialization runs. The tap commands built in the constructor log an analytics event under
 * AnalyticsScreenName and then navigate by an id taken from Parameter. Every setter here raises a
 * change notification only when the stored value actually differs.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Models.Chat;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels.Chat;
using TorveDor.Document.Controls.CellModels;
using TorveDor.Document.Models;
using Xamarin.Forms;

namespace TorveDor.Document.ViewModels
{
    public class DocumentInfoViewModel : BasePopupViewModel, IDocumentInfoViewModel
    {
        #region Fields & Properties
        private Models.Document document;
        /// <summary>
        /// Setting a new document also raises a change for ChatCommand, so bound views fetch that
        /// command again. Assigning the same document, as judged by object.Equals, raises nothing.
        /// </summary>
        public Models.Document Parameter
        {
            get
            {
                return document;
            }

            set
            {
                if (Equals(document, value))
                    return; 

                document = value;
                RaisePropertyChanged(nameof(ChatCommand));
                RaisePropertyChanged(nameof(Parameter));
            }
        }
        private DocumentActorCellModel creatorCell;
        public DocumentActorCellModel CreatorCell
        {
            get => creatorCell;
            set
            {
                if (Equals(creatorCell, value))
                    return; 

                creatorCell = value;
                RaisePropertyChanged(nameof(CreatorCell));
            }
        }

        private DocumentActorCellModel modifierCell;
        public DocumentActorCellModel ModifierCell
        {
            get => modifierCell;
            set
            {
                if (Equals(modifierCell, value))
                    return; 

                modifierCell = value;
                RaisePropertyChanged(nameof(ModifierCell));
            }
        }

        private DocumentActorCellModel accountCell;
        public DocumentActorCellModel AccountCell
        {
            get => accountCell;
            set
            {
                if (Equals(accountCell, value))
                    return; 

                accountCell = value;
                RaisePropertyChanged(nameof(AccountCell));
            }
        }

        private DocumentActorCellModel contactCell;
        public DocumentActorCellModel ContactCell
        {
            get => contactCell;
            set
            {
                if (Equals(contactCell, value))
                    return; 

                contactCell = value;
                RaisePropertyChanged(nameof(ContactCell));
            }
        }

        /// <summary>
        /// Set only by OnInitialized, which turns it on when the document has an account.
        /// </summary>
        private bool isAccountVisible;
        public bool AccountVisible
        {
            get => isAccountVisible;
            set
            {
                if (isAccountVisible == value)
                    return; 

                isAccountVisible = value;
                RaisePropertyChanged(nameof(AccountVisible));
            }
        }

        private bool isContactVisible;
        public bool ContactVisible
        {
            get => isContactVisible;
            set
            {
                if (isContactVisible == value)
                    return; 

                isContactVisible = value;
                RaisePropertyChanged(nameof(ContactVisible));
            }
        }

        /// <summary>
        /// True when at least one of the account or contact rows is shown.
        /// </summary>
        private bool isRelatedVisible;
        public bool RelatedVisible
        {
            get => isRelatedVisible;
            set
            {
                if (isRelatedVisible == value)
                    return; 

                isRelatedVisible = value;
                RaisePropertyChanged(nameof(RelatedVisible));
            }
        }

        /// <summary>
        /// True only when both the account and contact rows are shown, so a divider sits between
        /// them.
        /// </summary>
        private bool isRelatedSeparatorVisible;
        public bool RelatedSeparatorVisible
        {
            get => isRelatedSeparatorVisible;
            set
            {
                if (isRelatedSeparatorVisible == value)
                    return; 

                isRelatedSeparatorVisible = value;
                RaisePropertyChanged(nameof(RelatedSeparatorVisible));
            }
        }

        /// <summary>
        /// Each caption is recomputed through Translator on every read, not cached.
        /// DocumentTitleCaption goes through TranslateToDo with only the text.
        /// </summary>
        public string DocumentIdCaption => Translator.Translate("29273", "Document Id");

        public string DocumentTitleCaption => Translator.TranslateToDo("Title");

        public string DocumentTypeCaption => Translator.Translate("3801", "Type");

        public string RelatedCaption => Translator.Translate("10139", "Related");

        public string ActionsCaption => Translator.Translate("5794", "Actions");

        public string InfoCaption => Translator.Translate("4637", "Info");

        private string documentId;
        public string DocumentId
        {
            get => documentId;
            set
            {
                // An ordinal comparison means only an calvetro match, including two nulls, skips the
                // change notification.
                if (string.Equals(documentId, value, StringComparison.Ordinal))
                    return; 

                documentId = value;
                RaisePropertyChanged(nameof(DocumentId));
            }
        }

        private string documentTitle;
        public string DocumentTitle
        {
            get => documentTitle;
            set
            {
                if (string.Equals(documentTitle, value, StringComparison.Ordinal))
                    return; 

                documentTitle = value;
                RaisePropertyChanged(nameof(DocumentTitle));
            }
        }

        private string documentType;
        public string DocumentType
        {
            get => documentType;
            set
            {
                if (string.Equals(documentType, value, StringComparison.Ordinal))
                    return; 

                documentType = value;
                RaisePropertyChanged(nameof(DocumentType));
            }
        }

        private readonly INavigationService _navigationService;
        private readonly IApplicationInfo _applicationInfo;

        /// <summary>
        /// Calls SvgIconLoader.GetStream on every read of the property.
        /// </summary>
        public Stream ChatIcon => SvgIconLoader.GetStream(CoreIcons.AddChat);
        public string ChatLabel => Translator.Translate("43792", "Chat");

        /// <summary>
        /// Read straight from the application info on each access. No change notification is ever
        /// raised for it in this class.
        /// </summary>
        public bool IsChatAvailable => _applicationInfo.AllowChat;

        private ICommand creatorCommand;
        public ICommand CreatorCommand
        {
            get => creatorCommand;
            set
            {
                if (Equals(creatorCommand, value))
                    return; 

                creatorCommand = value;
                RaisePropertyChanged(nameof(CreatorCommand));
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Logs "CreatorTapped" before navigating to the Resource entity with CreatorId. Parameter
        /// must already be set, because it is read without a null check.
        /// </summary>
        private void HandleCreatorCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "CreatorTapped");
            _navigationService.NavigateToEntity(NavigationCore.Entity.Resource, Parameter.CreatorId);
        }

        private ICommand modifierCommand;
        public ICommand ModifierCommand
        {
            get => modifierCommand;
            set
            {
                if (Equals(modifierCommand, value))
                    return; 

                modifierCommand = value;
                RaisePropertyChanged(nameof(ModifierCommand));
            }
        }

        /// <summary>
        /// Works like the creator handler but navigates with ModifierId.
        /// </summary>
        private void HandleModifierCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ModifierTapped");
            _navigationService.NavigateToEntity(NavigationCore.Entity.Resource, Parameter.ModifierId);
        }

        private ICommand accountCommand;
        public ICommand AccountCommand
        {
            get => accountCommand;
            set
            {
                if (Equals(accountCommand, value))
                    return; 

                accountCommand = value;
                RaisePropertyChanged(nameof(AccountCommand));
            }
        }

        /// <summary>
        /// Navigates with AccountId, which can be null. The bound row is shown only when AccountId
        /// is not null, so a tap normally carries an id.
        /// </summary>
        private void HandleAccountCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AccountTapped");
            _navigationService.NavigateToEntity(NavigationCore.Entity.Account, Parameter.AccountId);
        }

        private ICommand contactCommand;
        public ICommand ContactCommand
        {
            get => contactCommand;
            set
            {
                if (Equals(contactCommand, value))
                    return; 

                contactCommand = value;
                RaisePropertyChanged(nameof(ContactCommand));
            }
        }

        /// <summary>
        /// The entity is named with the literal "ContactPerson" rather than a NavigationCore
        /// constant.
        /// </summary>
        private void HandleContactCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ContactTapped");
            _navigationService.NavigateToEntity("ContactPerson", Parameter.ContactId);
        }

        /// <summary>
        /// Builds a new Command on every read. This is why the Parameter setter raises a change
        /// notification for this property.
        /// </summary>
        public ICommand ChatCommand => new Command(HandleChatCommand);

        private void HandleChatCommand()
        {
            // With no document there is nothing to attach, so a tap does nothing.
            if (Parameter == null) return;
            
            // The attachment carries the document's Id in string form, for example Id 42 becomes
            // Key "42". The chat selection flyout receives that attachment.
            var attachment = new ChatAttachment(ChatAttachmentType.Document)
            {
                Key = Parameter.Id.ToString()
            };
            _navigationService.ShowFlyout<IChatSelectionViewModel>(attachment);
        }
        #endregion

        #region Constructor & Initialize
        /// <summary>
        /// The commands are assigned through their setters, so each one raises its change
        /// notification. Every handler sends its analytics events under the screen name set below.
        /// </summary>
        public DocumentInfoViewModel(INavigationService navigationService, IApplicationInfo applicationInfo)
        {
            _navigationService = navigationService;
            _applicationInfo = applicationInfo;

            CreatorCommand = new Command(HandleCreatorCommand);
            ModifierCommand = new Command(HandleModifierCommand);
            AccountCommand = new Command(HandleAccountCommand);
            ContactCommand = new Command(HandleContactCommand);
            
            AnalyticsScreenName = "DocumentCardInfo";
        }

        /// <summary>
        /// Everything displayed comes from the already supplied Parameter. IsLoading is cleared at
        /// once, and no fetch happens here.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            IsLoading = false;

            // DocumentNumber is formatted as text by NumberHelper.EntityNumberFromInt, and that
            // output is not shown here.
            DocumentId = NumberHelper.EntityNumberFromInt(Parameter.DocumentNumber);
            DocumentTitle = Parameter.Subject;
            DocumentType = Parameter.TypeName;

            // The label is the translated prefix, a space, then DateHelper's formatted date, for
            // example "created on " followed by the creation date. The cell also holds the
            // Resource entity and id used for its navigation.
            CreatorCell = new DocumentActorCellModel(Translator.Translate("17864", "created on") + " " + DateHelper.DateTimeFromDate(Parameter.CreatedDate), Parameter.CreatorName, NavigationCore.Entity.Resource, Parameter.CreatorId);
            ModifierCell = new DocumentActorCellModel(Translator.Translate("31394", "last modified") + " " + DateHelper.DateTimeFromDate(Parameter.ModifiedDate), Parameter.ModifierName, NavigationCore.Entity.Resource, Parameter.ModifierId);
            
            // Both flags are reset first so that a second initialization with a document lacking
            // links hides those rows. The old ContactCell and AccountCell objects stay assigned;
            // they are only hidden.
            ContactVisible = AccountVisible = false;

            // A cell is built only when the link exists. Without one, ContactCell keeps whatever
            // it held before, or null.
            if(Parameter.ContactId != null)
            {
                ContactVisible = true;
                ContactCell = new DocumentActorCellModel(Translator.Translate("291", "contact"), Parameter.ContactName, "Contact", Parameter.ContactId);
            }

            // Same pattern as the contact row, using the Account navigation entity.
            if (Parameter.AccountId != null)
            {
                AccountVisible = true;
                AccountCell = new DocumentActorCellModel(Translator.Translate("8", "account"), Parameter.AccountName, NavigationCore.Entity.Account, Parameter.AccountId);
            }

            // With an account only, RelatedVisible is true and RelatedSeparatorVisible is false.
            // With both links, both are true. With neither link, both are false.
            RelatedVisible = AccountVisible || ContactVisible;
            RelatedSeparatorVisible = AccountVisible && ContactVisible;
        }
        #endregion
    }
}
