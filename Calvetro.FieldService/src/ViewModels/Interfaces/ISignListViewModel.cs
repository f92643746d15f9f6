namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The first step of signing: the open orders of an account.
    /// </summary>
    public interface ISignListViewModel
    {
    }
}
