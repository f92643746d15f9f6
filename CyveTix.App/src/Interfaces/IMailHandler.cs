/*
 * Declares small result types for switching and entity lookups, plus a mail client handler that
 * always reports itself as the default. The handler forwards its send check and sending to
 * Messaging, supplying only the address.
 */
using CyveTix.App.Helpers;
using CyveTix.App.Models.Chat;

namespace CyveTix.App.Interfaces
{
    public class SwitchResult
    {
        public string ErrorMessage { get; set; }

        public bool Allow { get; set; }
    }

    public class EntityResult
    {
        public string Identifier { get; set; }

        public ChatAttachmentType Type { get; set; }
    }

    /// <summary>
    /// Default mail client handler.
    /// </summary>
    public class DefaultMailClientHandler : IMailClientHandler
    {
        public string Caption => "Default";

        /// <summary>
        /// The getter always returns true and the setter discards any value.
        /// </summary>
        bool IMailClientHandler.IsCurrentDefault { get => true; set {; } }

        /// <summary>
        /// Has no setter and is never assigned, so it stays null.
        /// </summary>
        public string IconLocation { get; }

        public bool IsDefault => true;

        public bool CanSendEmail => Messaging.CanSendEmail;

        public void SendEmail(string address)
        {
            // Only the address is passed; the other two arguments are null.
            Messaging.SendEmail(address, null, null);
        }
    }
}
