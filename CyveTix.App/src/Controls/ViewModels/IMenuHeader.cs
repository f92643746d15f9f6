namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// The header above the menu: the signed-in user.
    /// </summary>
    public interface IMenuHeader
    {
        void Refresh();
    }
}
