namespace CyveTix.Synergy.ViewModels.Chat
{
    /// <summary>
    /// The names of the chat view models' properties that they announce as changed.
    /// </summary>
    internal static class FieldNames
    {
        public const string ChatList = nameof(ChatList);
        public const string IsRefreshing = nameof(IsRefreshing);
        public const string NewChatButton = nameof(NewChatButton);
        public const string Parameter = nameof(Parameter);
        public const string Titlebar = nameof(Titlebar);
    }
}
