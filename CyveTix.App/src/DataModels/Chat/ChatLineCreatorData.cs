/*
 * Wraps only the Guid that identifies a chat line's creator.
 */
using System;

namespace CyveTix.App.DataModels.Chat
{
    public class ChatLineCreatorData
    {
        public Guid Id { get; set; }
    }
}
