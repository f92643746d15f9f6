/*
 * Holds a chat member's Guid id, display name and numeric ResId.
 */
using System;

namespace CyveTix.App.Models.Chat
{
    public class ChatMember
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int ResId { get; set; }
    }
}
