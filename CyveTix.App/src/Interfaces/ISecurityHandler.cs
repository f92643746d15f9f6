/*
 * Contract for device security checks such as fingerprint login. The handler has a caption, an
 * icon and an enabled flag, and says whether it is supported, how many retries it allows and
 * whether it shows its own dialog. Cancel stops a check that is in progress.
 */
using System.IO;
using System.Threading.Tasks;

namespace CyveTix.App.Interfaces
{
	public enum SecurityAuthenticationResult
	{
		Succeeded,
		Failed,
		FailbackRequested
	}

	public interface ISecurityHandler
	{
		bool IsSupported { get; }

		string Caption { get; }

		/// <summary>
		/// The result can also ask for a fallback, in addition to success or failure.
		/// </summary>
		Task<SecurityAuthenticationResult> HandleSecurityAsync();

        /// <summary>
        /// A second way to run the check: results arrive through the callbacks object instead of an
        /// awaited result.
        /// </summary>
        void HandleSecurity(IFingerprintAuthenticationCallbacks callbacks);

		bool IsEnabled { get; set; }

		Stream Icon { get; }
        bool UseCustomDialog { get; }

        int NumberOfRetries { get; }

        void Cancel();
    }
}
