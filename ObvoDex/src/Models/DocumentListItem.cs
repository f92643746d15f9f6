/*
 * Plain settable data for one listed document: id, subject, created and modified dates, type name,
 * attachment count and an email flag, with no logic.
 */
using System;

namespace ObvoDex.Models
{
    public class DocumentListItem
    {
        public Guid Id { get; set; }
        public String Subject { get; set; }
        public DateTime ModifiedDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public String TypeName { get; set; }
        public int AttachmentCount { get; set; }
        public bool IsEmail { get; set; }
    }
}
