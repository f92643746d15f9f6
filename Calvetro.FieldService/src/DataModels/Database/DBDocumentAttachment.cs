/*
 * Local SQLite row holding one attachment's file name, size and raw bytes, keyed by AttachmentID
 * and tied to its document through DocumentID.
 */
using System;
using SQLite;

namespace Calvetro.FieldService.DataModels.Database
{
    public class DBDocumentAttachment
    {
        public DBDocumentAttachment() { }

        [PrimaryKey]
        public Guid AttachmentID { get; set; }
        public Guid DocumentID { get; set; }
        public byte[] Data { get; set; }
        public string FileName { get; set; }
        public double Size { get; set; }

    }
}
