/*
 * Reason behind an error: general, validation, connection, another job in signing, failed signing
 * or an invalid status.
 */
namespace Calvetro.FieldService.Helpers
{
    public enum ErrorReasonType
    {
        General,
        Validation,
        Connection,
        OtherJobInSigning,
        SigningFailed,
        InvalidStatus
    }
}
