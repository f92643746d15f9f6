// Stand-in for the business server: the action service (calvetro.action.rest.svc) and the flow services
// (accountflow, documentflow, requestflow, smswork), computed from the entity sets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>
    /// Actions.Run first gives the request to Flows.Run and wraps any result in an array. Otherwise
    /// it looks up the service and operation in the Services table, ignoring case, and returns null
    /// when either is unknown. The handler receives the body's InputMessage object, or the whole
    /// body when there is none. Its result is always returned as a JArray: an array as it is, null
    /// as an empty array, and any other token wrapped in a one-item array. Every handler reads and
    /// writes entity sets through the shared Program.Store, and Set throws a ServerError 500 when a
    /// set is missing. Uploaded files first exist as Binary chunks under a message ID; Blob joins
    /// them in Sequence order, and Attach stores them, base64-encoded, as an attachment row through
    /// Upsert.
    /// </summary>
    public static class Actions
    {
        static Store S => Program.Store;

        delegate JToken Handler(JObject input, string user);

        /// <summary>The results of an operation (an array, or one object), or null when there is no such operation.</summary>
        public static JArray Run(string service, string operation, JObject body, string user)
        {
            var flow = Flows.Run(service, operation, body, user);
            if (flow != null) return new JArray(flow);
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
                    ["CreateBacoAppLog_Process"] = (i, u) =>
                    {
                        var entry = (JObject)i.DeepClone();
                        entry["UserName"] = u;
                        entry["Created"] = DateTime.Now;
                        Insert("AppLog", entry);
                        return null;
                    },
                    ["GetYearEndBalance_Process"] = YearEndBalance,
                    ["GetRequestDuration_Process"] = RequestDuration,
                    ["GetPublicHolidays_Process"] = (i, u) => Lookup("PublicHoliday", u,
                        r => ((DateTime)r["Date"]).Year.ToString() == (string)i["Year"]),
                    ["PSA_GetHours_Process"] = CapacitySummary,
                    ["UpdateAddressLocation_Process"] = UpdateAddressLocation,
                    ["GetDocumentSummary_Process"] = DocumentSummary,
                    ["GetRequestSummary_Process"] = (i, u) => new JArray(S.Rows(Set("RequestSearchList"), u).Where(r => Matches(r, i))
                        .GroupBy(r => (int)r["RequestType"]).Select(g => new JObject
                        {
                            ["RequestType"] = g.Key,
                            ["RequestTypeDescription"] = g.First()["RequestTypeDescription"],
                            ["CategoryDescription"] = S.Find(Set("RequestTypeList"), g.Key.ToString(), u)?["CategoryDescription"],
                            ["CountPerType"] = g.Count()
                        })),
                    ["GetRequestCount_Process"] = (i, u) => new JObject
                    {
                        ["Count"] = S.Rows(Set("RequestSearchList"), u).Count(r => (int?)r["CurrentActorID"] == (int)Me(u)["ResID"] && !((bool?)r["IsRead"] ?? false))
                    },
                    ["FeedAttachment_Process"] = (i, u) => new JObject
                    {
                        ["MessageID"] = i["MessageID"],
                        ["AttachmentID"] = Attach((string)i["FeedID"], (string)i["AttachmentName"], (string)i["MessageID"])["ID"]
                    },
                    ["UploadImage_Process"] = UploadImage,
                    ["GetSignEmailAddresses_Process"] = SignEmailAddresses,
                    ["CSSSResponseAction_Process"] = SurveyResponse,
                    ["CSSSAttachmentUpdateAction_Process"] = (i, u) => Attach((string)i["DocumentID"], (string)i["AttachmentFileName"], (string)i["MessageID"],
                        "CSSSSurveyAttachments", (string)i["AttachmentsID"]),
                    ["CSSSAttachmentDeleteAction_Process"] = (i, u) => Remove("CSSSSurveyAttachments", i),
                    ["CSSSSignSurveyAction_Process"] = SignSurvey,
                    ["SignJob_Process"] = SignJob,
                    ["UpdateEvaluationScore_Process"] = (i, u) =>
                    {
                        foreach (var job in Jobs(i, u))
                            S.Merge(Set("SMSJob"), (string)job["JobDetailID"], new JObject { ["EvaluationScore"] = i["Score"] });
                        return Success();
                    },
                    ["GetSignDocument_Process"] = SignDocument,
                    ["JobRealize_Process"] = (i, u) => Realize(i, true),
                    ["CancelJobRealize_Process"] = (i, u) => Realize(i, false),
                    ["CSAEC2SMSHourEntry_Process"] = (i, u) => Upsert("SMSJobDetail", i),
                },
                ["smswork"] = new Dictionary<string, Handler>(StringComparer.OrdinalIgnoreCase)
                {
                    ["RetrieveAll"] = (i, u) => new JObject { ["Jobs"] = new JObject { ["results"] = new JArray(S.Rows(Set("SMSToDoList"), u).Select(Job)) } },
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

        /// <summary>Updates the row whose key the input names, or adds one.</summary>
        static JObject Upsert(string name, JObject input)
        {
            var set = Set(name);
            var key = Store.KeyOf(set, input);
            if (key.Replace(",", "") != "" && S.Merge(set, key, input))
            {
                Program.JobFollowsItsLine(set, key);
                return S.Find(set, key, null) ?? input;
            }
            return S.Insert(set, (JObject)input.DeepClone());
        }

        static JToken Remove(string name, JObject input)
        {
            var set = Set(name);
            return S.Delete(set, Store.KeyOf(set, input)) ? input : throw new ServerError(404, "Not found.");
        }

        /// <summary>A done result: its ErrorMessage stays null, which the apps read as no error.</summary>
        static JObject Ok(string result = "OK") => new JObject { ["Result"] = result };

        /// <summary>A list the way the action services nest it: {"results": [...]}.</summary>
        static JObject Results(IEnumerable<JToken> items) => new JObject { ["results"] = new JArray(items) };

        static JObject Success() => new JObject { ["Result"] = "success", ["ResponseResult"] = "success", ["ReturnValue"] = 1 };

        /// <summary>The bytes uploaded in Binary chunks under a message ID, in sequence.</summary>
        public static byte[] Blob(string messageId) =>
            S.Rows(Set("Binary"), null).Where(r => Query.Compare((string)r["MessageID"], messageId) == 0)
                .OrderBy(r => (int)r["Sequence"]).SelectMany(r => Convert.FromBase64String((string)r["Data"] ?? "")).ToArray();

        /// <summary>A file uploaded in Binary chunks, kept as an attachment of a document, post or survey.</summary>
        static JObject Attach(string owner, string fileName, string messageId, string set = "DocumentAttachment", string id = null) =>
            Upsert(set, new JObject
            {
                ["ID"] = id,
                ["DocumentID"] = owner,
                ["AttachmentFileName"] = fileName,
                ["AttachmentFileExtension"] = System.IO.Path.GetExtension(fileName ?? ""),
                ["ShowActiveVersions"] = true,
                ["Content"] = Convert.ToBase64String(Blob(messageId))
            });

        /// <summary>A new document of the given type, holding one file.</summary>
        static JObject NewDocument(string user, int type, string subject, string body, string fileName, string messageId, JObject extra)
        {
            var me = Me(user);
            var typeName = Program.DocumentTypeName(type);
            var doc = new JObject
            {
                ["Subject"] = subject, ["Body"] = body, ["Type"] = type, ["DocumentType"] = type,
                ["TypeName"] = typeName, ["DocumentTypeDescription"] = typeName,
                ["CreatedDate"] = DateTime.Now, ["ModifiedDate"] = DateTime.Now, ["Creator"] = me["ResID"], ["CreatorName"] = me["FullName"],
                ["SecurityLevel"] = 10, ["IsEmail"] = false, ["AttachmentCount"] = 1, ["Status"] = 1
            };
            doc.Merge(extra);
            doc = Insert("Document", doc);
            Attach((string)doc["ID"], fileName, messageId);
            return doc;
        }

        /// <summary>The jobs named by JobDetailIDs.results.</summary>
        static List<JObject> Jobs(JObject input, string user)
        {
            var ids = (input["JobDetailIDs"]?["results"] ?? new JArray()).Select(t => (string)t).ToList();
            return S.Rows(Set("SMSJob"), user).Where(j => ids.Any(id => Query.Compare(id, (string)j["JobDetailID"]) == 0)).ToList();
        }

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

        internal static JToken RequestDuration(JObject input, string user)
        {
            var days = WorkingDays(Date(input["StartDate"]), Date(input["EndDate"]));
            double hours = days.Count * 8;
            if (days.Count > 0 && input["StartTime"] != null && input["EndTime"] != null)
            {
                // The first day starts at StartTime, the last ends at EndTime, within 9:00-17:00.
                // An end of 00:00 is a day without a time part: it counts whole.
                var end = Hours((string)input["EndTime"]);
                hours -= Math.Clamp(Hours((string)input["StartTime"]) - 9, 0, 8);
                hours -= end == 0 ? 0 : Math.Clamp(17 - end, 0, 8);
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
                .Sum(r => Math.Abs((double?)r["DurationInHour"] ?? 0));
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

        /// <summary>The contacts with an e-mail address of the accounts signed for: the jobs' accounts, or a survey's (named by its header ID).</summary>
        static JToken SignEmailAddresses(JObject input, string user)
        {
            var ids = (input["JobDetailIDs"]?["results"] ?? new JArray()).Select(t => (string)t).ToList();
            var accounts = Jobs(input, user).Select(j => (string)j["AccountID"])
                .Concat(S.Rows(Set("CSSSSurveyRequests"), user).Where(r => ids.Contains((string)r["SurveyHeaderID"])).Select(r => (string)r["AccountID"])).ToList();
            var contacts = S.Rows(Set("ContactPerson"), user)
                .Where(c => accounts.Any(a => Query.Compare(a, (string)c["AccountID"]) == 0) && !string.IsNullOrEmpty((string)c["EmailAddress"])).ToList();
            return new JObject
            {
                ["FullNames"] = Results(contacts.Select(c => c["FullName"])),
                ["EmailAddresses"] = Results(contacts.Select(c => c["EmailAddress"]))
            };
        }

        static JToken SurveyResponse(JObject input, string user)
        {
            var response = Upsert("CSSSSurveyResponses", new JObject
            {
                ["ID"] = input["ID"],
                ["CSSSSurveyHeaderID"] = input["SurveyHeaderID"],
                ["CSSSSurveyQuestion"] = input["SurveyQuestion"],
                ["CSSSAnswerText"] = input["AnswerText"] ?? input["AnswerValues"],
                ["CSSSAnswerAmount"] = input["AnswerAmount"],
                ["CSSSAnswerNumber"] = input["AnswerNumber"],
                ["CSSSAdditionalRemark"] = input["AdditionalRemark"]
            });
            var questions = Set("CSSSSurveyQuestionList");
            var question = S.Rows(questions, user).FirstOrDefault(q => Query.Compare((string)q["SurveyHeaderID"], (string)input["SurveyHeaderID"]) == 0
                && Query.Compare((string)q["SurveyQuestionGUID"], (string)input["SurveyQuestion"]) == 0);
            // AnswerValues holds "responseID,choice;" per chosen option; the question keeps the choices as "2,5".
            var choices = ((string)input["AnswerValues"] ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(v => v.Substring(v.IndexOf(',') + 1)).Where(c => c != "").ToList();
            if (question != null)
                S.Merge(questions, Store.KeyOf(questions, question), new JObject
                {
                    ["SurveyResponseID"] = response["ID"],
                    ["AnswerText"] = input["AnswerText"],
                    ["AnswerChoice"] = input["AnswerValues"] == null ? null : string.Join(",", choices),
                    ["AnswerTextDescription"] = input["AnswerValues"] == null ? null : string.Join(", ", choices.Select(c => Caption((string)question["AnswerOptions"], c))),
                    ["AnswerAmount"] = input["AnswerAmount"],
                    ["AnswerNumber"] = input["AnswerNumber"],
                    ["AnswerAdditionalRemark"] = input["AdditionalRemark"]
                });
            return new JObject { ["ID"] = response["ID"] };
        }

        /// <summary>The caption of an option in a question's options XML.</summary>
        static string Caption(string options, string value) =>
            System.Xml.Linq.XElement.Parse(options ?? "<Options />").Elements().FirstOrDefault(o => (string)o.Attribute("Value") == value)?.Attribute("Description")?.Value ?? value;

        /// <summary>Completes the survey and files the signed copy with the signature as a document.</summary>
        static JToken SignSurvey(JObject input, string user)
        {
            var header = (string)input["SurveyHeaderID"];
            if (!S.Merge(Set("CSSSSurveyHeader"), header, new JObject { ["CSSSCompleteDate"] = DateTime.Now, ["CSSSAdditionalremark"] = input["DocumentContent"] }))
                return new JObject { ["ReturnValue"] = -1, ["ErrorMessage"] = "No survey " + header + "." };
            S.Merge(Set("CSSSSurveyRequests"), header, new JObject { ["IsCompleted"] = true, ["SurveyCompletedate"] = DateTime.Now.ToString("dd-MM-yyyy") });
            NewDocument(user, 10, (string)input["Subject"], (string)input["DocumentContent"], (string)input["Filename"], (string)input["SignatureMessageID"], new JObject());
            return Success();
        }

        /// <summary>Signs the jobs: they are marked signed and a service slip with the signature is filed.</summary>
        static JToken SignJob(JObject input, string user)
        {
            var jobs = Jobs(input, user);
            if (jobs.Count == 0) return new JObject { ["ResponseResult"] = "failed", ["ErrorMessage"] = "No jobs to sign." };
            foreach (var job in jobs)
            {
                S.Merge(Set("SMSJob"), (string)job["JobDetailID"], new JObject { ["Signed"] = true, ["ReadOnly"] = true });
                S.Merge(Set("SMSJobDetail"), (string)job["JobDetailID"], new JObject { ["Signed"] = true });
                S.Merge(Set("SMSServiceActivity"), (string)job["ServiceActivityID"], new JObject { ["Status"] = "Realized" });
            }
            var slip = (int?)S.Rows(Set("Settings"), user).FirstOrDefault(r => (string)r["SettingName"] == "DocTypeServiceSlip")?["SettingValue1"]?["results"]?[0] ?? 40;
            NewDocument(user, slip, (string)input["Subject"], (string)input["DocumentContent"], (string)input["Filename"], (string)input["SignatureMessageID"],
                new JObject { ["JobHeaderID"] = jobs[0]["JobHeaderID"], ["AccountID"] = jobs[0]["AccountID"] });
            return Success();
        }

        /// <summary>
        /// A preview of the service slip for the jobs, handed over as Binary chunks (one message per job)
        /// for the app to download.
        /// </summary>
        static JToken SignDocument(JObject input, string user)
        {
            var jobs = Jobs(input, user);
            var contacts = (JObject)SignEmailAddresses(input, user);
            var messages = new JArray();
            foreach (var job in jobs)
            {
                var lines = S.Rows(Set("SMSJobDetail"), user).Where(l => Query.Compare((string)l["JobHeader"], (string)job["JobHeaderID"]) == 0);
                var text = "Service slip " + job["RequestHID"] + " - " + job["RequestDescription"] + "\n" + job["AccountName"] + ", " + job["City"] + "\n\n"
                    + string.Join("\n", lines.Select(l => l["ItemCode"] + "  " + l["Description"] + "  " + l["Quantity"] + " " + l["ItemUnit"]));
                var message = Guid.NewGuid().ToString();
                Insert("Binary", new JObject { ["MessageID"] = message, ["Sequence"] = 0, ["Data"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text)) });
                messages.Add(message);
            }
            return new JObject
            {
                ["JobDetailIDsOut"] = Results(jobs.Select(j => j["JobDetailID"])),
                ["MessageIDs"] = Results(messages),
                ["FullNames"] = contacts["FullNames"],
                ["EmailAddresses"] = contacts["EmailAddresses"],
                ["Result"] = "success"
            };
        }

        static JToken Realize(JObject input, bool realized)
        {
            var key = (string)input["JobDetailID"];
            return key != null && S.Merge(Set("SMSJob"), key, new JObject { ["ActualRealization"] = realized })
                && S.Merge(Set("SMSJobDetail"), key, new JObject { ["Realized"] = realized, ["ActualRealization"] = realized })
                ? Ok() : new JObject { ["Result"] = "", ["ErrorMessage"] = "Job not found." };
        }

        /// <summary>A photo taken on a job, filed as a document of the job's header.</summary>
        static JToken UploadImage(JObject input, string user)
        {
            var job = S.Rows(Set("SMSJob"), user).FirstOrDefault(j => Query.Compare((string)j["ServiceActivityID"], (string)input["ServiceActivityID"]) == 0);
            var doc = NewDocument(user, 40, (string)input["Subject"], (string)input["Description"], (string)input["Filename"], (string)input["BlobReference"],
                new JObject { ["JobHeaderID"] = job?["JobHeaderID"], ["AccountID"] = job?["AccountID"] });
            return new JObject { ["ID"] = doc["ID"] };
        }

        /// <summary>
        /// The job takes over the problem and solution that the app posted on its service activity
        /// (SMSServiceActivity's Problem and Solution), so that its card and lists show them.
        /// </summary>
        static JObject FollowServiceActivity(JObject j)
        {
            var activity = S.Find(Set("SMSServiceActivity"), (string)j["ServiceActivityID"], null);
            if (activity?["Problem"] == null) return j;
            var problem = string.IsNullOrEmpty((string)activity["Problem"]) ? null : S.Find(Set("SMSProblems"), (string)activity["Problem"], null);
            var solution = string.IsNullOrEmpty((string)activity["Solution"]) ? null : S.Find(Set("SMSSolutions"), (string)activity["Solution"], null);
            var changes = new JObject
            {
                ["ProblemID"] = problem?["ProblemId"], ["ProblemCode"] = problem?["ProblemCode"], ["ProblemDescription"] = problem?["ProblemDescription"], ["ProblemNote"] = problem?["ProblemNote"],
                ["SolutionID"] = solution?["SolutionID"], ["SolutionCode"] = solution?["SolutionCode"], ["SolutionNote"] = solution?["SolutionNote"],
                ["ProblemSolution"] = solution?["SolutionDescription"] ?? ""
            };
            S.Merge(Set("SMSJob"), (string)j["JobDetailID"], changes);
            foreach (var p in changes.Properties()) j[p.Name] = p.Value;
            return j;
        }

        /// <summary>A job with its lines, configuration, request and service activity, as the work list takes it.</summary>
        static JObject Job(JObject j)
        {
            j = FollowServiceActivity(j);
            JObject Address() => new JObject { ["ID"] = j["AddressID"], ["AddressLine1"] = j["AddressLine1"], ["AddressLine2"] = j["AddressLine2"],
                ["PostalCode"] = j["ZipCode"], ["City"] = j["City"], ["Country"] = j["Country"] };
            var lines = S.Rows(Set("SMSJobDetail"), null).Where(l => Query.Compare((string)l["JobHeader"], (string)j["JobHeaderID"]) == 0).Select(l =>
            {
                // A line the app added names only its job header and item: it takes the job's request, which the hour overview shows,
                // and its item's unit from the hour types' or materials' master data.
                if (l["RequestHID"] == null)
                {
                    l["ItemUnit"] ??= S.Find(Set("SMSHourItems"), (string)l["ItemCode"], null)?["Unit"]
                        ?? S.Rows(Set("SMSBrowseMaterial"), null).FirstOrDefault(m => Query.Compare((string)m["ItemCode"], (string)l["ItemCode"]) == 0)?["Unit"];
                    S.Merge(Set("SMSJobDetail"), (string)l["ID"], new JObject { ["RequestHID"] = j["RequestHID"], ["RequestDescription"] = j["RequestDescription"], ["ItemUnit"] = l["ItemUnit"] });
                }
                var line = (JObject)l.DeepClone();
                line["JobDetailID"] = l["ID"];
                line["ResourceID"] = (int?)l["Resource"] ?? (int)j["ResourceID"];
                line["ResourceFullName"] = j["ResourceName"];
                line["ActualRealisation"] = l["Realized"];
                line["PackageDescription"] = l["ItemUnit"];
                line["ReadOnly"] = j["ReadOnly"];
                return line;
            });
            return new JObject
            {
                ["JobHeaderID"] = j["JobHeaderID"],
                ["ServiceItem"] = j["ServiceItemID"],
                ["JobDetailID"] = j["JobDetailID"],
                ["JobDetails"] = new JObject { ["results"] = new JArray(lines) },
                ["Configuration"] = new JObject
                {
                    ["ConfigurationID"] = j["ConfigurationID"], ["ConfigurationHeaderID"] = j["ConfigurationHeaderID"], ["Description"] = j["ConfigurationDescription"],
                    ["HeaderDescription"] = j["ConfigurationHeaderDescription"], ["Location"] = j["ConfigurationLocation"], ["Account"] = j["AccountID"],
                    ["CompanyNr"] = j["Division"], ["Engineer"] = j["ResourceID"], ["SerialNumber"] = j["SerialNumber"], ["SerialNumberDescription"] = j["SerialNumberDescription"],
                    ["Address"] = Address()
                },
                ["Request"] = new JObject
                {
                    ["ID"] = j["RequestID"], ["HID"] = j["RequestHID"], ["Description"] = j["RequestDescription"], ["Remarks"] = j["RequestRemarks"],
                    ["RequestColor"] = j["RequestColor"], ["AccountID"] = j["AccountID"], ["AccountName"] = j["AccountName"], ["ContactID"] = j["AccountContactID"],
                    ["ContactName"] = j["AccountContactName"], ["ContactPhone"] = j["ContactPhone"], ["Address"] = Address()
                },
                ["ServiceActivity"] = new JObject
                {
                    ["ID"] = j["ServiceActivityID"], ["Description"] = j["ActivityDescription"], ["CompanyNr"] = j["Division"], ["TypeDescription"] = j["ActivityTypeDescription"],
                    ["ProblemID"] = j["ProblemID"], ["ProblemCode"] = j["ProblemCode"], ["ProblemDescription"] = j["ProblemDescription"], ["ProblemNote"] = j["ProblemNote"],
                    ["SolutionID"] = j["SolutionID"], ["SolutionCode"] = j["SolutionCode"], ["SolutionDescription"] = j["ProblemSolution"], ["SolutionNote"] = j["SolutionNote"], ["Address"] = Address()
                }
            };
        }
    }
}
