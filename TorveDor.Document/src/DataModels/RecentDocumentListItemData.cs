/*
 * A row for the recent documents list. It uses DocumentID, AttachmentsCount and IsMail where the
 * other list models use ID, AttachmentCount and IsEmail.
 */
using System;

namespace TorveDor.Document.DataModels
{
    public class RecentDocumentListItemData
    {
        public Guid DocumentID { get; set; }
        public DateTime ModifiedDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public int AttachmentsCount { get; set; }
        public bool IsMail { get; set; }
        public string Description { get; set; }
        public string DocumentTypeDescription { get; set; }
        public int DocumentType { get; set; }

    }
}
