namespace CyveTix.Synergy.Controls.ViewModels
{
    /// <summary>
    /// Navigation key of the popup that browses the values of an entity property.
    /// </summary>
    public interface IEntityBrowserViewModel
    {
    }
}
