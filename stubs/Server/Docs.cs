// Stand-in for the business server: the classic /docs pages (portal ping, images, attachments, document and report views).
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class Docs
    {
        static Store S => Program.Store;

        public static async Task Handle(HttpContext ctx, string page, string user)
        {
            // The portal answers anonymous callers with its sign-in scheme; the apps read it from
            // WWW-Authenticate to choose how to log in.
            if (user == null)
            {
                Program.Challenge(ctx);
                return;
            }
            string Q(string name) => ctx.Request.Query[name].ToString();
            switch (page.ToLowerInvariant())
            {
                case "portal.aspx":
                    await Html(ctx, "Portal", "<p>Signed in as " + WebUtility.HtmlEncode(user) + ".</p>");
                    return;
                case "sysimage.aspx":
                    await Bytes(ctx, S.Rows(S.Get("Image"), user).FirstOrDefault(r =>
                        string.Equals((string)r["Table"], Q("Table"), StringComparison.OrdinalIgnoreCase) && Query.Compare((string)r["ID"], Q("ID")) == 0), "image/png");
                    return;
                case "docbinblob.aspx":
                    await Bytes(ctx, S.Find(S.Get("DocumentAttachment"), Q("AttID"), user), "application/octet-stream");
                    return;
                case "csssshowattachment.aspx":
                    await Bytes(ctx, S.Find(S.Get("CSSSSurveyAttachments"), Q("AttID"), user), "application/octet-stream");
                    return;
                case "docview.aspx":
                    var doc = S.Find(S.Get("Document"), Q("DocumentID"), user);
                    if (doc == null) break;
                    // A body typed on the phone is stored as HTML and served as it is; plain text is encoded.
                    var body = ((string)doc["Body"] ?? "").Trim();
                    await Html(ctx, (string)doc["Subject"], body.StartsWith("<") && body.EndsWith(">") ? body : "<p>" + WebUtility.HtmlEncode(body) + "</p>");
                    return;
                case "ssrsreportbrowser.aspx":
                    var report = S.Rows(S.Get("Report"), user).FirstOrDefault(r => (string)r["Name"] == Q("Report"));
                    if (report == null) break;
                    await Html(ctx, (string)report["Title"], Report(report, Q("Account"), user));
                    return;
            }
            ctx.Response.StatusCode = 404;
        }

        /// <summary>A report: the rows of the set it is over, for the account when one is given.</summary>
        static string Report(JObject report, string account, string user)
        {
            var rows = S.Rows(S.Get((string)report["Set"]), user)
                .Where(r => string.IsNullOrEmpty(account) || Query.Compare((string)r["AccountID"], account) == 0).ToList();
            var columns = ((string)report["Columns"]).Split(',');
            var html = new StringBuilder("<table><tr>");
            foreach (var c in columns) html.Append("<th>").Append(c).Append("</th>");
            html.Append("</tr>");
            foreach (var r in rows)
            {
                html.Append("<tr>");
                foreach (var c in columns) html.Append("<td>").Append(WebUtility.HtmlEncode((string)r[c] ?? "")).Append("</td>");
                html.Append("</tr>");
            }
            return html.Append("</table>").ToString();
        }

        static Task Html(HttpContext ctx, string title, string body)
        {
            ctx.Response.ContentType = "text/html; charset=utf-8";
            return ctx.Response.WriteAsync("<html><head><title>" + WebUtility.HtmlEncode(title) + "</title></head><body><h1>"
                + WebUtility.HtmlEncode(title) + "</h1>" + body + "</body></html>");
        }

        /// <summary>A file kept in a row: Content in base64, or Text.</summary>
        static Task Bytes(HttpContext ctx, JObject row, string type)
        {
            if (row == null || (row["Content"] == null && row["Text"] == null))
            {
                ctx.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
            var bytes = row["Content"] != null ? Convert.FromBase64String((string)row["Content"]) : Encoding.UTF8.GetBytes((string)row["Text"]);
            ctx.Response.ContentType = (string)row["ContentType"] ?? type;
            return ctx.Response.Body.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}
