/*
 * Empty interface used as the target when the add button navigates.
 */
namespace TorveDor.Request.ViewModels
{
    public interface IRequestTypeListViewModel
    {
    }
}
