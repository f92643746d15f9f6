/*
 * Empty interface with no members; implementers need to provide nothing.
 */
namespace TorveDor.Request.ViewModels
{
    public interface IRequestCardEditViewModel
    {
    }
}
