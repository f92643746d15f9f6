/*
 * List row for a document, with subject, date, Guid and numeric ids, last download time, and an
 * optional FSDocument in OffLineDocument.
 */
using System;

namespace Calvetro.FieldService.Models
{
    public class DocumentListItem
    {
        public DateTime? LastDownloaded { get; set; }

        public string Subject { get; set; }

        public DateTime Date { get; set; }

        public Guid ID { get; set; }

        public long HID { get; set; }

        public FSDocument OffLineDocument { get; set; }

        public DocumentListItem()
        {
        }
    }
}
