/*
 * Contract for a view model exposing a settable EditAccountParameter.
 */
namespace TorveDor.Account.ViewModels
{
    public interface IEditAccountDetailsViewModel
    {
        EditAccountParameter Parameter { get; set; }
    }
}
