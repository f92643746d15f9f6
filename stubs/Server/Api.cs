// Stand-in for the business server: the JSON /api routes for chat, social and files, over the Social*,
// Chat* and attachment sets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>
    /// Handle splits the route on '/', resolves the caller's social identity (Identity creates one
    /// on first use), and dispatches on the first two segments in lower case. An unknown route
    /// throws a ServerError 404, and every other result is written as JSON with status 200, with
    /// null sent as JSON null. Rows reads whole sets with no user filter, and Same compares IDs
    /// through Query.Compare; some lookups first trim braces from IDs. Visible selects the posts a
    /// user may see, and Feed returns a page of those older than a time cursor, newest first, 20
    /// per page unless pageSize says otherwise. Post builds each post from the comment, like, poll
    /// and group sets, and Attached reads the AttachedObject the app sent, following Multiple
    /// entries recursively.
    /// </summary>
    public static class Api
    {
        static Store S => Program.Store;
        static EntitySet Set(string name) => S.Get(name);
        static List<JObject> Rows(string name) => S.Rows(Set(name), null);

        public static async Task Handle(HttpContext ctx, string route, string body, string user)
        {
            var p = route.Split('/');
            string At(int i) => i < p.Length ? p[i] : null;
            var me = Identity(Actions.Me(user));
            var sid = (string)me["Id"];
            int pageSize = int.TryParse(ctx.Request.Query["pageSize"], out var ps) ? ps : 20;
            JToken result;
            switch (string.Join("/", p.Take(2)).ToLowerInvariant())
            {
                case "exs/identity":
                    result = Identity(S.Rows(Set("UserInfo"), null).FirstOrDefault(u => (string)u["ResID"] == At(3))
                        ?? Rows("Resource").Where(r => (string)r["ID"] == At(3)).Select(r => new JObject { ["ResID"] = r["ID"], ["FullName"] = r["FullName"] }).FirstOrDefault());
                    break;
                // ---- chat
                case "chat/room":
                    if (At(2) == "get" || At(2) == null)
                        result = new JArray(Rows("ChatRoom").Where(r => r["Members"].Any(m => Same(m, sid)))
                            .OrderByDescending(r => (DateTime?)r["LastPostedChat"]).Select(r => Room(r, sid)));
                    else
                    {
                        var before = Time(At(3));
                        // The app cuts its first page's cursor (now) to the whole second: one of the last seconds means now.
                        if (before > DateTime.UtcNow.AddSeconds(-2)) before = DateTime.MaxValue;
                        int count = int.TryParse(At(4), out var n) ? n : 20;
                        result = new JArray(Rows("ChatMessage").Where(m => Same(m["RoomId"], At(2)) && (DateTime)m["CreatedDate"] < before)
                            .OrderByDescending(m => (DateTime)m["CreatedDate"]).Take(count).Select(Message));
                    }
                    break;
                case "chat/init":
                    var members = (Program.ParseBody(body)["members"] as JArray ?? new JArray()).Select(m => (string)m).Append(sid)
                        .Select(m => m.Trim('{', '}').ToLowerInvariant()).Distinct().ToList();
                    var room = Rows("ChatRoom").FirstOrDefault(r => r["Members"].Select(m => ((string)m).ToLowerInvariant()).OrderBy(m => m).SequenceEqual(members.OrderBy(m => m)))
                        ?? S.Insert(Set("ChatRoom"), new JObject
                        {
                            ["Type"] = members.Count > 2 ? 2 : 1,
                            ["Title"] = string.Join(", ", members.Select(m => (string)Person(m)["Name"])),
                            ["Description"] = "",
                            ["CreatorSid"] = sid,
                            ["Members"] = new JArray(members),
                            ["LastPostedChat"] = null
                        });
                    result = Room(room, sid);
                    break;
                case "exs/chat":
                    var line = Program.ParseBody(body);
                    var roomId = (string)line["Room"]?["Id"];
                    var chat = Rows("ChatRoom").FirstOrDefault(r => Same(r["ID"], roomId)) ?? throw new ServerError(404, "No chat room " + roomId + ".");
                    var now = DateTime.Now;
                    S.Insert(Set("ChatMessage"), new JObject { ["RoomId"] = chat["ID"], ["CreatorSid"] = At(3), ["CreatedDate"] = now, ["Text"] = line["Text"], ["Status"] = 0, ["AttachedObject"] = line["AttachedObject"] });
                    S.Merge(Set("ChatRoom"), (string)chat["ID"], new JObject { ["LastPostedChat"] = now });
                    line["CreatedDate"] = now;
                    // The app sends the attachment as an object and reads it back as its JSON text.
                    if (line["AttachedObject"] is JObject sent) line["AttachedObject"] = sent.ToString(Newtonsoft.Json.Formatting.None);
                    result = line;
                    break;
                // ---- files
                case "feed/addfileattachment":
                case "feed/addattachment":
                    result = (await Upload(ctx, null, null)).FirstOrDefault();
                    break;
                case "files/attachments":
                    result = new JArray(await Upload(ctx, ctx.Request.Query["entityid"], ctx.Request.Query["entityType"]));
                    break;
                case "files/uploadprofileimage":
                    var image = (await Upload(ctx, null, null)).FirstOrDefault();
                    var file = S.Find(Set("DocumentAttachment"), image, null);
                    S.Insert(Set("Image"), new JObject { ["Table"] = "humres", ["ID"] = ctx.Request.Query["resid"].ToString(), ["Content"] = file?["Content"] });
                    result = image != null;
                    break;
                case "files/linkattachments":
                    var link = Program.ParseBody(body);
                    foreach (var id in link["attachmentIds"] ?? new JArray())
                        S.Merge(Set("DocumentAttachment"), (string)id, new JObject { ["DocumentID"] = link["entityId"] });
                    result = true;
                    break;
                // ---- social
                case "exs/group":
                    var gid = At(4);
                    if (At(2) == "get")
                        result = GroupDetail(Group(gid));
                    else if (At(2) == "join")
                    {
                        if (!Members(gid).Any(m => Same(m["Sid"], At(3))))
                            S.Insert(Set("SocialGroupMember"), new JObject { ["GroupID"] = gid, ["Sid"] = At(3), ["IsAdmin"] = false, ["DateJoined"] = DateTime.Now });
                        result = GroupItem(Group(gid), At(3));
                    }
                    else
                    {
                        foreach (var m in Members(gid).Where(m => Same(m["Sid"], At(3))))
                            S.Delete(Set("SocialGroupMember"), (string)m["ID"]);
                        result = "OK";
                    }
                    break;
                case "group/getgroupmembers":
                    var g = Group(At(2));
                    result = new JObject
                    {
                        ["MembersList"] = new JArray(Members(At(2)).Select(m => new JObject
                        {
                            ["IsOwner"] = Same(g["OwnerSid"], (string)m["Sid"]),
                            ["IsManager"] = m["IsAdmin"],
                            ["MemberInfo"] = Person((string)m["Sid"])
                        })),
                        ["MemberCaption"] = Members(At(2)).Count + " members",
                        ["SocialIdentity"] = sid,
                        ["GroupId"] = g["ID"],
                        ["GroupAdmin"] = Members(At(2)).Any(m => Same(m["Sid"], sid) && (bool)m["IsAdmin"]),
                        ["GroupOwner"] = Same(g["OwnerSid"], sid)
                    };
                    break;
                case "group/getgroupcatalogue":
                    var mine = string.Equals(ctx.Request.Query["filtertype"].FirstOrDefault() ?? ctx.Request.Query["filterType"], "MyGroup", StringComparison.OrdinalIgnoreCase);
                    result = new JArray(Rows("SocialGroup").Where(r => !mine || Members((string)r["ID"]).Any(m => Same(m["Sid"], sid))).Select(r => GroupItem(r, sid)));
                    break;
                case "feed/getnewswall":
                    result = new JObject { ["Feeds"] = Feed(Visible(sid).Where(f => (string)f["Kind"] == "news"), At(2), pageSize, sid) };
                    break;
                case "feed/getlist":
                case "feed/getposts":
                case "feed/getnews":
                case "feed/getwfl":
                    var kind = At(1).Substring(3);
                    result = Feed(Visible(sid).Where(f => kind == "list" || (string)f["Kind"] + "s" == kind || (string)f["Kind"] == kind), At(2), pageSize, sid);
                    break;
                case "feed/getrecordwall":
                    var key = ctx.Request.Query["entityKey"].ToString();
                    result = Feed(Visible(sid).Where(f => (string)f["EntityKey"] == key), null, pageSize, sid);
                    break;
                case "feed/getpersonlist":
                    result = Feed(Visible(sid).Where(f => (string)f["PersonID"] == At(2)), At(3), pageSize, sid);
                    break;
                case "feed/getgrouplist":
                    result = Feed(Visible(sid).Where(f => Same(f["GroupID"], At(2))), At(3), pageSize, sid);
                    break;
                case "feed/get":
                    result = Feed(Rows("SocialPost").Where(f => Same(f["ID"], At(2))), null, 1, sid);
                    break;
                case "feed/delete":
                    var post = Rows("SocialPost").FirstOrDefault(f => Same(f["ID"], At(2)));
                    if (post == null || !Same(post["Sid"], sid)) throw new ServerError(403, "Only the writer can delete a post.");
                    S.Delete(Set("SocialPost"), (string)post["ID"]);
                    result = "";
                    break;
                case "exs/feed":
                    if (At(2) == "dismiss")
                    {
                        S.Insert(Set("SocialDismissed"), new JObject { ["Sid"] = At(3), ["PostID"] = At(4) });
                        result = "OK";
                    }
                    else
                        result = Post(NewPost(Program.ParseBody(body), At(3)), sid);
                    break;
                case "comment/feed":
                    result = new JArray(Comments(At(2)).Select(c => Comment(c, sid)));
                    break;
                case "comment/add":
                    var input = Program.ParseBody(body);
                    var comment = S.Insert(Set("SocialComment"), new JObject
                    {
                        ["PostID"] = At(2),
                        ["ParentCommentID"] = input["ParentCommentID"],
                        ["Sid"] = sid,
                        ["Text"] = input["Text"],
                        ["CreatedDate"] = DateTime.Now
                    });
                    result = new JArray(Comment(comment, sid));
                    break;
                case "comment/delete":
                    var own = Comments(At(2)).FirstOrDefault(c => Same(c["ID"], At(3)));
                    if (own == null || !Same(own["Sid"], sid)) throw new ServerError(403, "Only the writer can delete a comment.");
                    S.Delete(Set("SocialComment"), (string)own["ID"]);
                    result = "";
                    break;
                case "likepost/add":
                    if (!Likes(At(2)).Any(l => Same(l["Sid"], sid)))
                        S.Insert(Set("SocialLike"), new JObject { ["PostID"] = At(2), ["Sid"] = sid, ["Type"] = At(3) });
                    result = "OK";
                    break;
                case "likepost/delete":
                    foreach (var l in Likes(At(2)).Where(l => Same(l["Sid"], sid)))
                        S.Delete(Set("SocialLike"), (string)l["ID"]);
                    result = "OK";
                    break;
                case "votepoll/savevotepoll":
                    result = Vote(At(2), At(3), At(4) ?? body.Trim('"', ' '), sid);
                    break;
                default:
                    throw new ServerError(404, "No route " + route + ".");
            }
            await Program.Json(ctx, 200, result ?? JValue.CreateNull());
        }

        static bool Same(JToken a, string b) => a != null && b != null && Query.Compare((string)a, b) == 0;

        /// <summary>A route's time: Unix milliseconds or a date; 0 or none means now.</summary>
        static DateTime Time(string text)
        {
            if (long.TryParse(text, out var ms))
                return ms <= 0 ? DateTime.MaxValue : DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime;
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var d) ? d : DateTime.MaxValue;
        }

        /// <summary>The social identity of a user (a UserInfo or Resource row), made on first use.</summary>
        static JObject Identity(JObject user)
        {
            if (user == null) return null;
            var key = (string)user["ResID"];
            var identity = Rows("SocialIdentity").FirstOrDefault(r => (string)r["IdentityKey"] == key)
                ?? S.Insert(Set("SocialIdentity"), new JObject { ["IdentityKey"] = key, ["IdentityType"] = 1, ["Name"] = user["FullName"] });
            return new JObject { ["Id"] = identity["ID"], ["IdentityKey"] = key, ["IdentityType"] = identity["IdentityType"] };
        }

        static JObject Person(string sid)
        {
            var identity = Rows("SocialIdentity").FirstOrDefault(r => Same(r["ID"], sid));
            return new JObject
            {
                ["IdentityID"] = sid,
                ["Name"] = identity?["Name"],
                // The app reads the person's resource id from the link's "?ID=".
                ["RefLink"] = identity == null ? "" : "/docs/Person.aspx?ID=" + identity["IdentityKey"],
                ["ImageSource"] = identity == null ? "" : "SysImage.aspx?Table=humres&ID=" + identity["IdentityKey"],
                ["IdentityType"] = 1,
                ["Status"] = "",
                ["IdentityKey"] = identity?["IdentityKey"],
                ["CanMention"] = true
            };
        }

        static JObject Room(JObject r, string sid) => new JObject
        {
            ["Id"] = r["ID"],
            ["Creator"] = Person((string)r["CreatorSid"]),
            ["Type"] = r["Type"],
            ["Title"] = r["Title"],
            ["Description"] = r["Description"],
            ["Guests"] = new JArray(r["Members"].Select(m => (string)m).Where(m => !Same(m, sid)).Select(Person)),
            ["LastPostedChat"] = r["LastPostedChat"]
        };

        static JObject Message(JObject m) => new JObject
        {
            ["Id"] = m["ID"],
            ["RoomId"] = m["RoomId"],
            ["CreatorSid"] = m["CreatorSid"],
            ["Creator"] = Person((string)m["CreatorSid"]),
            ["CreatedDate"] = m["CreatedDate"],
            ["Text"] = m["Text"],
            ["Status"] = m["Status"],
            ["EntityInfo"] = Attached(m["AttachedObject"], null, out var files, out var images),
            ["AttachmentData"] = files,
            ["ImageAttachmentData"] = images
        };

        /// <summary>Stores the files of a multipart upload as attachments; gives their IDs.</summary>
        static async Task<List<string>> Upload(HttpContext ctx, string entityId, string entityType)
        {
            var ids = new List<string>();
            if (!ctx.Request.HasFormContentType) return ids;
            var form = await ctx.Request.ReadFormAsync();
            foreach (var file in form.Files)
            {
                using var memory = new MemoryStream();
                await file.CopyToAsync(memory);
                var row = S.Insert(Set("DocumentAttachment"), new JObject
                {
                    ["DocumentID"] = string.IsNullOrEmpty(entityId) ? null : entityId,
                    ["EntityType"] = entityType,
                    ["AttachmentFileName"] = file.FileName,
                    ["AttachmentFileExtension"] = Path.GetExtension(file.FileName),
                    ["ContentType"] = file.ContentType,
                    ["ShowActiveVersions"] = true,
                    ["Content"] = Convert.ToBase64String(memory.ToArray())
                });
                ids.Add((string)row["ID"]);
            }
            return ids;
        }

        static JObject Group(string gid) => Rows("SocialGroup").FirstOrDefault(r => Same(r["ID"], gid)) ?? throw new ServerError(404, "No group " + gid + ".");

        static List<JObject> Members(string gid) => Rows("SocialGroupMember").Where(m => Same(m["GroupID"], gid)).ToList();

        static JObject GroupInfo(JObject g) => new JObject
        {
            ["GroupTitle"] = g["Name"],
            ["GroupLink"] = "",
            ["GroupFullDesc"] = g["Description"],
            ["IsLongDesc"] = false,
            ["GroupImgSrc"] = "",
            ["IsDefaultImage"] = true,
            ["GroupMembersCount"] = Members((string)g["ID"]).Count.ToString()
        };

        static JObject GroupItem(JObject g, string sid)
        {
            var members = Members((string)g["ID"]);
            return new JObject
            {
                ["Id"] = g["ID"],
                ["IsPublic"] = g["IsPublic"],
                ["IsMandatory"] = g["IsMandatory"],
                ["IsUserMember"] = members.Any(m => Same(m["Sid"], sid)),
                ["IsUserOwner"] = Same(g["OwnerSid"], sid),
                ["IsAdmin"] = members.Any(m => Same(m["Sid"], sid) && (bool)m["IsAdmin"]),
                ["OwnerName"] = Person((string)g["OwnerSid"])["Name"],
                ["LabelOwner"] = "Owner",
                ["LabelMemberCount"] = members.Count + " members",
                ["LabelJoinAction"] = "Join",
                ["LabelJoinedAction"] = "Joined",
                ["LabelLeaveAction"] = "Leave",
                ["LabelGroupType"] = (bool)g["IsPublic"] ? "Public" : "Private",
                ["GroupInfo"] = GroupInfo(g)
            };
        }

        static JObject GroupDetail(JObject g) => new JObject
        {
            ["Id"] = g["ID"],
            ["Name"] = g["Name"],
            ["Description"] = g["Description"],
            ["CreatorID"] = g["OwnerSid"],
            ["Creator"] = new JObject { ["Id"] = g["OwnerSid"], ["IdentityType"] = 1, ["IdentityKey"] = Person((string)g["OwnerSid"])["IdentityKey"] },
            ["CreatedDate"] = ((DateTime)g["CreatedDate"]).ToString("s"),
            ["Members"] = new JArray(Members((string)g["ID"]).Select(m => new JObject
            {
                ["Id"] = m["ID"],
                ["GroupID"] = g["ID"],
                ["IsAdmin"] = m["IsAdmin"],
                ["DateJoined"] = ((DateTime)m["DateJoined"]).ToString("s"),
                ["Member"] = new JObject { ["Id"] = m["Sid"], ["IdentityType"] = 1, ["IdentityKey"] = Person((string)m["Sid"])["IdentityKey"] }
            })),
            ["Policy"] = new JArray()
        };

        /// <summary>The posts a user may see: public ones, those of the groups they are in, and those shared with them; less those dismissed.</summary>
        static IEnumerable<JObject> Visible(string sid)
        {
            var groups = Rows("SocialGroupMember").Where(m => Same(m["Sid"], sid)).Select(m => ((string)m["GroupID"]).ToLowerInvariant()).ToHashSet();
            var dismissed = Rows("SocialDismissed").Where(d => Same(d["Sid"], sid)).Select(d => ((string)d["PostID"]).Trim('{', '}').ToLowerInvariant()).ToHashSet();
            return Rows("SocialPost").Where(f =>
                !dismissed.Contains(((string)f["ID"]).ToLowerInvariant())
                && (f["GroupID"] == null || f["GroupID"].Type == JTokenType.Null || groups.Contains(((string)f["GroupID"]).ToLowerInvariant())
                    || Same(f["Sid"], sid) || (f["SharedTo"] ?? new JArray()).Any(s => Same(s, sid))));
        }

        /// <summary>A page of posts older than the given time, newest first.</summary>
        static JArray Feed(IEnumerable<JObject> posts, string before, int pageSize, string sid)
        {
            var time = Time(before);
            return new JArray(posts.Where(f => (DateTime)f["CreatedDate"] < time).OrderByDescending(f => (DateTime)f["CreatedDate"])
                .Take(pageSize).Select(f => Post(f, sid)));
        }

        static List<JObject> Likes(string postId) => Rows("SocialLike").Where(l => Same(l["PostID"], postId.Trim('{', '}'))).ToList();

        static List<JObject> Comments(string postId) => Rows("SocialComment").Where(c => Same(c["PostID"], postId.Trim('{', '}')))
            .OrderBy(c => (DateTime)c["CreatedDate"]).ToList();

        static JObject LikeInfo(string id, string sid)
        {
            var likes = Likes(id);
            return new JObject { ["LikeCount"] = likes.Count, ["LikeStatus"] = likes.Any(l => Same(l["Sid"], sid)), ["LikeList"] = new JArray() };
        }

        static JObject Post(JObject f, string sid)
        {
            var id = (string)f["ID"];
            var creator = Person((string)f["Sid"]);
            var created = ((DateTime)f["CreatedDate"]).ToString("s");
            var post = new JObject
            {
                ["Id"] = id,
                ["SocialIdentity"] = f["Sid"],
                ["CreatorName"] = creator["Name"],
                ["CreatorLink"] = creator["RefLink"],
                ["ImageSource"] = creator["ImageSource"],
                ["Type"] = f["Type"],
                ["Title"] = f["Title"],
                ["FeedTitle"] = f["Title"],
                ["Summary"] = f["Summary"],
                ["Text"] = f["Text"],
                ["FullText"] = f["Text"],
                ["IsLongText"] = false,
                ["Date"] = created,
                ["CreatedDate"] = created,
                ["ModifiedDate"] = created,
                ["DateFormatted"] = ((DateTime)f["CreatedDate"]).ToString("d MMM yyyy HH:mm", CultureInfo.InvariantCulture),
                ["CreatedDateFormatted"] = ((DateTime)f["CreatedDate"]).ToString("d MMM yyyy HH:mm", CultureInfo.InvariantCulture),
                ["CommentsCount"] = Comments(id).Count,
                ["Comments"] = new JArray(Comments(id).Select(c => Comment(c, sid))),
                ["Likes"] = new JArray(),
                ["LikeInfo"] = LikeInfo(id, sid),
                ["CanDelete"] = Same(f["Sid"], sid),
                ["CanHide"] = !Same(f["Sid"], sid),
                ["CanComment"] = true,
                ["CanLike"] = true,
                ["CanShare"] = true,
                ["Labels"] = new JArray(),
                ["EntityInfo"] = Attached(f["AttachedObject"], f, out var files, out var images, sid),
                ["AttachmentData"] = files,
                ["ImageAttachmentData"] = images
            };
            var poll = Rows("SocialPoll").FirstOrDefault(r => Same(r["PostID"], id));
            if (poll != null)
            {
                var votes = (JArray)poll["Votes"];
                var options = (JArray)poll["Options"];
                post["EntityInfo"] = new JObject { ["PollInfo"] = new JObject
                {
                    ["PollID"] = poll["ID"], ["PollQuestion"] = poll["Question"], ["PollType"] = 1, ["PollStatus"] = 0, ["PollResultType"] = 1,
                    ["PollAnsWers"] = new JObject(options.Select((o, i) => new JProperty((i + 1).ToString(CultureInfo.InvariantCulture), o))),
                    ["PollVoteCount"] = votes.Select(v => (string)v["Sid"]).Distinct().Count(), ["IsVoted"] = votes.Any(v => Same(v["Sid"], sid)),
                    ["IsPollCreator"] = Same(f["Sid"], sid)
                } };
            }
            if (post["EntityInfo"].Type == JTokenType.Null) post.Remove("EntityInfo");
            // The app reads a post's group info or its entity info, not both: what the post carries wins.
            if (f["GroupID"] != null && f["GroupID"].Type != JTokenType.Null && post["EntityInfo"] == null)
            {
                var g = Rows("SocialGroup").FirstOrDefault(r => Same(r["ID"], (string)f["GroupID"]));
                if (g != null) post["GroupInfo"] = GroupInfo(g);
            }
            return post;
        }

        static JObject Comment(JObject c, string sid)
        {
            var creator = Person((string)c["Sid"]);
            return new JObject
            {
                ["Id"] = c["ID"],
                ["OwnerId"] = c["PostID"],
                ["Text"] = c["Text"],
                ["IsLongText"] = false,
                ["CreatorName"] = creator["Name"],
                ["CreatorLink"] = creator["RefLink"],
                ["ImageSource"] = creator["ImageSource"],
                // The app shows a comment's date as it comes.
                ["CreatedDate"] = ((DateTime)c["CreatedDate"]).ToString("d MMM yyyy HH:mm", CultureInfo.InvariantCulture),
                ["ParentComment"] = Rows("SocialComment").Where(p => Same(p["ID"], (string)c["ParentCommentID"])).Select(p => Comment(p, sid)).FirstOrDefault(),
                ["CanDelete"] = Same(c["Sid"], sid),
                ["LikeInfo"] = LikeInfo((string)c["ID"], sid)
            };
        }

        /// <summary>A new post: shared with groups or people (SharedTo), else with everyone.</summary>
        static JObject NewPost(JObject input, string sender)
        {
            var shared = (input["SharedTo"] as JArray ?? new JArray()).Select(s => (string)(s is JObject o ? o["Id"] ?? o["IdentityKey"] ?? o["Identifier"] ?? o["Value"] : s))
                .Where(s => !string.IsNullOrEmpty(s)).Select(s => s.Trim('{', '}')).ToList();
            var groups = Rows("SocialGroup").Select(g => ((string)g["ID"]).ToLowerInvariant()).ToHashSet();
            var group = shared.FirstOrDefault(s => groups.Contains(s.ToLowerInvariant()));
            var identity = Rows("SocialIdentity").FirstOrDefault(r => Same(r["ID"], sender));
            return S.Insert(Set("SocialPost"), new JObject
            {
                ["ID"] = ((string)input["Id"])?.Trim('{', '}'),
                ["Sid"] = sender,
                ["PersonID"] = identity?["IdentityKey"],
                ["Kind"] = "post",
                ["Type"] = 1,
                ["Text"] = input["Text"],
                ["GroupID"] = group != null ? (JToken)group : JValue.CreateNull(),
                ["SharedTo"] = new JArray(shared.Where(s => s != group)),
                ["AttachedObject"] = input["AttachedObject"],
                ["CreatedDate"] = DateTime.Now
            });
        }

        /// <summary>The records a post or chat line links: the app's list and field prefix, the set, key, title and text.</summary>
        static readonly Dictionary<string, (string List, string Prefix, string Set, string Key, string Title, string TextField, string Text, string Page)> Records = new()
        {
            ["Account"] = ("ActInfo", "Acc", "Account", "ID", "AccountName", "CustomerTypeDescription", "AccType", "AccountCard.aspx"),
            ["Document"] = ("DocInfo", "Doc", "Document", "ID", "Subject", "Body", "DocText", "DocView.aspx"),
            ["Item"] = ("ItemInfo", "Item", "Item", "ItemCode", "Description", "ItemStatus", "ItemStatus", "ItemCard.aspx"),
            ["Project"] = ("ProjectInfo", "Project", "Project", "ProjectNumber", "Description", "ProjectManagerName", "ProjectManager", "ProjectCard.aspx"),
            ["Person"] = ("PersonInfo", "Person", "Resource", "ID", "FullName", "JobTitleDescription", "PersonJobTitle", "Person.aspx"),
            ["Request"] = ("RequestInfo", "Request", "Request", "ID", "Description", "RequestTypeDescription", "RequestStatusCaption", "Request.aspx")
        };

        /// <summary>
        /// What a post or chat line carries, from the AttachedObject the app sends (a reshared Feed, an
        /// Attachment of uploaded files, one record, or Multiple of these as JSON texts) and a post's
        /// project, in the form the app reads: the entity info (null when nothing is carried; a post's
        /// files and images are read only under one), the files and the images.
        /// </summary>
        static JToken Attached(JToken attached, JObject post, out JArray files, out JArray images, string sid = null)
        {
            var info = new JObject();
            var fileList = new JArray();
            var imageList = new JArray();
            void Add(string list, JObject item) => ((JArray)(info[list] ??= new JArray())).Add(item);
            void Read(JToken token)
            {
                if (token is JValue text && text.Type == JTokenType.String) token = JToken.Parse((string)text);
                if (!(token is JObject a)) return;
                var value = ((string)a["Value"])?.Trim('{', '}');
                var title = (string)a["Properties"]?["EntityTitle"];
                var link = "?ID=" + value;
                switch ((string)a["Type"])
                {
                    case "Multiple":
                        foreach (var part in ((JObject)a["Properties"]).Properties()) Read(part.Value);
                        break;
                    case "Feed":
                        var original = Rows("SocialPost").FirstOrDefault(r => Same(r["ID"], value));
                        if (original != null) info["FeedInfo"] = Post(original, sid);
                        break;
                    case "Attachment":
                        foreach (var part in ((JObject)a["Properties"]).Properties())
                        {
                            var id = part.Name.Trim('{', '}');
                            var row = Rows("DocumentAttachment").FirstOrDefault(r => Same(r["ID"], id));
                            var name = (string)row?["AttachmentFileName"] ?? (string)part.Value;
                            var url = "DocBinBlob.aspx?AttID=" + id;
                            if (new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".heic" }.Contains(Path.GetExtension(name ?? "").ToLowerInvariant()))
                                imageList.Add(new JObject { ["attachmentID"] = id, ["attachmentFileName"] = name, ["src"] = url, ["thumbNail"] = url, ["imageURL"] = url });
                            else
                                fileList.Add(new JObject { ["attachmentID"] = id, ["attachmentFileName"] = name, ["attachmentFileFullName"] = name, ["attachmentURL"] = url,
                                    ["attachmentSize"] = ((((string)row?["Content"])?.Length ?? 0) * 3 / 4 / 1024 + 1) + " KB" });
                        }
                        break;
                    default:
                        // One record, titled and described from where the server keeps it.
                        if (!Records.TryGetValue((string)a["Type"] ?? "", out var kind)) break;
                        var record = Rows(kind.Set).FirstOrDefault(r => Same(r[kind.Key], value));
                        Add(kind.List, new JObject
                        {
                            ["EntityValue"] = value, [kind.Prefix + "Title"] = (string)record?[kind.Title] ?? title, [kind.Prefix + "Link"] = kind.Page + link,
                            [kind.Text] = record?[kind.TextField], [kind.Prefix + "ImgSrc"] = kind.Set == "Resource" ? "SysImage.aspx?Table=humres&ID=" + value : null
                        });
                        break;
                }
            }
            Read(attached);
            // A post linked to a project (entity type 1) carries that project.
            if ((int?)post?["EntityType"] == 1 && !string.IsNullOrEmpty((string)post["EntityKey"]))
                Read(new JObject { ["Type"] = "Project", ["Value"] = post["EntityKey"] });
            files = fileList;
            images = imageList;
            return info.HasValues || fileList.HasValues || imageList.HasValues ? info : JValue.CreateNull();
        }

        /// <summary>Votes are the chosen option numbers, joined by commas; a user votes once.</summary>
        static JObject Vote(string postId, string pollId, string votes, string sid)
        {
            var poll = Rows("SocialPoll").FirstOrDefault(r => Same(r["ID"], pollId));
            if (poll == null) return new JObject { ["VoteCount"] = 0, ["VotedAlready"] = false, ["VoteError"] = true };
            var cast = (JArray)poll["Votes"];
            bool already = cast.Any(v => Same(v["Sid"], sid));
            if (!already)
                foreach (var option in (votes ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                    cast.Add(new JObject { ["Sid"] = sid, ["Option"] = option.Trim() });
            S.Merge(Set("SocialPoll"), pollId, new JObject { ["Votes"] = cast });
            return new JObject { ["VoteCount"] = cast.Select(v => (string)v["Sid"]).Distinct().Count(), ["VotedAlready"] = already, ["VoteError"] = false };
        }
    }
}
