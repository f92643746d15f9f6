/*
 * Holds one attachment: its file name, raw bytes, body, subject and extension, a message id, an
 * optional document id, and the account, service activity and configuration it belongs to. It can
 * be created empty or built from a database attachment, and the three link ids are kept as
 * strings.
 */
using System;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Database;

namespace Calvetro.FieldService.Models
{
    public class Attachment
    {
        public Attachment()
        {
        }

        /// <summary>
        /// CopyFrom runs first. The three id properties are then set from ToString on the record,
        /// so these string values replace whatever CopyFrom put there.
        /// </summary>
        public Attachment(DBAttachment attachment)
        {
            this.CopyFrom(attachment);
            
            AccountID = attachment.AccountID.ToString();
            ServiceActivityID = attachment.ServiceActivityID.ToString();
            ConfigurationID = attachment.ConfigurationID.ToString();
        }

        public Guid ID { get; set; }

        public string ServiceActivityID { get; set; }

        public Guid? DocumentID { get; set; }

        public string AccountID { get; set; }

        public string ConfigurationID { get; set; }

        public string FileName { get; set; }

        public byte[] Data { get; set; }

        public string Body { get; set; }

        public string Subject { get; set; }

        public string Extension { get; set; }

        public Guid MessageID { get; set; }
    }
}
