/*
 * Declares chat calls on the base repository: listing the user's rooms, reading a room's messages,
 * posting text with optional attachments, opening a room with a person by resource id, fetching a
 * room, downloading a file and uploading an image.
 */
using CyveTix.App.Models.Chat;
using CyveTix.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CyveTix.Synergy.Repositories
{
    public interface IChatRepository : IBaseRepository
    {
        Task<byte[]> GetFile(string endpoint);

        Task<List<ChatRoom>> GetMyChats();

        Task<List<ChatMessage>> GetMessagesForChat(Guid chatEntityId, bool isNext = false);

        Task PostChatMessage(Guid chatRoomId, string text, List<ChatAttachment> entities = null);

        Task<ChatRoom> CreateChatWithPerson(int resourceId);

        Task<ChatRoom> GetChatRoom(Guid id);

        /// <summary>
        /// Returns nothing and reports the upload through the callback, which receives two Guids.
        /// </summary>
        void UploadImage(Stream stream, string fileName, string socialIdentity, Guid? identifier, Action<Guid, Guid> imageUploaded);
    }
}
