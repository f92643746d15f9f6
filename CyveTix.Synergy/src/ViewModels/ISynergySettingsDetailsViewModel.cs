namespace CyveTix.Synergy.ViewModels
{
    /// <summary>
    /// Navigation key of the popup that lists the Synergy settings.
    /// </summary>
    public interface ISynergySettingsDetailsViewModel
    {
    }
}
