// Stand-in for the business server the apps log in to: OData entity sets, action services and flows,
// the /api routes for chat, social and files, and the /docs pages, answered from the data in data/.
//
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--data-dir DIR]
//
// Users sign in with Basic authentication (data/users.json). Without --data-dir what the apps write is
// kept in memory; with it, the data files are copied to DIR once and writes go to that copy.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class Program
    {
        public const string EntityService = "/services/calvetro.entity.rest.svc/";
        public static Store Store;

        public static void Main(string[] args) => Start(args).WaitForShutdown();

        /// <summary>Starts the server on the --urls given and returns it running (tests start it in their own process).</summary>
        public static WebApplication Start(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var shipped = Path.Combine(AppContext.BaseDirectory, "data");
            Store = new Store(shipped, builder.Configuration["data-dir"]);
            var app = builder.Build();
            app.Run(Handle);
            app.Start();
            return app;
        }

        static async Task Handle(HttpContext ctx)
        {
            var path = ctx.Request.Path.Value ?? "/";
            var user = Authenticate(ctx.Request);
            try
            {
                if (path.StartsWith("/docs/", StringComparison.OrdinalIgnoreCase))
                {
                    await Docs.Handle(ctx, path.Substring(6), user);
                    return;
                }
                if (user == null)
                {
                    Challenge(ctx);
                    return;
                }
                // Multipart uploads are read as a form by the route that takes them.
                var body = (ctx.Request.ContentType ?? "").StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) ? "" : await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
                    await Api.Handle(ctx, path.Substring(5).TrimEnd('/'), body, user);
                else if (path.StartsWith(EntityService, StringComparison.OrdinalIgnoreCase))
                    await Entity(ctx, path.Substring(EntityService.Length), body, user);
                else if (path.Equals("/UserInfo", StringComparison.OrdinalIgnoreCase))
                    await Entity(ctx, "UserInfo", body, user);
                else if (path.StartsWith("/services/calvetro.", StringComparison.OrdinalIgnoreCase) && path.Contains(".rest.svc/"))
                {
                    var service = path.Substring(19, path.IndexOf(".rest.svc/") - 19);
                    var operation = path.Substring(path.IndexOf(".rest.svc/") + 10).Trim('/');
                    var result = Actions.Run(service, operation, ParseBody(body), user);
                    if (result == null)
                        await Error(ctx, 404, "Resource not found for the segment '" + operation + "'.");
                    else
                        await Json(ctx, 200, new JObject { ["d"] = new JObject { ["results"] = result } });
                }
                else
                    await Error(ctx, 404, "Resource not found for the segment '" + path + "'.");
            }
            catch (ServerError e)
            {
                await Error(ctx, e.Status, e.Message);
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is InvalidCastException)
            {
                await Error(ctx, 400, e.Message);
            }
            catch (Exception e) when (!ctx.Response.HasStarted)
            {
                Console.Error.WriteLine(e);
                await Error(ctx, 500, e.Message);
            }
        }

        /// <summary>The user name when the Basic credentials match a user in the data, else null.</summary>
        public static string Authenticate(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
            string text;
            try { text = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); }
            catch (FormatException) { return null; }
            int colon = text.IndexOf(':');
            if (colon < 0) return null;
            var name = text.Substring(0, colon);
            if (name.Contains('\\')) name = name.Substring(name.IndexOf('\\') + 1);
            return Store.Passwords.TryGetValue(name, out var password) && password == text.Substring(colon + 1)
                ? Store.Passwords.Keys.First(k => k.Equals(name, StringComparison.OrdinalIgnoreCase))
                : null;
        }

        public static void Challenge(HttpContext ctx)
        {
            ctx.Response.StatusCode = 401;
            ctx.Response.Headers.WWWAuthenticate = "Basic realm=\"Synergy\"";
        }

        public static JObject ParseBody(string body) =>
            string.IsNullOrWhiteSpace(body) ? new JObject() : Store.Parse(body) as JObject ?? new JObject();

        /// <summary>GET, POST (create), MERGE, PUT and DELETE (tunnelled in X-HTTP-Method) on an entity set.</summary>
        static async Task Entity(HttpContext ctx, string segment, string body, string user)
        {
            var store = Store;
            segment = segment.TrimEnd('/');
            if (segment == "")
            {
                await Json(ctx, 200, new JObject { ["d"] = new JObject { ["EntitySets"] = new JArray(store.Names()) } });
                return;
            }
            string key = null;
            bool count = segment.EndsWith("/$count");
            if (count) segment = segment.Substring(0, segment.Length - 7);
            int open = segment.IndexOf('(');
            if (open > 0 && segment.EndsWith(")"))
            {
                key = segment.Substring(open + 1, segment.Length - open - 2);
                segment = segment.Substring(0, open);
            }
            // Option names are taken trimmed: some apps write "$filter = ...".
            var query = ctx.Request.Query.GroupBy(q => q.Key.Trim()).ToDictionary(g => g.Key, g => g.First().Value.ToString().Trim());
            string Option(string name) => query.TryGetValue(name, out var v) ? v : null;
            var set = store.Get(segment) ?? throw new ServerError(404, "Resource not found for the segment '" + segment + "'.");
            var method = ctx.Request.Headers["X-HTTP-Method"].ToString();
            if (string.IsNullOrEmpty(method)) method = ctx.Request.Method;
            method = method.ToUpperInvariant();

            if (method == "GET")
            {
                if (key != null)
                {
                    var row = store.Find(set, key, user) ?? throw new ServerError(404, "Resource not found for the segment '" + segment + "'.");
                    var page = Query.Apply(set, new[] { row }.ToList(), o => o == "$select" ? Option(o) : null);
                    await Json(ctx, 200, new JObject { ["d"] = page.Rows[0] });
                    return;
                }
                if (set == store.Get("PSAScheduleHours")) Hours.Schedules(Option("$filter"), user);
                var rows = store.Rows(set, user);
                // A set's "orderby" is its order when the app asks for none (a recent list: the latest first).
                var result = Query.Apply(set, rows, o => Option(o) ?? (o == "$orderby" ? (string)set.Options?["orderby"] : null));
                if (count)
                {
                    ctx.Response.ContentType = "text/plain";
                    await ctx.Response.WriteAsync(result.Total.ToString());
                    return;
                }
                var d = new JObject { ["results"] = new JArray(result.Rows) };
                if (Option("$inlinecount") == "allpages") d["__count"] = result.Total.ToString();
                if (result.Next >= 0)
                {
                    var options = query.Where(q => q.Key != "$skiptoken" && q.Key != "$skip")
                        .Select(q => q.Key + "=" + Uri.EscapeDataString(q.Value));
                    d["__next"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}{ctx.Request.Path}?"
                        + string.Concat(options.Select(o => o + "&")) + "$skiptoken=" + result.Next;
                }
                await Json(ctx, 200, new JObject { ["d"] = d });
            }
            else if (method == "POST" && key == null)
            {
                var row = ParseBody(body);
                Written(set, row);
                row = store.Insert(set, row);
                await Json(ctx, 201, new JObject { ["d"] = store.Find(set, Store.KeyOf(store.Source(set), row), user) ?? row });
            }
            else if ((method == "MERGE" || method == "PUT" || method == "PATCH") && key != null)
            {
                // A set's "required" fields can't be emptied.
                var changes = ParseBody(body);
                var emptied = (store.Source(set).Options["required"] as JArray)?.Select(f => (string)f).FirstOrDefault(f => changes[f] != null && string.IsNullOrWhiteSpace((string)changes[f]));
                if (emptied != null)
                    throw new ServerError(400, "The field '" + emptied + "' is mandatory.");
                if (!store.Merge(set, key, changes, method == "PUT"))
                    throw new ServerError(404, "Resource not found for the segment '" + segment + "'.");
                JobFollowsItsLine(set, key);
                ctx.Response.StatusCode = 204;
            }
            else if (method == "DELETE" && key != null)
            {
                if (!store.Delete(set, key))
                    throw new ServerError(404, "Resource not found for the segment '" + segment + "'.");
                ctx.Response.StatusCode = 204;
            }
            else
                throw new ServerError(405, "Method " + method + " is not allowed on '" + segment + "'.");
        }

        /// <summary>A document type's description, as the type list names it.</summary>
        internal static JToken DocumentTypeName(JToken type) => Store.Rows(Store.Get("DocumentTypeList"), null).FirstOrDefault(t => (string)t["DocumentType"] == (string)type)?["DocumentTypeDescription"];

        /// <summary>A service job's planned times are those of its own job detail line (the line keyed by the job's JobDetailID): a write to that line moves the job.</summary>
        internal static void JobFollowsItsLine(EntitySet set, string key)
        {
            var line = Store.Source(set).Name == "SMSJobDetail" ? Store.Find(Store.Get("SMSJobDetail"), key, null) : null;
            if (line != null)
                Store.Merge(Store.Get("SMSJob"), (string)line["ID"], new JObject { ["StartDate"] = line["StartDate"], ["EndDate"] = line["EndDate"] });
        }

        /// <summary>What a write sets off on the server's side.</summary>
        static void Written(EntitySet set, JObject row)
        {
            // A binary chunk is uploaded as DataString and read back as Data.
            if (set.Name == "Binary" && row["DataString"] != null)
                row["Data"] = row["DataString"];
            // A row naming a message whose file came up in Binary chunks (an attachment) keeps that file.
            else if (set.Name != "Binary" && row["MessageID"] != null && row["Content"] == null)
            {
                var blob = Actions.Blob((string)row["MessageID"]);
                if (blob.Length > 0) row["Content"] = Convert.ToBase64String(blob);
            }
            // A document saved whole (a note) is stamped and named by its type, under both names the lists read; a new one is also created now.
            if (set.Name == "Document")
            {
                row["ModifiedDate"] = DateTime.Now;
                if (string.IsNullOrEmpty((string)row["TypeName"])) row["TypeName"] = DocumentTypeName(row["Type"]);
                if (row["Type"] != null) { row["DocumentType"] = row["Type"]; row["DocumentTypeDescription"] = row["TypeName"]; }
                if (!Store.IsKey(row["ID"])) row["CreatedDate"] = DateTime.Now;
            }
            // A document linked to a service activity is filed under the activity's job header.
            if (set.Name == "SMSServiceActivityDocLinks")
                Store.Merge(Store.Get("Document"), (string)row["DocumentID"], new JObject { ["JobHeaderID"] = Store.Rows(Store.Get("SMSJobHeader"), null).FirstOrDefault(h => Query.Compare((string)h["ServiceActivity"], (string)row["ServiceActivityID"]) == 0)?["ID"] });
            // A contact's full name is built from its parts.
            if (set.Name == "ContactPerson")
            {
                var name = string.Join(" ", new[] { "FirstName", "MiddleName", "LastName" }.Select(f => (string)row[f]).Where(p => !string.IsNullOrWhiteSpace(p)));
                if (name != "") row["FullName"] = name;
            }
        }

        public static Task Json(HttpContext ctx, int status, JToken json)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json;odata=verbose;charset=utf-8";
            return ctx.Response.WriteAsync(json.ToString(Formatting.None));
        }

        public static Task Error(HttpContext ctx, int status, string message) =>
            Json(ctx, status, new JObject
            {
                ["error"] = new JObject
                {
                    ["code"] = "",
                    ["message"] = new JObject { ["lang"] = "en-US", ["value"] = message }
                }
            });
    }

    public class ServerError : Exception
    {
        public readonly int Status;
        public ServerError(int status, string message) : base(message) { Status = status; }
    }
}
