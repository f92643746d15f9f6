/*
 * Declares no members; RemarksBarViewModel navigates to this type with a RemarkEditorParameter.
 */
namespace TorveDor.Request.Controls.ViewModels
{
    public interface IRemarkEditorViewModel
    {
    }
}
