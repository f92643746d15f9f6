/*
 * Empty interface, implemented by InboxViewModel and used as the navigation target.
 */
namespace TorveDor.Request.ViewModels
{
    public interface IInboxViewModel
    {
    }
}
