/*
 * Groups chat members under a Guid-identified room with title, description, image source and an
 * optional last-post time.
 */
using System;
using System.Collections.Generic;

namespace CyveTix.App.Models.Chat
{
    /// <summary>
    /// Represents a group of people in a chat
    /// </summary>
    public class ChatRoom
    {
        public ChatRoom()
        {
            // Members starts empty so callers can add without a null check, though the setter can
            // still replace it with null.
            Members = new List<ChatMember>();
        }

        public Guid Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string ImageSource { get; set; }

        public DateTime? LastPostedChat { get; set; }

        public List<ChatMember> Members { get; set; }
    }
}
