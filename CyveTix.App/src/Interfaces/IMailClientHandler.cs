/*
 * A mail app option with a caption, icon, default flags and a way to send mail to an address.
 */
namespace CyveTix.App.Interfaces
{
	public interface IMailClientHandler
	{
		string Caption { get; }

		string IconLocation { get; }

		bool IsCurrentDefault { get; set; }

		bool IsDefault { get; }

		bool CanSendEmail { get; }

		void SendEmail(string address);
	}
}
