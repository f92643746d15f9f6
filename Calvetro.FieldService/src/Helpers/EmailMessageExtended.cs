/*
 * Plain data holder for an outgoing email: recipients, subject, body and body format, plus
 * attached files as raw bytes with a file name and MIME type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calvetro.FieldService.Helpers
{
    public class MailAttachment
    {
        public byte[] Data { get; set; }
        public string FileName { get; set; }
        public string MimeType { get; set; }
    }

    public class EmailMessageExtended
    {
        public EmailMessageExtended()
        {
        }

        public EmailMessageExtended(string subject, string body, params string[] to)
        {
            Subject = subject;
            Body = body;
            // An explicit null array gives an empty list, so To is not null after this
            // constructor; Cc, Bcc and Attachments keep their empty defaults.
            To = to?.ToList() ?? new List<string>();
        }

        public List<string> To { get; set; } = new List<string>();

        public List<string> Cc { get; set; } = new List<string>();
        
        public List<string> Bcc { get; set; } = new List<string>();

        public List<MailAttachment> Attachments { get; set; } = new List<MailAttachment>();

        public string Subject { get; set; }
        
        public string Body { get; set; }

        public EmailBodyFormat BodyFormat { get; set; }
    }
}
