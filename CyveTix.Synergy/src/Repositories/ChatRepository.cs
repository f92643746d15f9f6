/*
 * Fetches chat rooms and messages from an external data source, posts new messages with optional
 * attachments, starts one-to-one chats and uploads images, turning server data models into app
 * chat models. Room calls map each ChatRoomData through GetChatEntityFromChatRoomData, and message
 * calls go through GetChatMessagesFromData, which builds the attachments and image URLs for each
 * message. GetMessagesForChat pages with the _lastDate field: a first-page call (isNext false)
 * resets it to now, and each call moves it to the creation time of the last message returned.
 * Next-page calls therefore depend on an earlier call on the same instance. Most requests pass the
 * inherited CancellationTokenSource token.
 */
using CyveTix.Models;
using CyveTix.App.DataModels.Chat;
using CyveTix.App.Helpers;
using CyveTix.App.Models.Chat;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyveTix.Synergy.Repositories
{
    public class ChatRepository : BaseRepository, IChatRepository
    {
        private readonly IExternalDataSource _externalDataSource;
        private readonly IApplicationInfo _applicationInfo;
        /// <summary>
        /// Paging cursor shared by every chat room this instance loads, so a next-page call
        /// continues from whichever room was fetched last; both assignments store it with UTC kind.
        /// </summary>
        private DateTime _lastDate;

        /// <summary>
        /// _applicationInfo supplies the current user's social identity and resource id and the
        /// server version used when posting.
        /// </summary>
        public ChatRepository(IExternalDataSource externalDataSource, IApplicationInfo applicationInfo)
        {
            _externalDataSource = externalDataSource;
            _applicationInfo = applicationInfo;
        }

        /// <summary>
        /// Returns the data source's task directly, without awaiting it, so the raw file bytes
        /// reach the caller unchanged.
        /// </summary>
        public Task<byte[]> GetFile(string endpoint)
        {
            return _externalDataSource.GetFileAsync(endpoint, CancellationTokenSource.Token);
        }

        public async Task<ChatRoom> GetChatRoom(Guid id)
        {
            // Loads the whole room list and picks the matching room locally; returns null when the
            // list call returns null or no room has the id.
            var results = await _externalDataSource.GetListAsync<List<ChatRoomData>>("api/chat/room/get/", CancellationTokenSource.Token);

            if (results != null)
            {
                var result = results.FirstOrDefault(r => r.Id.Equals(id));
                return result != null ? GetChatEntityFromChatRoomData(result) : null;
            }

            return null;
        }

        public async Task<List<ChatRoom>> GetMyChats()
        {
            // The caller always gets a list, which is empty when the server returns nothing.
            var result = new List<ChatRoom>();

            var results = await _externalDataSource.GetListAsync<List<ChatRoomData>>("api/chat/room/get", CancellationTokenSource.Token);
            if (results != null)
            {
                // Newest activity comes first; rooms whose LastPostedChat is null sort after all
                // dated rooms, because nullable ordering treats null as the smallest value.
                foreach (var res in results.OrderByDescending(x => x.LastPostedChat))
                {
                    var item = GetChatEntityFromChatRoomData(res);
                    result.Add(item);
                }
            }

            return result;
        }

        public async Task<List<ChatMessage>> GetMessagesForChat(Guid chatRoomId, bool isNext)
        {
            // Page size is 20 messages on phones and 40 on tablets and other idioms.
            var numberOfMessages = Device.Idiom == TargetIdiom.Phone ? 20 : 40;

            long ticks;
            // A first-page call restarts the cursor at the current UTC time; a next-page call
            // reuses the cursor left by the previous call.
            if (!isNext)
            {
                _lastDate = DateTime.Now.ToUniversalTime();
                // Drops the millisecond part before converting to Unix milliseconds, so a cursor
                // of 12:00:05.734 UTC is sent as the value for 12:00:05.000 and the number ends in
                // 000.
                ticks = new DateTimeOffset(_lastDate).AddMilliseconds(-_lastDate.Millisecond).ToUnixTimeMilliseconds();
            }
            else
            {
                ticks = new DateTimeOffset(_lastDate).AddMilliseconds(-_lastDate.Millisecond).ToUnixTimeMilliseconds();
            }

            // The route carries the room id, the cursor and the page size.
            var results = await _externalDataSource.GetListAsync<List<ChatMessageData>>($"api/chat/room/{chatRoomId}/{ticks}/{numberOfMessages}", CancellationTokenSource.Token);

            if (results == null)
            {
                return new List<ChatMessage>();
            }

            // The last element's creation time, taken as UTC, becomes the next cursor; an empty
            // page leaves the cursor unchanged, so another next-page call repeats the same
            // request.
            if (results.Any())
            {
                var lastMessageData = results.LastOrDefault();
                if (lastMessageData != null)
                {
                    _lastDate = DateTime.SpecifyKind(lastMessageData.CreatedDate, DateTimeKind.Utc);
                }
            }

            return GetChatMessagesFromData(results);
        }

        public async Task PostChatMessage(Guid chatRoomId, string text, List<ChatAttachment> entities)
        {
            // Stays empty when there is nothing to attach, and an empty value makes the post send
            // AttachedObject as null.
            string attachedObject = string.Empty;
            if (entities != null && entities.Any())
            {
                // Only the first attachment decides the kind of payload: for photos every entry is
                // then included, for linked records only this one.
                var attachment = entities.FirstOrDefault();
                if (attachment != null)
                {
                    string type = string.Empty;
                    // Maps record types to the type names sent to the server; any other type, such
                    // as Opportunity, leaves type empty, and unless it is Photo no attachment is
                    // sent.
                    switch (attachment.Type)
                    {
                        case ChatAttachmentType.Account:
                            type = "Account";
                            break;
                        case ChatAttachmentType.Document:
                            type = "Document";
                            break;
                        case ChatAttachmentType.Request:
                            type = "Request";
                            break;
                        case ChatAttachmentType.Person:
                            type = "Person";
                            break;
                        case ChatAttachmentType.Project:
                            type = "Project";
                            break;
                        case ChatAttachmentType.Item:
                            type = "Item";
                            break;
                        default:
                            break;
                    }

                    if (attachment.Type == ChatAttachmentType.Photo)
                    {
                        var result = new Dictionary<string, object>();
                        var singleProperties = new Dictionary<string, object>();
                        // Each photo is keyed by its Key; Dictionary.Add throws on a repeated or
                        // null key, which ends the post before anything is sent.
                        foreach (var attach in entities)
                        {
                            if (string.IsNullOrEmpty(attach.Title))
                            {
                                // Untitled photos get a name built from the local time, and the
                                // name is written back onto the caller's attachment object.
                                attach.Title = $"MobileUpload_{DateTime.Now}.jpg";
                            }
                            singleProperties.Add(attach.Key, attach.Title);
                        }

                        var multipleProperties = new Dictionary<string, object>();
                        var singleObject = new Dictionary<string, object> { { "Properties", singleProperties }, { "Type", "Attachment" } };
                        // The single attachment object is serialized to a string and stored under
                        // "0", so the Multiple shape nests it as a JSON string, not as an object.
                        multipleProperties.Add("0", JsonConvert.SerializeObject(singleObject) ?? "");
                        // Servers below version 262 get the single object with Type Attachment;
                        // newer ones get the Multiple wrapper.
                        if (_applicationInfo.ServerInfo.ServerVersion < 262)
                        {
                            result = singleObject;
                        }
                        else
                        {
                            result.Add("Properties", multipleProperties);
                            result.Add("Type", "Multiple");
                        }
                        attachedObject = JsonConvert.SerializeObject(result);
                    }
                    else if (!string.IsNullOrEmpty(type))
                    {
                        // Hand-built JSON for one linked record. Title and key are inserted
                        // as escaped JSON strings.
                        string singleData = $" \"Properties\" : {{ \"EntityTitle\" : {JsonConvert.ToString(attachment.Title)}}}," +
                                            $"  \"Type\" : \"{type}\", \"Value\":{JsonConvert.ToString(attachment.Key)} }}";
                        // Escapes backslashes and quotes so the record JSON can sit as a string value under
                        // "0", which matches the Multiple shape used for images.
                        singleData = singleData.Replace("\\", "\\\\").Replace("\"", "\\\"");
                        // Wraps the escaped record under "0" with Type Multiple, the same outer
                        // shape the photo branch builds for newer servers.
                        attachedObject = "{ \"Properties\" : { \"0\" : \"{" + singleData + "\" }, \"Type\" : \"Multiple\" }";
                    }
                }
            }

            // Nothing is posted, and no error is raised, when the current user has no social
            // identity.
            if (_applicationInfo.UserInfo.SocialIdentity != null)
            {
                // AttachedObject holds a placeholder string so the serializer emits a quoted token
                // that can later be swapped for the raw attachment JSON.
                var chatData = new ChatLineData
                {
                    Text = text,
                    Status = ChatStatus.Sent,
                    CreatedDate = DateTime.UtcNow,
                    Room = new ChatLineRoomData { Id = chatRoomId },
                    Creator = new ChatLineCreatorData { Id = _applicationInfo.UserInfo.SocialIdentity.Value },
                    AttachedObject = string.IsNullOrWhiteSpace(attachedObject) ? null : "###AttachedObject###"
                };

                var chatDataJson = JsonConvert.SerializeObject(chatData);
                if (!string.IsNullOrWhiteSpace(attachedObject))
                {
                    // Replacing the quoted placeholder inserts attachedObject as a JSON object
                    // rather than as an escaped string; this relies on the serializer writing the
                    // placeholder unchanged.
                    chatDataJson = chatDataJson.Replace("\"###AttachedObject###\"", attachedObject);
                }

                // The route also carries the sender's social identity.
                await _externalDataSource.PostAsync<ChatLineData>($"api/exs/chat/add/{_applicationInfo.UserInfo.SocialIdentity.Value}", chatDataJson, CancellationTokenSource.Token);
            }
        }

        public async Task<ChatRoom> CreateChatWithPerson(int resourceId)
        {
            // Starting a chat with one's own resource id throws, with a translated message, before
            // any request is made.
            if (resourceId == _applicationInfo.UserInfo.ResourceId)
            {
                throw new Exception(Translator.Translate("43793", "You cannot start a chat with yourself"));
            }

            // This lookup uses CancellationToken.None, so cancelling the repository's token source
            // does not stop it.
            var socialIdentity = await _externalDataSource.GetEntityAsync<SocialIdentityData>($"api/exs/identity/get/{resourceId}/1", System.Threading.CancellationToken.None);
            if (socialIdentity != null)
            {
                if (_applicationInfo.UserInfo.SocialIdentity != null)
                {
                    // Builds the member list by hand, wrapping each GUID in braces and quotes,
                    // giving {"members": ["{A}", "{B}"]} for the current user A and the other
                    // person B.
                    var usersJson = $"{{\"members\": [\"{{{_applicationInfo.UserInfo.SocialIdentity.Value}}}\", \"{{{socialIdentity.Id}}}\"]}}";

                    var result = await _externalDataSource.PostAsync<ChatRoomData>("api/chat/init", usersJson, CancellationTokenSource.Token);

                    if (result != null)
                    {
                        return GetChatEntityFromChatRoomData(result);
                    }
                }
            }

            // Reached when the identity lookup, the current user's identity or the init call comes
            // back empty.
            return null;
        }

        /// <summary>
        /// Being async void, callers cannot await it or see errors; any exception from the upload
        /// ends the method quietly and the callback never runs.
        /// </summary>
        public async void UploadImage(Stream stream, string fileName, string socialIdentity, Guid? identifier, Action<Guid, Guid> imageUploaded)
        {
            Guid imageId;
            try
            {
                imageId = await _externalDataSource.PostImageDataAsync("api/feed/addFileAttachment/" + socialIdentity, fileName, stream, CancellationTokenSource.Token);
            }
            catch (Exception)
            {
                return;
            }

            // The callback runs only when an identifier was given, passing that identifier
            // together with the image id returned by the server.
            if (identifier.HasValue)
            {
                imageUploaded?.Invoke(identifier.Value, imageId);
            }
        }

        /// <summary>
        /// Converts server messages one by one, keeping the order they arrived in.
        /// </summary>
        private List<ChatMessage> GetChatMessagesFromData(List<ChatMessageData> chatMessages)
        {
            var messageList = new List<ChatMessage>();
            foreach (var message in chatMessages)
            {
                // A creator key that is not a whole number leaves CreatorId at 0.
                int.TryParse(message.Creator.IdentityKey, out int creatorResId);
                // Server times are taken as UTC and shown in local time, so 10:00 UTC becomes
                // 12:00 on a device at UTC+2.
                var chatMessage = new ChatMessage
                {
                    Id = message.Id,
                    CreatorId = creatorResId,
                    CreatorName = message.Creator.Name,
                    CreatedDate = DateTime.SpecifyKind(message.CreatedDate, DateTimeKind.Utc).ToLocalTime(),
                    Text = message.Text,
                    ViewAllText = message.ViewAllText,
                };
                chatMessage.Attachments = GetChatAttachments(message);
                chatMessage.Images = GetChatImages(message);
                messageList.Add(chatMessage);
            }

            return messageList;
        }

        /// <summary>
        /// Builds attachments in a fixed order: file attachments first, then documents, requests,
        /// accounts, opportunities, persons, projects and items.
        /// </summary>
        private List<ChatAttachment> GetChatAttachments(ChatMessageData data)
        {
            var messageAttachments = new List<ChatAttachment>();

            var entity = data.EntityInfo;

            if (data.AttachmentData != null && data.AttachmentData.Count > 0)
            {
                foreach (var attachmentData in data.AttachmentData)
                {
                    // File attachments get no Key; their ImageUrl holds the file's URL.
                    var chatAttachment = new ChatAttachment(ChatAttachmentType.Attachment)
                    {
                        Title = attachmentData.attachmentFileFullName,
                        ImageUrl = attachmentData.attachmentURL
                    };

                    messageAttachments.Add(chatAttachment);
                }
            }

            // Null entries inside each record list are skipped; Description carries a different
            // field per type: document text, request status caption, account type, opportunity
            // account, job title, project manager or item status.
            if (entity != null)
            {
                if (entity.DocInfo != null)
                {
                    foreach (var docInfoData in entity.DocInfo)
                    {
                        if (docInfoData != null)
                        {
                            var chatAttachment = new ChatAttachment(ChatAttachmentType.Document)
                            {
                                Key = docInfoData.EntityValue,
                                Title = docInfoData.DocTitle,
                                Description = docInfoData.DocText,
                                ImageUrl = docInfoData.DocImgSrc
                            };

                            messageAttachments.Add(chatAttachment);
                        }
                    }
                }

                if (entity.RequestInfo != null)
                {
                    foreach (var requestInfoData in entity.RequestInfo)
                    {
                        if (requestInfoData != null)
                        {
                            var chatAttachment = new ChatAttachment(ChatAttachmentType.Request)
                            {
                                Key = requestInfoData.EntityValue,
                                Title = requestInfoData.RequestTitle,
                                Description = requestInfoData.RequestStatusCaption,
                                ImageUrl = requestInfoData.RequestImgSrc
                            };

                            messageAttachments.Add(chatAttachment);
                        }
                    }
                }

                if (entity.ActInfo != null)
                {
                    foreach (var actInfoData in entity.ActInfo)
                    {
                        if (actInfoData != null)
                        {
                            var chatAttachment = new ChatAttachment(ChatAttachmentType.Account)
                            {
                                Key = actInfoData.EntityValue,
                                Title = actInfoData.AccTitle,
                                Description = actInfoData.AccType,
                                ImageUrl = actInfoData.AccImgSrc
                            };

                            messageAttachments.Add(chatAttachment);
                        }
                    }
                }

                if (entity.OpportunityInfo != null)
                {
                    foreach (var oppInfoData in entity.OpportunityInfo)
                    {
                        if (oppInfoData != null)
                        {
                            var chatAttachment = new ChatAttachment(ChatAttachmentType.Opportunity)
                            {
                                Key = oppInfoData.EntityValue,
                                Title = oppInfoData.OppTitle,
                                Description = oppInfoData.OppAcct,
                                ImageUrl = oppInfoData.OppImgSrc
                            };

                            messageAttachments.Add(chatAttachment);
                        }
                    }
                }

                if (entity.PersonInfo != null)
                {
                    foreach (var personInfoData in entity.PersonInfo)
                    {
                        if (personInfoData != null)
                        {
                            var chatAttachment = new ChatAttachment(ChatAttachmentType.Person)
                            {
                                Key = personInfoData.EntityValue,
                                Title = personInfoData.PersonTitle,
                                Description = personInfoData.PersonJobTitle,
                                ImageUrl = personInfoData.PersonImgSrc
                            };

                            messageAttachments.Add(chatAttachment);
                        }
                    }
                }

                if (entity.ProjectInfo != null)
                {
                    foreach (var projectInfoData in entity.ProjectInfo)
                    {
                        if (projectInfoData != null)
                        {
                            var chatAttachment = new ChatAttachment(ChatAttachmentType.Project)
                            {
                                Key = projectInfoData.EntityValue,
                                Title = projectInfoData.ProjectTitle,
                                Description = projectInfoData.ProjectManager,
                                ImageUrl = projectInfoData.ProjectImgSrc
                            };

                            messageAttachments.Add(chatAttachment);
                        }
                    }
                }

                if (entity.ItemInfo != null)
                {
                    foreach (var itemData in entity.ItemInfo)
                    {
                        if (itemData != null)
                        {
                            var chatAttachment = new ChatAttachment(ChatAttachmentType.Item)
                            {
                                Key = itemData.EntityValue,
                                Title = itemData.ItemTitle,
                                Description = itemData.ItemStatus,
                                ImageUrl = itemData.ItemImgSrc
                            };

                            messageAttachments.Add(chatAttachment);
                        }
                    }
                }
            }

            return messageAttachments;
        }

        /// <summary>
        /// Collects the URL of each image attachment, returning an empty list when the message has
        /// none.
        /// </summary>
        private List<string> GetChatImages(ChatMessageData data)
        {
            var imageList = new List<string>();

            if (data.ImageAttachmentData != null)
            {
                imageList.AddRange(data.ImageAttachmentData.Select(imageAttachmentData => imageAttachmentData.imageURL));
            }

            return imageList;
        }

        /// <summary>
        /// Copies room fields and converts LastPostedChat from UTC to local time, keeping null when
        /// it is absent.
        /// </summary>
        private ChatRoom GetChatEntityFromChatRoomData(ChatRoomData data)
        {
            var chatRoom = new ChatRoom
            {
                Id = data.Id,
                Title = data.Title,
                Description = data.Description,
                ImageSource = data.ImageSource,
                LastPostedChat = data.LastPostedChat.HasValue ? DateTime.SpecifyKind(data.LastPostedChat.Value, DateTimeKind.Utc).ToLocalTime() : (DateTime?)null,
            };

            // Members are added only when the current user has a social identity, and the user's
            // own guest entry is left out, so a one-to-one chat lists just the other person.
            if (_applicationInfo?.UserInfo?.SocialIdentity != null)
            {
                var ssiId = _applicationInfo.UserInfo.SocialIdentity.Value;
                foreach (var t in data.Guests)
                {
                    if (!t.IdentityID.Equals(ssiId))
                    {
                        // A non-numeric identity key gives ResId 0.
                        int.TryParse(t.IdentityKey, out int resId);
                        var m = new ChatMember { Id = t.IdentityID, Name = t.Name, ResId = resId };
                        chatRoom.Members.Add(m);
                    }
                }
            }

            return chatRoom;
        }
    }
}
