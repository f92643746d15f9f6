/*
 * Turns a social group member into a bindable cell model for a member list. The constructor copies
 * the name and id, picks a translated role label, and starts an image load whose result arrives in
 * Image later. Each setter compares with the current value first and raises a property change only
 * on a real change, so bound views are not refreshed for identical assignments.
 */
namespace TorveDor.Social.CellModels
{
    using System;
    using CyveTix.App.Controls;
    using CyveTix.App.Helpers;
    using CyveTix.Synergy.Helpers;
    using TorveDor.Social.CellViews;
    using TorveDor.Social.Models;
    using Xamarin.Forms;

    public class GroupMemberCellModel : BaseCellModel<GroupMemberCellView>
    {
        private int resId;
        private string name;
        private string role;
        private ImageSource image;

        public int ResId
        {
            get => resId;

            set
            {
                if (resId == value)
                {
                    return;
                }

                resId = value;
                this.OnPropertyChanged();
            }

        }

        public string Name
        {
            get => name;

            set
            {
                // Ordinal comparison, so only an calvetro change in text raises a change notice.
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }

                name = value;
                this.OnPropertyChanged();
            }

        }

        public string Role
        {
            get => role;

            set
            {
                if (string.Equals(role, value, StringComparison.Ordinal))
                    return;

                role = value;
                this.OnPropertyChanged();
            }
        }

        public ImageSource Image
        {
            get => image;

            set
            {
                if (Equals(image, value))
                    return;

                image = value;
                this.OnPropertyChanged();
            }
        }

        public GroupMemberCellModel(SocialGroupMember member)
        {
            // assign data from the social group member
            Name = member.Name;
            ResId = member.ResId;

            // IsManager is checked first, so a member flagged as both manager and owner is shown
            // as manager. The plain member label applies only when neither flag is set.
            if (member.IsManager)
            {
                // manager
                Role = Translator.Translate("42685","ChatRoom Manager");
            }
            else if (member.IsOwner)
            {
                // owner
                Role = Translator.Translate("398", "Owner");
            }
            else
            {
                // member
                Role = Translator.Translate("6282", "Member");
            }

            // load the image
            LoadImage(member.ResId);
        }

        /// <summary>
        /// This is fire-and-forget: the constructor returns before the image arrives, and Image
        /// stays null until the awaited load completes, when the setter notifies the view.
        /// </summary>
        private async void LoadImage(int resId)
        {
            Image = await ImageLoader.LoadEmployeeImageAsync(resId);
        }
    }
}
