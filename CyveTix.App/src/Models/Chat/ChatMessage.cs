/*
 * Carries one chat message: its id, creator name and numeric id, creation time, text, attachments,
 * image strings and a ViewAllText string.
 */
using System;
using System.Collections.Generic;

namespace CyveTix.App.Models.Chat
{
    public class ChatMessage
    {
        public string Id { get; set; }

        public string CreatorName { get; set; }

        public int CreatorId { get; set; }

        public DateTime CreatedDate { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Neither list is initialised here, so both stay null until assigned.
        /// </summary>
        public List<ChatAttachment> Attachments { get; set; }

        public List<string> Images { get; set; }

        public string ViewAllText { get; set; }
    }
}
