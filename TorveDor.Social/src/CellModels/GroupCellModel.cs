/*
 * A list-cell view model for one social group. It holds the group, the title and description taken
 * from it, the image and join/leave button visibility, and raises a property change only when a
 * value actually differs. The constructor wires the commands and shows a bundled default image,
 * then Rebuild fills the state from a non-null group and starts a small-image load. When the cell
 * appears, a full-size load runs until _bigImageLoaded is set, either by that load finishing or by
 * the small load reporting a large image. Join and leave taps set IsDoingAction, hide their button
 * and raise ActionTapped. A later Rebuild clears IsDoingAction and recomputes the buttons.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Helpers;
using TorveDor.Social.CellViews;
using TorveDor.Social.Constants;
using TorveDor.Social.Models;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Social.CellModels
{
    public class GroupCellModel : BaseCellModel<GroupCellView>
    {
        /// <summary>
        /// Resolved against this type's assembly; shown at construction and whenever either image
        /// load returns null.
        /// </summary>
        private const string DefaultGroupImage = "TorveDor.Social.Assets.default_group.png";

        /// <summary>
        /// Set when the full-size load callback runs, even if it returned null, or when a small
        /// load reports a large image; it keeps OnCellAppearing from loading again.
        /// </summary>
        private bool _bigImageLoaded;

        public GroupCellModel(SocialGroup group)
        {
            JoinCommand = new Command(HandleJoinCommand);
            LeaveCommand = new Command(HandleLeaveCommand);
            ItemTappedCommand = new Command(HandleItemTappedCommand);

            // Set before the null check, so a cell built with null still shows a placeholder;
            // Group then stays null and OnCellAppearing skips loading.
            ImageSource = ImageSource.FromResource(DefaultGroupImage, GetType());

            if (group == null)
            {
                return;
            }

            Rebuild(group);
        }

        /// <summary>
        /// Translated on every read rather than cached.
        /// </summary>
        public string JoinText => Translator.Translate("42676", "Join");
        public string LeaveText => Translator.Translate("42666", "Leave");

        public enum GroupAction
        {
            join,
            leave
        }

        public event EventHandler<GroupAction> ActionTapped;
        public event EventHandler<SocialGroup> ItemTapped;

        private string titleLabel;
        public string TitleLabel
        {
            get { return titleLabel; }
            set
            {
                // An ordinal match, including null to null, skips the notification; strings that
                // differ only in case still notify.
                if (string.Equals(titleLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                titleLabel = value;
                RaisePropertyChanged(() => TitleLabel);
            }
        }

        private string descriptionLabel;
        public string DescriptionLabel
        {
            get { return descriptionLabel; }
            set
            {
                if (string.Equals(descriptionLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                descriptionLabel = value;
                RaisePropertyChanged(() => DescriptionLabel);
            }
        }

        private ImageSource imageSource;
        public ImageSource ImageSource
        {
            get { return imageSource; }
            set
            {
                // Static object.Equals, so null on either side compares without throwing.
                if (Equals(imageSource, value))
                {
                    return;
                }

                imageSource = value;
                RaisePropertyChanged(() => ImageSource);
            }
        }

        #region JoinButton

        private bool joinButtonVisible;
        public bool JoinButtonVisible
        {
            get { return joinButtonVisible; }
            set
            {
                if (joinButtonVisible == value)
                {
                    return;
                }

                joinButtonVisible = value;
                RaisePropertyChanged(() => JoinButtonVisible);
            }
        }

        public ICommand JoinCommand { get; }

        private void HandleJoinCommand()
        {
            // The button is hidden before the event is raised; nothing here shows it again, only a
            // later Rebuild.
            IsDoingAction = true;

            JoinButtonVisible = false;

            ActionTapped?.Invoke(this, GroupAction.join);
        }

        #endregion

        #region LeaveButton

        private bool leaveButtonVisible;
        public bool LeaveButtonVisible
        {
            get { return leaveButtonVisible; }
            set
            {
                if (leaveButtonVisible == value)
                {
                    return;
                }

                leaveButtonVisible = value;
                RaisePropertyChanged(() => LeaveButtonVisible);
            }
        }

        public ICommand LeaveCommand { get; }

        private void HandleLeaveCommand()
        {
            IsDoingAction = true;

            LeaveButtonVisible = false;

            ActionTapped?.Invoke(this, GroupAction.leave);
        }

        #endregion

        #region ItemTappedCommand

        public ICommand ItemTappedCommand { get; }

        void HandleItemTappedCommand(object obj)
        {
            // Passes Group, which is null when the cell was constructed with null.
            ItemTapped?.Invoke(this, Group);
        }

        #endregion

        private SocialGroup group;
        public SocialGroup Group
        {
            get { return group; }
            set
            {
                if (Equals(group, value))
                {
                    return;
                }

                group = value;
                RaisePropertyChanged(() => Group);
            }
        }

        public System.IO.Stream JoinIcon
        {
            get
            {
                return SvgIconLoader.GetStream(GetType(), SocialIcons.JoinGroup);
            }
        }

        public System.IO.Stream LeaveIcon
        {
            get
            {
                return SvgIconLoader.GetStream(GetType(), SocialIcons.LeaveGroup);
            }
        }

        /// <summary>
        /// The group must not be null, since its members are read directly. Non-member gives Join
        /// only; member of a non-mandatory group gives Leave only; member of a mandatory group
        /// gives neither button.
        /// </summary>
        public void Rebuild(SocialGroup group)
        {
            // Cleared first so a rebuild after a join or leave ends the pending action state.
            IsDoingAction = false;

            Group = group;

            TitleLabel = group.Title;
            DescriptionLabel = group.FullDescription;

            JoinButtonVisible = !group.UserIsMember;
            LeaveButtonVisible = !group.IsMandatory && group.UserIsMember;

            LoadSmallImage(Group.ImageSource);
        }

        public override void OnCellAppearing()
        {
            base.OnCellAppearing();
            if (Group == null)
            {
                return;
            }
            // Retried on each appearance until _bigImageLoaded is set.
            LoadImage(Group.ImageSource);
        }

        private void LoadImage(string source)
        {
            if (!_bigImageLoaded)
            {
                // The flag is only set inside the callback, so appearing again before it returns
                // starts another load. The URL is source plus "/?fullsize=true", e.g. "abc"
                // becomes "abc/?fullsize=true".
                ImageLoader.LoadImage(source + "/?fullsize=true", (image, isLarge) =>
                {
                    _bigImageLoaded = true;

                    // The ImageSource assignment is marshalled onto the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (image != null)
                        {
                            ImageSource = image;
                        }
                        else
                        {
                            // A null result puts the default back, replacing any small image
                            // already shown.
                            ImageSource = ImageSource.FromResource(DefaultGroupImage, GetType());
                        }
                    });
                });
            }
        }

        private void LoadSmallImage(string source)
        {
            // Uses the same full-size URL as LoadImage; isLarge reports whether the returned image
            // is the large one.
            CoreImageLoader.LoadSmallImage(source + "/?fullsize=true", (image, isLarge) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (image != null)
                    {
                        ImageSource = image;
                        // Updated only on a non-null image, so a null result leaves the flag
                        // unchanged.
                        _bigImageLoaded = isLarge;
                    }
                    else
                    {
                        ImageSource = ImageSource.FromResource(DefaultGroupImage, GetType());
                    }
                });
            });
        }
    }
}
