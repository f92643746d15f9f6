/*
 * Callbacks for each outcome of a fingerprint check; FingerprintNotRecognized alone is
 * asynchronous.
 */
using System.Threading.Tasks;

namespace CyveTix.App.Interfaces
{
	public interface IFingerprintAuthenticationCallbacks
	{
		void FingerprintNotSupported();

		void FingerprintsNotEnrolled();

		void AuthenticationSucceded();

        Task FingerprintNotRecognized();
	}
}
