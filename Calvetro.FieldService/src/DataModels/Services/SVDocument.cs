/*
 * Lightweight document record: a Guid Id, a numeric Hid, subject text, an optional job header link
 * and the last modified time.
 */
using System;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVDocument
    {
        public SVDocument()
        { }

        public Guid Id { get; set; }
        public long Hid { get; set; }
        public string Subject { get; set; }
        public Guid? JobHeaderId { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
