namespace CyveTix.Synergy.ViewModels.Chat
{
    /// <summary>
    /// Navigation key of the drawer that attaches an entity to a chat message.
    /// </summary>
    public interface IChatAddEntityViewModel
    {
    }
}
