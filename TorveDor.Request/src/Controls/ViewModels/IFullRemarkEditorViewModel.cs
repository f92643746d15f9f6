/*
 * Declares no members; only the type itself names the full remark editor's view model.
 */
namespace TorveDor.Request.Controls.ViewModels
{
    public interface IFullRemarkEditorViewModel
    {
    }
}
