/*
 * Two enumerations that classify fingerprint authentication outcomes: failure codes and help codes
 * reported while a reading is taken.
 */
namespace CyveTix.App.Constants
{
	/// <summary>
	/// Values are set explicitly and none is 6, so a raw integer cast to this enum must match these
	/// numbers exactly.
	/// </summary>
	public enum AuthenticationErrorCodes
	{
		ErrorHwUnavailable = 1,
		ErrorUnableToProcess = 2,
		ErrorTimeout = 3,
		ErrorNoSpace = 4,
		ErrorCanceled = 5,
		ErrorLockout = 7,
		Unexpected = 8
	}

	public enum AuthenticationHelpCodes
	{
		AcquiredGood,
		AcquiredPartial,
		AcquiredInsufficient,
		AcquiredImagerDirty,
		AcquiredTooSlow,
		AcquiredTooFast
	}
}
