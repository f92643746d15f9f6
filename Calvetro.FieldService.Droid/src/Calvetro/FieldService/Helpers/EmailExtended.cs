using System.Threading.Tasks;

namespace Calvetro.FieldService.Helpers
{
    /// <summary>
    /// The platform-independent half of <see cref="IEmailExtended"/>: the short forms build a
    /// message and hand it to the platform's <see cref="ComposeAsync(EmailMessageExtended)"/>.
    /// </summary>
    public abstract class EmailExtended
    {
        public Task ComposeAsync() => ComposeAsync(new EmailMessageExtended());

        public Task ComposeAsync(string subject, string body, params string[] to) => ComposeAsync(new EmailMessageExtended(subject, body, to));

        public abstract Task ComposeAsync(EmailMessageExtended message);

        public abstract bool SupportsBodyFormat(EmailBodyFormat format);
    }
}
