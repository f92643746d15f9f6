/*
 * Describes one attachment that belongs to a document. AttachmentType is nullable, so an item may
 * arrive without a type.
 */
using System;

namespace TorveDor.Document.DataModels
{
    public class AttachmentListItemData
    {
        public Guid ID { get; set; }
        public Guid DocumentID { get; set; }
        public string AttachmentFileName { get; set; }
        public string AttachmentFileExtension { get; set; }
        public int? AttachmentType { get; set; }
        public string AttachmentURL { get; set; }
        
    }
}
