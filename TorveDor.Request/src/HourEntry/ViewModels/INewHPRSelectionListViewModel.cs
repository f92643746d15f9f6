/*
 * Declares an interface without members; implementers take on no obligations.
 */
namespace TorveDor.Request.HourEntry.ViewModels
{
    public interface INewHPRSelectionListViewModel
    {
    }
}
