/*
 * Describes a chat room: Guid id, creator, untyped metadata, integer type, title, description,
 * guests and image. LastPostedChat is nullable, so a room without one stays null.
 */
using System;
using System.Collections.Generic;

namespace CyveTix.App.DataModels.Chat
{
    public class ChatRoomData
    {
        public Guid Id { get; set; }
        public ChatPersonData Creator { get; set; }
        public object Metadata { get; set; }
        public int Type { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public List<ChatPersonData> Guests { get; set; }
        public string ImageSource { get; set; }
        public DateTime? LastPostedChat { get; set; }
    }
}
