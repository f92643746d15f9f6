/*
 * Copies an account list item's text fields into a list row once, in the constructor. The account
 * picture is the only value that changes later. OnCellAppearing fetches it by account id the first
 * time the row appears, and the AccountImage setter then notifies the bound view.
 */
using System;
using System.IO;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Account.Cells.CellViews;
using TorveDor.Account.Constants;
using TorveDor.Account.Models.Accounts;
using Xamarin.Forms;

namespace TorveDor.Account.Cells.CellModels
{
    /// <summary>
    /// Row of an account list; the account's picture is loaded when the row first appears.
    /// </summary>
    public class AccountListCellModel : BaseCellModel<AccountListCellModelView>
    {
        private ImageSource _accountImage;
        /// <summary>
        /// Set before the await, so a row that appears again while the load is still running does
        /// not start a second load. It is never reset, so a load that fails or returns nothing is
        /// not retried for this row.
        /// </summary>
        private bool _imageRequested;

        public AccountListCellModel(AccountListItem item)
        {
            Item = item;
            Id = item.Id;
            AccountName = item.AccountName;
            CustomerTypeDescription = item.CustomerTypeDescription;
            // The city, followed by the state where the server sends one.
            Address = string.IsNullOrWhiteSpace(item.MailingStateDescription) ? item.City : $"{item.City}, {item.MailingStateDescription}";
            // Null and Guid.Empty both hide the person link; only a real person id shows it.
            PersonLinkVisible = item.PersonId.HasValue && item.PersonId.Value != Guid.Empty;
        }

        public AccountListItem Item { get; }
        public Guid Id { get; }
        public string AccountName { get; }
        public string CustomerTypeDescription { get; }
        public string Address { get; }
        public bool PersonLinkVisible { get; }

        public Stream AccountIcon => SvgIconLoader.GetStream(GetType(), AccountIcons.Account);

        public ImageSource AccountImage
        {
            get => _accountImage;
            set
            {
                // Setting the same image again raises no change notification.
                if (Equals(_accountImage, value))
                    return;

                _accountImage = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(AccountImage)));
            }
        }

        public override async void OnCellAppearing()
        {
            base.OnCellAppearing();

            if (_imageRequested)
                return;

            _imageRequested = true;
            // The image arrives after the await, and the setter pushes it to the view.
            AccountImage = await ImageLoader.LoadAccountImageAsync(Id);
        }
    }
}
