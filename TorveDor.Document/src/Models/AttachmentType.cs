/*
 * Attachment kinds with explicit values, where VirtualDoc is set to 10.
 */
namespace TorveDor.Document.Models
{
    public enum AttachmentType
    {
        Local = 0,
        OneDrive = 1,
        VirtualDoc = 10
    }
}
