/*
 * Models one chat message: string ids for message, room and creator, the creator's ChatPersonData,
 * text, an integer status, optional entity info, and file and image attachment lists. Metadata and
 * EntityLinks are typed object, so any JSON shape fits them.
 */
using System;
using System.Collections.Generic;

namespace CyveTix.App.DataModels.Chat
{
    public class ChatMessageData
    {
        public string Id { get; set; }
        public string RoomId { get; set; }
        public string CreatorSid { get; set; }
        public ChatPersonData Creator { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Text { get; set; }
        public object Metadata { get; set; }
        public int Status { get; set; }
        public EntityInfoData EntityInfo { get; set; }
        public object EntityLinks { get; set; }
        public int SynergyLinkAttachmentCount { get; set; }
        public List<AttachmentData> AttachmentData { get; set; }
        public List<ImageAttachmentData> ImageAttachmentData { get; set; }
        public string ViewAllText { get; set; }
        public string LoadingText { get; set; }
    }
}
