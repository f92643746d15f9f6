namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The signing screen: e-mail, name, remarks and the customer's signature; sends "Signed" when done.
    /// </summary>
    public interface ISignCardViewModel
    {
    }
}
