/*
 * Turns one contact list entry into a cell model for a contact row. The constructor copies the
 * entry's name, job description, account name and id, and derives two visibility flags from it. It
 * then starts loading the contact's image without waiting. Every settable property raises a change
 * notification only when its value actually changes. The two icon properties instead fetch an SVG
 * stream each time they are read.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Helpers;
using TorveDor.Account.Cells.CellViews;
using TorveDor.Account.Constants;
using TorveDor.Account.Models.Contacts;
using System;
using System.IO;
using Xamarin.Forms;
using CyveTix.App.Constants;
using Xamarin.Essentials;

namespace TorveDor.Account.Cells.CellModels
{
    public class ContactPersonCellModel : BaseCellModel<ContactPersonCellView>
    {
        private Guid? _Id;
        private string _Name;
        private string _AccountName;
        private string _JobTitle;
        private bool _MainContactVisible;
        private bool _PersonLinkVisible;
        private ImageSource _ContactImage;

        public Guid? Id
        {
            get => _Id;
            set
            {
                // Nullable Guid equality treats two nulls as equal, so setting null on a fresh
                // model raises nothing.
                if (Id == value)
                    return;

                _Id = value;

                OnPropertyChanged(nameof(Id));
            }
        }
        public string Name
        {
            get => _Name;
            set
            {
                // Ordinal comparison is case-sensitive, so changing only the letter case still
                // notifies, while null to null does not.
                if (string.Equals(_Name, value, StringComparison.Ordinal))
                    return;

                _Name = value;

                OnPropertyChanged(nameof(Name));
            }
        }
        public string AccountName
        {
            get => _AccountName;
            set
            {
                if (string.Equals(_AccountName, value, StringComparison.Ordinal))
                    return;

                _AccountName = value;

                OnPropertyChanged(nameof(AccountName));
            }
        }
        public string JobTitle
        {
            get => _JobTitle;
            set
            {
                if (string.Equals(_JobTitle, value, StringComparison.Ordinal))
                    return;

                _JobTitle = value;

                OnPropertyChanged(nameof(JobTitle));
            }
        }

        public Stream AccountIcon
        {
            // No backing field and no change notification, so the loader runs again on every read
            // of this getter.
            get => SvgIconLoader.GetStream(GetType(), AccountIcons.Account);
        }

        public Stream MainContactIcon
        {
            get => SvgIconLoader.GetStream(CoreIcons.Star);
        }

        public bool MainContactVisible
        {
            get => _MainContactVisible;
            set
            {
                if (_MainContactVisible == value)
                    return;

                _MainContactVisible = value;

                OnPropertyChanged(nameof(MainContactVisible));
            }
        }
        public bool PersonLinkVisible
        {
            get => _PersonLinkVisible;
            set
            {
                if (_PersonLinkVisible == value)
                    return;

                _PersonLinkVisible = value;

                OnPropertyChanged(nameof(PersonLinkVisible));
            }
        }
        public ImageSource ContactImage
        {
            get { return _ContactImage; }
            set
            {
                // The static object.Equals accepts null on either side, so clearing an already
                // empty image is a no-op.
                if (Equals(_ContactImage, value))
                    return;

                _ContactImage = value;

                OnPropertyChanged(nameof(ContactImage));
            }
        }

        public ContactPersonCellModel(ContactListItem contact)
        {
            Name = contact.FullName;
            JobTitle = contact.JobDescription;
            AccountName = contact.AccountName;
            Id = contact.Id;

            // A PersonId that is null, empty or only whitespace such as "  " hides the person
            // link.
            PersonLinkVisible = !string.IsNullOrWhiteSpace(contact.PersonId);
            MainContactVisible = contact.IsMain;

            // Not awaited, so the constructor returns before the image exists and ContactImage
            // stays null until the load completes.
            LoadImage(contact);
        }

        private async void LoadImage(ContactListItem item)
        {
            // Assigning through the property raises the ContactImage notification, which lets a
            // view already bound to this model show the image when it arrives.
            ContactImage = await ImageLoader.LoadContactImageAsync(item.Id);
        }
    }
}
