namespace CyveTix.Synergy.ViewModels.UserSettings
{
    /// <summary>
    /// Navigation key of the popup that asks for a star rating.
    /// </summary>
    public interface IFeedbackViewModel
    {
    }
}
