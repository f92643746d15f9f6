/*
 * Plain data holder without logic for one attachment: file name, extension, raw bytes, subject and
 * body text, and the identifiers tying it to a message, document and account.
 */
using System;

namespace TorveDor.Document.Models
{
    public class Attachment
    {
        public Guid ID { get; set; }
        public string ServiceActivityID { get; set; }
        public Guid? DocumentID { get; set; }
        public string AccountID { get; set; }
        public string ConfigurationID { get; set; }
        public string FileName { get; set; }
        public byte[] Data { get; set; }
        public string Body { get; set; }
        public string Subject { get; set; }
        public string Extension { get; set; }
        public Guid MessageID { get; set; }
    }
}
