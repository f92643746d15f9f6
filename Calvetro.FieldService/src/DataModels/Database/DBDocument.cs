/*
 * Local SQLite row for a downloaded document. It is flattened from a Document model plus context
 * the model doesn't carry: the request and job header it belongs to, whether it is a contract, and
 * the division.
 */
using System;
using SQLite;
using TorveDor.Document.Models;

namespace Calvetro.FieldService.DataModels.Database
{
    public class DBDocument
    {
        public DBDocument() { }

        /// <summary>
        /// Most fields map one-to-one under new names: DocumentNumber becomes HID, ContactId
        /// becomes AccountContactID, and CreatorId becomes Creator. requestID, jobHeader,
        /// isContract and division come only from the caller.
        /// </summary>
        public DBDocument(Document document, Guid? requestID, Guid? jobHeader, bool isContract, string division)
        {
            ID = document.Id;
            HID = document.DocumentNumber;
            AccountID = document.AccountId;
            AccountContactID = document.ContactId;
            AccountName = document.AccountName;
            AccountContactName = document.ContactName;
            RequestID = requestID;
            JobHeader = jobHeader;
            AttachmentCount = document.AttachmentCount;
            Subject = document.Subject;
            Body = document.Body;
            Creator = document.CreatorId;
            CreatorName = document.CreatorName;
            CreatedDate = document.CreatedDate;
            Modifier = document.ModifierId;
            ModifierName = document.ModifierName;
            ModifiedDate = document.ModifiedDate;
            // Stamped with the device's local time at construction, not taken from the document,
            // so rebuilding the row from the same document gives a new value.
            DateDownloaded = DateTime.Now;
            IsEmail = document.IsEmail;
            IsContract = isContract;
            TypeName = document.TypeName;
            Division = division;
        }

        [PrimaryKey]
        public Guid ID { get; set; }
        public int HID { get; set; }
        public Guid? AccountContactID { get; set; }
        public Guid? AccountID { get; set; }
        public Guid? RequestID { get; set; }
        public Guid? JobHeader { get; set; }
        public string AccountName { get; set; }
        public string AccountContactName { get; set; }
        public int AttachmentCount { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Creator and Modifier hold integer user IDs, with the display names kept beside them in
        /// CreatorName and ModifierName.
        /// </summary>
        public int Creator { get; set; }
        public string CreatorName { get; set; }
        public int Modifier { get; set; }
        public string ModifierName { get; set; }
        public DateTime DateDownloaded { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string TypeName { get; set; }
        public bool IsEmail { get; set; }
        public bool IsContract { get; set; }
        public string Division { get; set; }
    }
}
