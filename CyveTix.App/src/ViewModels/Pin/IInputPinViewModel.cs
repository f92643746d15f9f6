namespace CyveTix.App.ViewModels.Pin
{
    /// <summary>
    /// Navigation key of its screen: the navigation service resolves the view model registered
    /// for it and shows the view registered with it.
    /// </summary>
    public interface IInputPinViewModel
    {
    }
}
