using System;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.Helpers;
using TorveDor.Account.Cells.CellViews;
using TorveDor.Account.Constants;
using TorveDor.Account.Helpers.Enums;
using TorveDor.Account.Models.Accounts;
using Xamarin.Forms;

namespace TorveDor.Account.Cells.CellModels
{
    /// <summary>
    /// One line of contact information on a card (phone, e-mail, web address, social link or a
    /// link to an account or contact). Tapping calls, mails or browses to the value; account and
    /// contact links are handed to CellTapped.
    /// </summary>
    public class CardInfoCellModel : BaseCellModel<CardInfoCellView>
    {
        private readonly string _analyticsScreenName;
        private readonly string _url;

        public CardInfoCellModel(string caption, string value, Stream icon, ContactCellAction action, string analyticsScreenName)
        {
            Caption = caption;
            Value = value;
            Icon = icon;
            Action = action;
            _analyticsScreenName = analyticsScreenName;
            _url = value;
            TapCommand = new Command(HandleTapCommand);
        }

        /// <summary>
        /// A social link opens the type's URL when the reference has one, else the link itself.
        /// </summary>
        public CardInfoCellModel(ExternalReference externalReference, string analyticsScreenName)
            : this(externalReference.SocialMediaTypeDescription, externalReference.Link, SvgIconLoader.GetStream(CoreIcons.Website), ContactCellAction.BrowseWebsite, analyticsScreenName)
        {
            _url = string.IsNullOrEmpty(externalReference.SocialMediaTypeURL) ? externalReference.Link : externalReference.SocialMediaTypeURL;
        }

        /// <summary>
        /// A link with a contact opens that contact's card, otherwise the account's card.
        /// </summary>
        public CardInfoCellModel(PersonLink personLink, string analyticsScreenName)
            : this(personLink.AccountName,
                   personLink.ContactId.HasValue ? personLink.ContactJobDescription : personLink.AccountTypeDescription,
                   SvgIconLoader.GetStream(typeof(AccountIcons), personLink.ContactId.HasValue ? AccountIcons.ContactPerson : AccountIcons.Account),
                   personLink.ContactId.HasValue ? ContactCellAction.ContactCard : ContactCellAction.AccountCard,
                   analyticsScreenName)
        {
            Id = personLink.ContactId ?? personLink.AccountId ?? Guid.Empty;
        }

        public string Caption { get; }
        public string Value { get; }
        public Stream Icon { get; }
        public ContactCellAction Action { get; }
        public Guid Id { get; }

        public Action<CardInfoCellModel> CellTapped { get; set; }

        public ICommand TapCommand { get; }

        private async void HandleTapCommand()
        {
            AnalyticsCore.SendEvent(_analyticsScreenName, Action + "Tapped");
            try
            {
                switch (Action)
                {
                    case ContactCellAction.Call:
                        Messaging.DoPhoneCall(Value);
                        break;
                    case ContactCellAction.Email:
                        Utilities.GetSelectedMailClient()?.SendEmail(Value);
                        break;
                    case ContactCellAction.BrowseWebsite:
                        await Messaging.OpenWebsiteAsync(_url);
                        break;
                    case ContactCellAction.AccountCard:
                    case ContactCellAction.ContactCard:
                        CellTapped?.Invoke(this);
                        break;
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
        }
    }
}
