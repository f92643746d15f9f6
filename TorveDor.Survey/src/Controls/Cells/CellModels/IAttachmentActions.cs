/*
 * Contract for handling delete and tap actions raised by an attachment cell model.
 */
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Survey.Repositories;

namespace TorveDor.Survey.Controls.Cells.CellModels
{
    public interface IAttachmentActions
    {
        void DeleteAttachment(AttachmentCellModel cell);
        void Tapped(AttachmentCellModel cell);
    }
}
