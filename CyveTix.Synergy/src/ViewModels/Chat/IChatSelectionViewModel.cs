namespace CyveTix.Synergy.ViewModels.Chat
{
    /// <summary>
    /// Navigation key of the flyout that picks a chat to send an attachment to.
    /// </summary>
    public interface IChatSelectionViewModel
    {
    }
}
