namespace CyveTix.Synergy.ViewModels.Chat
{
    /// <summary>
    /// Navigation key of the list of chat rooms.
    /// </summary>
    public interface IChatListViewModel
    {
    }
}
