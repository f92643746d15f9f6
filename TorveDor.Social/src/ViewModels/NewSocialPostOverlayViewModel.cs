using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Social.Constants;
using TorveDor.Social.Views;
using PropertyChanged;
using Xamarin.Forms;

namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// New social post overlay view model.
    /// </summary>
    [SuppressMessage("Critical Code Smell", "S1450:Private fields only used as local variables in methods should become local variables", Justification = "For fody.")]
    [ExcludeFromCodeCoverage]
    [AddINotifyPropertyChangedInterface]
    public class NewSocialPostOverlayViewModel : BaseUserControl<NewSocialPostOverlayView>
    {
        /// <summary>
        /// Event for when a option is tapped.
        /// </summary>
        public event EventHandler<NewSocialPostType> ActionTapped;

        #region POST COMMAND
        /// <summary>
        /// The post command.
        /// </summary>
        private ICommand postCommand;

        /// <summary>
        /// Gets the post command.
        /// </summary>
        /// <value>The post command.</value>
        public ICommand PostCommand
        {
            get => postCommand;
            private set
            {
                // Skips the change notification when the same command instance is assigned again,
                // so bindings are only told about a real change.
                if (Equals(postCommand, value))
                {
                    return;
                }

                postCommand = value;
                RaisePropertyChanged(nameof(PostCommand));
            }
        }

        /// <summary>
        /// Handles the post command.
        /// </summary>
        private void HandlePostCommand() => ActionTapped?.Invoke(this, NewSocialPostType.Post);

        #endregion

        #region Entity COMMAND

        /// <summary>
        /// The Entity command.
        /// </summary>
        private ICommand entityCommand;

        /// <summary>
        /// Gets the Entity command.
        /// </summary>
        /// <value>The Entity command.</value>
        public ICommand EntityCommand
        {
            get => entityCommand;
            private set
            {
                // Same rule as the post command: no notification when the instance is unchanged.
                if (Equals(entityCommand, value))
                {
                    return;
                }

                entityCommand = value;
                RaisePropertyChanged(nameof(EntityCommand));
            }
        }

        /// <summary>
        /// Handles the entity command.
        /// </summary>
        private void HandleEntityCommand() => ActionTapped?.Invoke(this, NewSocialPostType.Entity);

        #endregion

        #region PHOTO COMMAND
        /// <summary>
        /// The photo command.
        /// </summary>
        private ICommand photoCommand;

        /// <summary>
        /// Gets the photo command.
        /// </summary>
        /// <value>The photo command.</value>
        public ICommand PhotoCommand
        {
            get => photoCommand;
            private set
            {
                // Same rule as the post command: no notification when the instance is unchanged.
                if (Equals(photoCommand, value))
                {
                    return;
                }

                photoCommand = value;
                RaisePropertyChanged(nameof(PhotoCommand));
            }
        }

        /// <summary>
        /// Handles the photo command.
        /// </summary>
        private void HandlePhotoCommand() => ActionTapped?.Invoke(this, NewSocialPostType.Photo);
        #endregion

        #region CANCEL COMMAND
        /// <summary>
        /// The cancel command.
        /// </summary>
        private ICommand cancelCommand;

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public ICommand CancelCommand
        {
            get => cancelCommand;
            private set
            {
                // Same rule as the post command: no notification when the instance is unchanged.
                if (Equals(cancelCommand, value))
                {
                    return;
                }

                cancelCommand = value;
                RaisePropertyChanged(nameof(CancelCommand));
            }
        }

        /// <summary>
        /// Handles the cancel command.
        /// </summary>
        private void HandleCancelCommand() => ActionTapped?.Invoke(this, NewSocialPostType.Cancel);
        #endregion

        /// <summary>
        /// Gets the post label.
        /// </summary>
        /// <value>The post label.</value>
        public string PostLabel => Translator.TranslateToDo("Write");

        /// <summary>
        /// Gets the photo label.
        /// </summary>
        /// <value>The photo label.</value>
        public string PhotoLabel => Translator.Translate("9863", "Picture");

        /// <summary>
        /// Gets the entity label.
        /// </summary>
        /// <value>The entity label.</value>
        public string EntityLabel => Translator.Translate("42684", "Synergy Link");

        /// <summary>
        /// Gets the comment icon.
        /// </summary>
        /// <value>The comment icon.</value>
        public Stream CommentIcon => SvgIconLoader.GetStream(GetType(), SocialIcons.Post);

        /// <summary>
        /// Gets the camera icon.
        /// </summary>
        /// <value>The camera icon.</value>
        public Stream CameraIcon => SvgIconLoader.GetStream(CoreIcons.Camera);

        /// <summary>
        /// Gets the link icon.
        /// </summary>
        /// <value>The link icon.</value>
        public Stream LinkIcon => SvgIconLoader.GetStream(CoreIcons.Link);

        /// <summary>
        /// The type of action in the overlay.
        /// </summary>
        public enum NewSocialPostType
        {
            /// <summary>
            /// The post option.
            /// </summary>
            Post,

            /// <summary>
            /// The entity option.
            /// </summary>
            Entity,

            /// <summary>
            /// The photo option.
            /// </summary>
            Photo,

            /// <summary>
            /// The cancel option.
            /// </summary>
            Cancel
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NewSocialPostOverlayViewModel"/> class.
        /// </summary>
        public NewSocialPostOverlayViewModel()
        {
            // Commands are created once here. Each handler only raises ActionTapped with its
            // option, so the subscriber decides what the choice does. With no subscriber, a tap
            // does nothing.
            PostCommand = new Command(HandlePostCommand);
            EntityCommand = new Command(HandleEntityCommand);
            PhotoCommand = new Command(HandlePhotoCommand);
            CancelCommand = new Command(HandleCancelCommand);
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        public async void Show()
        {
            // If View is not a NewSocialPostOverlayView, both lookups yield null.
            var container = (View as NewSocialPostOverlayView)?.GetOverlay();
            var modal = (View as NewSocialPostOverlayView)?.GetPopup();

            // Zero-length scale and fade first put the popup and overlay in a hidden state, so
            // every showing animates from the same starting point.
            await modal?.ScaleTo(0, 0);
            await container?.FadeTo(0, 0);

            // These are not awaited, so the 100 ms scale-in and the 200 ms fade-in run together.
            // Because Show is async void, callers cannot await it.
            modal?.ScaleTo(1, 100, Easing.Linear);
            container?.FadeTo(1, 200, Easing.Linear);
        }

        /// <summary>
        /// Hides the dialog.
        /// </summary>
        /// <returns>The dialog.</returns>
        public async System.Threading.Tasks.Task Hide()
        {
            var container = (View as NewSocialPostOverlayView)?.GetOverlay();
            var modal = (View as NewSocialPostOverlayView)?.GetPopup();

            // The scale-out is not awaited and runs alongside the fade. Both last 300 ms, so
            // awaiting the fade lets the returned task finish when the popup is fully hidden.
            modal?.ScaleTo(0, 300, Easing.Linear);

            await container?.FadeTo(0, 300, Easing.Linear);
        }
    }
}
