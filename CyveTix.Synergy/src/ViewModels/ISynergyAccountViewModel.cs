namespace CyveTix.Synergy.ViewModels
{
    /// <summary>
    /// Navigation key of the Synergy account screen.
    /// </summary>
    public interface ISynergyAccountViewModel
    {
    }
}
