// Stand-in for the business server: the action service (calvetro.action.rest.svc) and the flow services
// (accountflow, documentflow, requestflow, smswork), computed from the entity sets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class Actions
    {
        static Store S => Program.Store;

        delegate JToken Handler(JObject input, string user);

        /// <summary>The results of an operation (an array, or one object), or null when there is no such operation.</summary>
        public static JArray Run(string service, string operation, JObject body, string user)
        {
            var input = body["InputMessage"] as JObject ?? body;
            Dictionary<string, Handler> handlers;
            if (!Services.TryGetValue(service, out handlers) || !handlers.TryGetValue(operation, out var handler))
                return null;
            var result = handler(input, user);
            return result as JArray ?? (result == null ? new JArray() : new JArray(result));
        }

        static readonly Dictionary<string, Dictionary<string, Handler>> Services =
            new Dictionary<string, Dictionary<string, Handler>>(StringComparer.OrdinalIgnoreCase)
            {
                ["action"] = new Dictionary<string, Handler>(StringComparer.OrdinalIgnoreCase)
                {
                    ["GetSettings_Process"] = GetSettings,
                    ["CreateBacoAppLog_Process"] = (i, u) => Insert("AppLog", Stamp(i, u)) == null ? null : null,
                    ["GetYearEndBalance_Process"] = YearEndBalance,
                    ["GetRequestDuration_Process"] = RequestDuration,
                    ["GetPublicHolidays_Process"] = (i, u) => Lookup("PublicHoliday", u,
                        r => ((DateTime)r["Date"]).Year.ToString() == (string)i["Year"]),
                    ["PSA_GetHours_Process"] = CapacitySummary,
                    ["UpdateAddressLocation_Process"] = UpdateAddressLocation,
                    ["GetDocumentSummary_Process"] = DocumentSummary,
                    ["FeedAttachment_Process"] = (i, u) => new JObject
                    {
                        ["MessageID"] = i["MessageID"],
                        ["AttachmentID"] = Insert("DocumentAttachment", Stamp(i, u))["ID"]
                    },
                    ["UploadImage_Process"] = (i, u) => Insert("DocumentAttachment", Stamp(i, u)),
                    ["GetSignEmailAddresses_Process"] = SignEmailAddresses,
                    ["CSSSResponseAction_Process"] = (i, u) => Upsert("CSSSSurveyResponses", i),
                    ["CSSSAttachmentUpdateAction_Process"] = (i, u) => Upsert("CSSSSurveyAttachments", i),
                    ["CSSSAttachmentDeleteAction_Process"] = (i, u) => Remove("CSSSSurveyAttachments", i),
                    ["CSSSSignSurveyAction_Process"] = (i, u) => Sign("CSSSSurveyHeader", i, u),
                    ["SignJob_Process"] = (i, u) => Sign("SMSJobHeader", i, u),
                    ["UpdateEvaluationScore_Process"] = (i, u) => Sign("SMSJobHeader", i, u),
                    ["GetSignDocument_Process"] = SignDocument,
                    ["JobRealize_Process"] = (i, u) => Realize(i, true),
                    ["CancelJobRealize_Process"] = (i, u) => Realize(i, false),
                    ["CSAEC2SMSHourEntry_Process"] = (i, u) => Upsert("CSAEC2SMSJobDetail", i),
                },
                ["accountflow"] = Flow("Account", "AccountID"),
                ["documentflow"] = Flow("Document", "DocumentID"),
                ["requestflow"] = Flow("Request", "RequestID"),
                ["smswork"] = new Dictionary<string, Handler>(StringComparer.OrdinalIgnoreCase)
                {
                    ["RetrieveAll"] = (i, u) => Lookup("SMSJobs", u, r => Matches(r, i)),
                },
            };

        // ---- helpers over the sets

        static EntitySet Set(string name) => S.Get(name) ?? throw new ServerError(500, "No entity set " + name + ".");

        static JObject Insert(string set, JObject row) => S.Insert(Set(set), row);

        static JArray Lookup(string set, string user, Func<JObject, bool> where) =>
            new JArray(S.Rows(Set(set), user).Where(where));

        /// <summary>A row matches the input when every input field that the row also has is equal.</summary>
        static bool Matches(JObject row, JObject input) =>
            input.Properties().All(p => row[p.Name] == null || p.Value.Type == JTokenType.Null
                || Query.Compare(Query.Value(row[p.Name]), Query.Value(p.Value)) == 0);

        static JObject Stamp(JObject input, string user)
        {
            var row = (JObject)input.DeepClone();
            row["UserName"] = user;
            row["Created"] = DateTime.Now;
            return row;
        }

        /// <summary>Updates the row whose key the input names, or adds one.</summary>
        static JObject Upsert(string name, JObject input)
        {
            var set = Set(name);
            var key = Store.KeyOf(set, input);
            if (key.Replace(",", "") != "" && S.Merge(set, key, input))
                return S.Find(set, key, null) ?? input;
            return S.Insert(set, (JObject)input.DeepClone());
        }

        static JToken Remove(string name, JObject input)
        {
            var set = Set(name);
            return S.Delete(set, Store.KeyOf(set, input)) ? input : throw new ServerError(404, "Not found.");
        }

        static JObject Ok(string result = "OK") => new JObject { ["Result"] = result, ["ErrorMessage"] = "" };

        public static JObject Me(string user) =>
            S.Rows(Set("UserInfo"), user).FirstOrDefault() ?? throw new ServerError(403, "No profile for " + user + ".");

        static DateTime Date(JToken t) => t.Type == JTokenType.Date ? (DateTime)t
            : DateTime.Parse((string)t, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

        // ---- actions

        static JToken GetSettings(JObject input, string user)
        {
            var names = ((string)input["Settings"] ?? "").Split(',', ';').Select(n => n.Trim()).Where(n => n != "").ToList();
            return Lookup("Settings", user, r =>
                string.Equals((string)r["Module"], (string)input["Module"], StringComparison.OrdinalIgnoreCase)
                && (names.Count == 0 || names.Contains((string)r["SettingName"], StringComparer.OrdinalIgnoreCase)));
        }

        /// <summary>Working days between two dates, leaving out weekends and public holidays.</summary>
        static List<DateTime> WorkingDays(DateTime from, DateTime to)
        {
            var holidays = S.Rows(Set("PublicHoliday"), null).Select(r => ((DateTime)r["Date"]).Date).ToHashSet();
            var days = new List<DateTime>();
            for (var d = from.Date; d <= to.Date; d = d.AddDays(1))
                if (d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday && !holidays.Contains(d))
                    days.Add(d);
            return days;
        }

        static double Hours(string time) => TimeSpan.TryParse(time, CultureInfo.InvariantCulture, out var t) ? t.TotalHours : 0;

        static JToken RequestDuration(JObject input, string user)
        {
            var days = WorkingDays(Date(input["StartDate"]), Date(input["EndDate"]));
            double hours = days.Count * 8;
            if (days.Count > 0 && input["StartTime"] != null && input["EndTime"] != null)
            {
                // The first day starts at StartTime, the last ends at EndTime, within 9:00-17:00.
                hours -= Math.Clamp(Hours((string)input["StartTime"]) - 9, 0, 8);
                hours -= Math.Clamp(17 - Hours((string)input["EndTime"]), 0, 8);
            }
            hours = Math.Max(hours, 0);
            return new JObject
            {
                ["Duration"] = hours,
                ["DaysHours"] = (hours / 8).ToString("0.##", CultureInfo.InvariantCulture) + " days (" + hours + " hours)"
            };
        }

        /// <summary>The year's entitlement less the hours of the user's absence requests that were not refused.</summary>
        static JToken YearEndBalance(JObject input, string user)
        {
            var me = Me(user);
            int year = DateTime.Today.Year;
            var entitlement = S.Rows(Set("TimeOffBalance"), user)
                .FirstOrDefault(r => (int)r["ResourceID"] == (int)me["ResID"] && (int)r["Year"] == year);
            if (entitlement == null) return null;
            var vacationType = (int?)S.Rows(Set("Settings"), user).FirstOrDefault(r => (string)r["SettingName"] == "VacationRequestType")?["SettingValue1"]?["results"]?[0];
            double taken = S.Rows(Set("Request"), user)
                .Where(r => (int?)r["PersonID"] == (int)me["ResID"] && (int?)r["RequestType"] == vacationType
                    && r["StartDate"] != null && Date(r["StartDate"]).Year == year && (int?)r["Status"] != 3)
                .Sum(r => (double?)r["DurationInHour"] ?? 0);
            return new JObject { ["Balance"] = (double)entitlement["Entitlement"] - taken, ["Unit"] = entitlement["Unit"], ["Year"] = year };
        }

        static JToken CapacitySummary(JObject input, string user)
        {
            var from = Date(input["StartDate"]); var to = Date(input["EndDate"]);
            var hours = S.Rows(Set("PSAHourWeekOverview"), user)
                .Where(r => Date(r["StartDate"]) <= to && Date(r["EndDate"]) >= from).ToList();
            double planned = hours.Sum(r => (double?)r["PlannedHours"] ?? 0), realized = hours.Sum(r => (double?)r["RealizedHours"] ?? 0);
            return new JObject
            {
                ["RequestType"] = int.TryParse((string)input["RequestType"], out var t) ? t : 0,
                ["PlannedHours"] = planned,
                ["RealizedHours"] = realized,
                ["RemainingHours"] = Math.Max(planned - realized, 0)
            };
        }

        /// <summary>Each entry of AddressLocation.results is a JSON string {AddressID, Latitude, Longitude}.</summary>
        static JToken UpdateAddressLocation(JObject input, string user)
        {
            var accounts = Set("Account");
            foreach (var entry in input["AddressLocation"]?["results"] ?? new JArray())
            {
                var location = (JObject)Store.Parse((string)entry);
                var account = S.Rows(accounts, user).FirstOrDefault(r => Query.Compare((string)r["AddressID"], (string)location["AddressID"]) == 0);
                if (account == null) return new JObject { ["Result"] = "", ["ErrorMessage"] = "Address not found." };
                S.Merge(accounts, Store.KeyOf(accounts, account), new JObject { ["Latitude"] = location["Latitude"], ["Longitude"] = location["Longitude"] });
            }
            return Ok();
        }

        static JToken DocumentSummary(JObject input, string user) =>
            new JArray(S.Rows(Set("Document"), user).Where(r => Matches(r, input))
                .GroupBy(r => (int?)r["DocumentType"])
                .Select(g => new JObject
                {
                    ["DocumentTypeID"] = g.Key,
                    ["DocumentType"] = g.First()["DocumentTypeDescription"],
                    ["DocumentTypeGroup"] = g.First()["DocumentTypeGroup"],
                    ["CountPerType"] = g.Count()
                }));

        /// <summary>The e-mail addresses of the contacts of the account that the job or survey is for.</summary>
        static JToken SignEmailAddresses(JObject input, string user)
        {
            var account = (string)input["AccountID"] ?? (string)input["Account"];
            var emails = S.Rows(Set("ContactPerson"), user)
                .Where(r => account == null || Query.Compare((string)r["AccountID"], account) == 0)
                .Select(r => (string)r["Email"]).Where(e => !string.IsNullOrEmpty(e));
            return new JObject { ["EMailAddresses"] = string.Join(";", emails) };
        }

        static JToken Sign(string name, JObject input, string user)
        {
            var set = Set(name);
            var key = (string)input["ID"] ?? (string)input["SurveyID"] ?? (string)input["JobID"] ?? (string)input["HeaderID"];
            var changes = (JObject)input.DeepClone();
            changes["SignedBy"] = user;
            changes["SignedDate"] = DateTime.Now;
            if (key == null || !S.Merge(set, key, changes))
                return new JObject { ["Result"] = "", ["ErrorMessage"] = "Not found." };
            return new JObject { ["Result"] = "OK", ["ErrorMessage"] = "", ["ID"] = key };
        }

        static JToken SignDocument(JObject input, string user)
        {
            var key = (string)input["ID"] ?? (string)input["JobID"];
            var job = key == null ? null : S.Find(Set("SMSJobHeader"), key, user);
            if (job == null) return new JObject { ["ErrorMessage"] = "Not found." };
            var text = "Service slip " + job["JobNumber"] + "\n" + job["Description"] + "\nSigned by " + job["SignedBy"];
            return new JObject { ["Document"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text)), ["ErrorMessage"] = "" };
        }

        static JToken Realize(JObject input, bool realized)
        {
            var key = (string)input["ID"] ?? (string)input["JobDetailID"];
            return key != null && S.Merge(Set("SMSJobDetail"), key, new JObject { ["Realized"] = realized })
                ? Ok() : new JObject { ["Result"] = "", ["ErrorMessage"] = "Job detail not found." };
        }

        // ---- flows: OpenNew, RetrieveAll, Action (save, delete, workflow steps), Browse and Search over one set

        static Dictionary<string, Handler> Flow(string name, string idField) =>
            new Dictionary<string, Handler>(StringComparer.OrdinalIgnoreCase)
            {
                ["OpenNew"] = (i, u) =>
                {
                    var row = (JObject)i.DeepClone();
                    row[idField] = Guid.Empty;
                    return row;
                },
                ["RetrieveAll"] = (i, u) => S.Find(Set(name), (string)i[idField] ?? (string)i["ID"], u),
                ["Action"] = (i, u) => FlowAction(Set(name), idField, i, u),
                ["Browse"] = (i, u) => Browse(i, u),
                ["Search"] = (i, u) => Lookup(name, u, r => Matches(r, (JObject)i.DeepClone())),
            };

        static JToken FlowAction(EntitySet set, string idField, JObject input, string user)
        {
            var entity = input["Entity"] as JObject ?? input;
            var action = (string)input["Action"] ?? "Save";
            var id = (string)entity[idField] ?? (string)entity["ID"];
            var exists = id != null && id != Guid.Empty.ToString() && S.Find(set, id, user) != null;
            if (action.Equals("Delete", StringComparison.OrdinalIgnoreCase))
            {
                if (exists) S.Delete(set, id);
                return new JObject { [idField] = id };
            }
            var changes = (JObject)entity.DeepClone();
            changes.Remove(idField);
            if (!action.Equals("Save", StringComparison.OrdinalIgnoreCase))
                changes["Status"] = action;
            if (exists)
                S.Merge(set, id, changes);
            else
            {
                changes["ID"] = Guid.NewGuid().ToString();
                changes["Creator"] = user;
                id = (string)S.Insert(set, changes)[set.Key[0]];
            }
            var row = S.Find(set, id, user);
            row[idField] = row[set.Key[0]];
            return row;
        }

        /// <summary>A browser field: rows of the set it names whose code or description holds the search text.</summary>
        static JToken Browse(JObject input, string user)
        {
            var set = S.Get((string)input["Browser"] ?? (string)input["Entity"]);
            if (set == null) return new JArray();
            var text = (string)input["SearchText"] ?? (string)input["Search"] ?? "";
            return new JArray(S.Rows(set, user)
                .Where(r => r.Properties().Any(p => p.Value.Type == JTokenType.String && ((string)p.Value).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                .Take(50)
                .Select(r => new JObject
                {
                    ["ID"] = r[set.Key[0]],
                    ["Code"] = r["Code"] ?? r[set.Key[0]],
                    ["Description"] = r["Description"] ?? r["Name"] ?? r["FullName"]
                }));
        }
    }
}
