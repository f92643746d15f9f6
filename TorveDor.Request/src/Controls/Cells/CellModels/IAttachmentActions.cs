/*
 * Callbacks an attachment cell uses to report a delete or a tap.
 */
using TorveDor.Request.Models;

namespace TorveDor.Request.Controls.Cells.CellModels
{
    public interface IAttachmentActions
    {
        void DeleteAttachment(AttachmentCellModel cell);
        void Tapped(AttachmentCellModel cell);
    }
}
