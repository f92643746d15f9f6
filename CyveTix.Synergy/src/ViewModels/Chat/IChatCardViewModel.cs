namespace CyveTix.Synergy.ViewModels.Chat
{
    /// <summary>
    /// Navigation key of one chat room.
    /// </summary>
    public interface IChatCardViewModel
    {
    }
}
