/*
 * Body format of an email: plain text or HTML.
 */
namespace Calvetro.FieldService.Helpers
{
    public enum EmailBodyFormat
    {
        PlainText,
        Html
    }
}
