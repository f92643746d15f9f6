/*
 * Composes emails in three ways: with nothing filled in, from a subject, a body and recipients, or
 * from a full message. It also reports which body formats it supports.
 */
using System.Threading.Tasks;

namespace Calvetro.FieldService.Helpers
{
    public interface IEmailExtended
    {
        Task ComposeAsync();
        Task ComposeAsync(string subject, string body, params string[] to);
        Task ComposeAsync(EmailMessageExtended message);
        bool SupportsBodyFormat(EmailBodyFormat format);
    }
}
