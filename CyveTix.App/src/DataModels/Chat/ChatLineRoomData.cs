/*
 * Wraps only the Guid that identifies a chat line's room.
 */
using System;

namespace CyveTix.App.DataModels.Chat
{
    public class ChatLineRoomData
    {
        public Guid Id { get; set; }
    }
}
