/*
 * A lightweight document row for lists. It holds the identity, subject, dates and type name, plus
 * an attachment count and an email flag.
 */
using System;

namespace TorveDor.Document.DataModels
{
    public class DocumentListItemData
    {
        public Guid ID { get; set; }
        public string Subject { get; set; }
        public DateTime ModifiedDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public string TypeName { get; set; }
        public int AttachmentCount { get; set; }
        public bool IsEmail { get; set; }
    }
}
