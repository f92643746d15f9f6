/*
 * Builds a banner in code with a bold message, an optional subtitle and a close button, and
 * reports its end through Dismissed. Three paths lead there: the close button, a tap on the
 * banner, which also opens the notification's target, and the timer. The _dismissed flag makes the
 * event fire only once, whichever of these comes first.
 */
using System;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.Views
{
    /// <summary>
    /// The banner shown over the current page when a notification arrives. A tap opens what the
    /// notification is about; it closes by itself after the timeout unless told not to.
    /// </summary>
    public class NotificationBar : ContentView
    {
        private bool _dismissed;

        /// <summary>
        /// Raised once; true when the user closed or tapped the banner.
        /// </summary>
        public event EventHandler<bool> Dismissed;

        /// <summary>
        /// timeOutInSeconds is used only when noAutoClose is false.
        /// </summary>
        public NotificationBar(string message, string subTitle, string type, string linkedId, int identifier, bool noAutoClose, int timeOutInSeconds)
        {
            Message = message;
            SubTitle = subTitle;
            Type = type;
            LinkedId = linkedId;
            Identifier = identifier;
            VerticalOptions = LayoutOptions.Start;

            // The close button's own command dismisses the banner without opening the target.
            var closeButton = new ClickableContainer
            {
                WidthRequest = 48,
                HorizontalOptions = LayoutOptions.End,
                Command = new Command(() => Dismiss(true)),
                Children = { new CalvetroSvgIcon { IconStream = SvgIconLoader.GetStream(CoreIcons.Cancel), Size = 18, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center } }
            };
            var texts = new StackLayout
            {
                Spacing = 2,
                Margin = new Thickness(16, 8),
                Children =
                {
                    new Label { Text = message, FontAttributes = FontAttributes.Bold },
                    new Label { Text = subTitle, IsVisible = !string.IsNullOrEmpty(subTitle) }
                }
            };
            var bar = new ClickableContainer { Command = new Command(Open), Children = { texts, closeButton } };
            // Bound as a dynamic resource, so the banner follows a theme change while it is shown.
            bar.SetDynamicResource(BackgroundColorProperty, "PageBackground");
            Content = bar;

            if (!noAutoClose)
            {
                // The callback returns false, so the timer fires only once; if the user has
                // already closed the banner, this Dismiss call does nothing.
                Device.StartTimer(TimeSpan.FromSeconds(timeOutInSeconds), () =>
                {
                    Dismiss(false);
                    return false;
                });
            }
        }

        public string Message { get; }

        public string SubTitle { get; }

        public string Type { get; }

        public string LinkedId { get; }

        public int Identifier { get; }

        private void Open()
        {
            // Dismisses the banner before navigating by the notification's Identifier, so
            // Dismissed is raised with true first.
            Dismiss(true);
            NotificationService.NavigateFromUnreadNotification(Identifier);
        }

        public void Dismiss(bool dismissedByUser)
        {
            // Later calls, such as the timer firing after a tap, return here without raising the
            // event again.
            if (_dismissed)
            {
                return;
            }

            _dismissed = true;
            Dismissed?.Invoke(this, dismissedByUser);
        }
    }
}
