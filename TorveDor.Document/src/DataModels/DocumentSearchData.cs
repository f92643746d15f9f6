/*
 * Models document search results as a ResultsList of rows. Each row has an identity, dates, a type
 * number and name, HID text, an attachment count and an email flag.
 */
using CyveTix.DataSources.DataModels;
using System;

namespace TorveDor.Document.DataModels
{
    public class DocumentSearchListItemData
    {
        public Guid ID { get; set; }
        public string Subject { get; set; }
        public DateTime Modified { get; set; }
        public DateTime Created { get; set; }
        public string DocumentTypeName { get; set; }
        public int DocumentType { get; set; }
        /// <summary>
        /// HID is a string here, while DocumentDataOld types it as an int.
        /// </summary>
        public string HID { get; set; }
        public int AttachmentCount { get; set; }
        public bool IsEmail { get; set; }
    }

    public class DocumentSearchData
    {
        public ResultsList<DocumentSearchListItemData> Documents { get; set; }
    }
}
