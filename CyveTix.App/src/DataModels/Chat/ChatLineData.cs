/*
 * Describes one chat line: room and creator by Guid, creation time, text, ChatStatus and an
 * attached object as string.
 */
using System;

namespace CyveTix.App.DataModels.Chat
{
    public class ChatLineData
    {
        public ChatLineRoomData Room { get; set; }
        public ChatLineCreatorData Creator { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Text { get; set; }
        public ChatStatus Status { get; set; }
        public string AttachedObject { get; set; }
    }
}
