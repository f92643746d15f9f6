/*
 * Lets an implementer receive the Guid of an attachment that was tapped.
 */
using System;
namespace TorveDor.Document.Controls.CellModels
{
	public interface IDocumentListCellDelegate
	{
		void AttachmentTapped(Guid id);
	}
}
