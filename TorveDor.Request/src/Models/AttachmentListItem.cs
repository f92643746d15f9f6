/*
 * Lists one attachment by its Guid id, an optional document id, and file name and extension.
 */
using System;

namespace TorveDor.Request.Models
{
    public class AttachmentListItem
    {
        public Guid Id { get; set; }
        public Guid? DocumentId { get; set; }
        public string AttachmentFileName { get; set; }
        public string AttachmentFileExtension { get; set; }
    }
}
