/*
 * Local SQLite row for an attachment, keyed by ID and linked to a service activity, an account, a
 * configuration and optionally a document. Body and Subject hold the email content.
 */
using System;
using CyveTix.App.Helpers;
using Calvetro.FieldService.Models;

namespace Calvetro.FieldService.DataModels.Database
{
    public class DBAttachment
    {
        public DBAttachment() { }

        [SQLite.PrimaryKey]
        public Guid ID { get; set; }

        public Guid ServiceActivityID { get; set; }

        public Guid? DocumentID { get; set; }

        public Guid AccountID { get; set; }

        public Guid ConfigurationID { get; set; }

        public string FileName { get; set; }

        public byte[] Data { get; set; }

        // Email specific!
        public string Body { get; set; }

        public string Subject { get; set; }

        public DBAttachment(Attachment attachment)
        {
            // CopyFrom runs first. The three IDs are then set by the Guid constructor, which
            // throws on a malformed value, so no row is built.
            Extensions.CopyFrom(this, attachment);
            AccountID = new System.Guid(attachment.AccountID);
            ServiceActivityID = new Guid(attachment.ServiceActivityID);
            ConfigurationID = new System.Guid(attachment.ConfigurationID);
        }
    }
}
