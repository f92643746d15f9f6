/*
 * Holds one document's id, subject, dates, type name and number, attachment count and email flag
 * as plain settable values with no logic.
 */
using System;

namespace TorveDor.Document.Models
{
	public class DocumentListItem
	{
		public Guid Id { get; set; }
		public string Subject { get; set; }
		public DateTime ModifiedDate { get; set; }
		public DateTime CreatedDate { get; set; }
		public string TypeName { get; set; }
		public int AttachmentCount { get; set; }
		public bool IsEmail { get; set; }
		public int DocumentType { get; set; }
    }
}
