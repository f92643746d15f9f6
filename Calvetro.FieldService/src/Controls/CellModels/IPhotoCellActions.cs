/*
 * Callbacks a photo cell raises when it is tapped or when an attachment should be deleted.
 */
namespace Calvetro.FieldService.Controls.CellModels
{
    public interface IPhotoCellActions
    {
        void DeleteAttachment(PhotoCellModel cell);
        void CellTapped(PhotoCellModel cell);
    }
}
