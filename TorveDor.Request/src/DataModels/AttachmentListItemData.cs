/*
 * Attachment list row with two Guid identifiers and the file name and extension held separately.
 */
using System;

namespace TorveDor.Request.DataModels
{
    public class AttachmentListItemData
    {
        public Guid ID { get; set; }

        public Guid DocumentID { get; set; }

        public string AttachmentFileName { get; set; }
        
        public string AttachmentFileExtension { get; set; }
    }
}
