// Stand-in for the business server: the flow services (documentflow, accountflow, requestflow). An entity
// travels as a bag of properties, defined per flow (and entity type) in data/Flow.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class Flows
    {
        static Store S => Program.Store;
        static EntitySet Set(string name) => S.Get(name);

        /// <summary>An account type's description, as the type list names it.</summary>
        static JToken AccountTypeName(JToken code, string user) => S.Rows(Set("AccountType"), user).FirstOrDefault(t => (string)t["Code"] == (string)code)?["Description"];

        class Kind
        {
            public string Set, Id, TypeField, Header, Properties;
        }

        static readonly Dictionary<string, Kind> Kinds = new Dictionary<string, Kind>(StringComparer.OrdinalIgnoreCase)
        {
            ["documentflow"] = new Kind { Set = "Document", Id = "DocumentID", TypeField = "Type", Header = "DocumentHeader", Properties = "Document" },
            ["accountflow"] = new Kind { Set = "Account", Id = "AccountID", TypeField = "CustomerType", Header = "AccountHeader", Properties = "Fields" },
            ["requestflow"] = new Kind { Set = "Request", Id = "RequestID", TypeField = "RequestType", Header = "RequestHeader", Properties = "Request" },
        };

        static readonly string[] Status = { "Open", "Approved", "Processed", "Rejected", "Draft" };

        public static JToken Run(string service, string operation, JObject body, string user)
        {
            if (!Kinds.TryGetValue(service, out var kind)) return null;
            var input = body["InputMessage"] as JObject ?? new JObject();
            switch (operation.ToLowerInvariant())
            {
                case "opennew":
                    var type = (string)input["DocumentType"] ?? (string)input["AccountType"] ?? (string)input["RequestType"];
                    var fresh = new JObject { [kind.TypeField] = Typed(kind, type), ["Status"] = kind.Set == "Request" ? 4 : 1 };
                    return Form(service, kind, fresh, user);
                case "retrieveall":
                    var row = S.Find(Set(kind.Set), (string)input[kind.Id] ?? (string)input["ID"], user);
                    return row == null ? null : Form(service, kind, row, user);
                case "action":
                    return Action(service, kind, (string)body["Name"] ?? "Save", body["InputMessage"] as JArray ?? new JArray(), user);
                case "browse":
                    return Browse(service, body, user);
                case "search":
                    var text = (string)input["SearchValue"] ?? "";
                    int top = (int?)input["Top"] ?? 20;
                    return new JObject
                    {
                        ["Documents"] = new JObject
                        {
                            ["results"] = new JArray(S.Rows(Set(kind.Set), user)
                                .Where(r => ((string)r["Subject"] ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || (string)r["HID"] == text)
                                .OrderByDescending(r => (DateTime?)r["ModifiedDate"]).Take(top)
                                .Select(r => new JObject
                                {
                                    ["ID"] = r["ID"], ["Subject"] = r["Subject"], ["Modified"] = r["ModifiedDate"], ["Created"] = r["CreatedDate"],
                                    ["DocumentTypeName"] = r["TypeName"], ["DocumentType"] = r["Type"], ["HID"] = (string)r["HID"],
                                    ["AttachmentCount"] = r["AttachmentCount"], ["IsEmail"] = r["IsEmail"]
                                }))
                        }
                    };
            }
            return null;
        }

        static bool Has(JToken t) => t != null && t.Type != JTokenType.Null;

        static JToken Typed(Kind kind, string type) => kind.Set == "Account" ? (JToken)type : int.TryParse(type, out var t) ? t : 0;

        /// <summary>The property definitions of a flow for one entity type.</summary>
        static List<JObject> Definitions(string service, JObject row, Kind kind) =>
            S.Rows(Set("Flow"), null).Where(d => string.Equals((string)d["Flow"], service, StringComparison.OrdinalIgnoreCase)
                && (!Has(d["Types"]) || d["Types"].Any(t => (string)t == (string)row[kind.TypeField]))).ToList();

        static JObject Property(JObject def, JObject row, string user)
        {
            var value = row[(string)def["Name"]];
            var text = value == null || value.Type == JTokenType.Null ? "" : value.Type == JTokenType.Date ? ((DateTime)value).ToString("s") : (string)value;
            var p = new JObject
            {
                ["Name"] = def["Name"], ["Caption"] = def["Caption"], ["DataType"] = def["DataType"],
                ["IsReadOnly"] = (bool?)def["IsReadOnly"] ?? false, ["IsMandatory"] = (bool?)def["IsMandatory"] ?? false,
                ["IsMandatoryForRejection"] = (bool?)def["IsMandatoryForRejection"] ?? false, ["IsNoRights"] = false, ["SelectionValues"] = def["SelectionValues"] ?? "",
                ["Value"] = text, ["DisplayValue"] = text, ["DisplayDescription"] = "",
                ["Entity"] = def["Entity"], ["ResultCol"] = def["ResultCol"], ["IsBrowseable"] = Has(def["Entity"]), ["LeadingFields"] = ""
            };
            if (Has(def["Entity"]) && text != "")
            {
                var cols = ((string)def["ResultCol"]).Split(',');
                var target = S.Rows(Set((string)def["Entity"]), user).FirstOrDefault(r => Query.Compare((string)r[cols[0]], text) == 0);
                if (target != null && cols.Length > 1) p["DisplayDescription"] = target[cols[1]];
            }
            return p;
        }

        /// <summary>The entity as the flow hands it out: header, properties, actions, and the flow's own parts.</summary>
        static JObject Form(string service, Kind kind, JObject row, string user)
        {
            var me = Actions.Me(user);
            var id = row["ID"] ?? Guid.Empty.ToString();
            var props = new JArray(Definitions(service, row, kind).Where(d => !Has(d["Group"])).Select(d => Property(d, row, user)));
            var attachments = S.Rows(Set("DocumentAttachment"), user).Where(a => Query.Compare((string)a["DocumentID"], (string)id) == 0).ToList();
            int status = (int?)row["Status"] ?? 0;
            var form = new JObject { [kind.Properties] = new JObject { ["results"] = props } };
            var actions = new List<string>();
            switch (kind.Set)
            {
                case "Document":
                    form[kind.Header] = new JObject
                    {
                        ["DocumentID"] = id, ["ParentID"] = null, ["DocumentType"] = row["Type"], ["CategoryID"] = Guid.Empty,
                        ["DocumentTypeDescription"] = Program.DocumentTypeName(row["Type"]),
                        ["Created"] = Text(row["CreatedDate"]), ["Creator"] = row["Creator"] ?? me["ResID"], ["CreatorName"] = row["CreatorName"] ?? me["FullName"],
                        ["Modified"] = Text(row["ModifiedDate"]), ["Modifier"] = row["Modifier"] ?? me["ResID"], ["ModifierName"] = row["ModifierName"] ?? me["FullName"],
                        ["DocumentAttachmentCount"] = attachments.Count, ["Status"] = status, ["StatusDescription"] = row["StatusDescription"] ?? (status == 100 ? "Archived" : "Active"),
                        ["UseApproval"] = false, ["UseCheckOut"] = false, ["UseAttachments"] = true, ["VersionType"] = "N", ["CheckedOut"] = "", ["CheckedOutBy"] = 0
                    };
                    form["Attachments"] = new JObject { ["results"] = new JArray(attachments.Select(a => new JObject
                    {
                        ["ID"] = a["ID"], ["DocumentID"] = a["DocumentID"], ["AttachmentFileName"] = a["AttachmentFileName"], ["AttachmentFileExtension"] = a["AttachmentFileExtension"]
                    })) };
                    actions.AddRange(row["ID"] == null ? new[] { "Save" } : new[] { "Save", "Delete", status == 100 ? "Restore" : "Archive" });
                    break;
                case "Account":
                    form[kind.Header] = new JObject
                    {
                        ["AccountID"] = id, ["Status"] = row["CustomerStatus"] ?? "A", ["StatusDescription"] = (bool?)row["Blocked"] == true ? "Blocked" : "Active",
                        ["AccountType"] = row["CustomerType"],
                        ["AccountTypeDescription"] = AccountTypeName(row["CustomerType"], user)
                    };
                    JObject Field(string group, string name) =>
                        Definitions(service, row, kind).Where(d => (string)d["Group"] == group && (string)d["Part"] == name).Select(d => Property(d, row, user)).FirstOrDefault();
                    form["Addresses"] = new JObject { ["results"] = new JArray(new JObject
                    {
                        ["Type"] = "MAIL", ["KeepSame"] = false,
                        ["Line1Field"] = Field("MAIL", "Line1"), ["Line2Field"] = Field("MAIL", "Line2"), ["Line3Field"] = Field("MAIL", "Line3"),
                        ["CityField"] = Field("MAIL", "City"), ["PostalCodeField"] = Field("MAIL", "PostalCode"), ["CountryField"] = Field("MAIL", "Country"),
                        ["StateField"] = Field("MAIL", "State"), ["CountyField"] = Field("MAIL", "County")
                    }) };
                    form["Monitors"] = new JObject { ["results"] = new JArray() };
                    actions.Add("Save");
                    break;
                case "Request":
                    int actor = (int?)row["CurrentActorID"] ?? 0;
                    form[kind.Header] = new JObject
                    {
                        ["RequestID"] = id, ["RequestNumber"] = row["RequestNumber"] ?? 0, ["RequestType"] = row["RequestType"],
                        ["RequestTypeDescription"] = S.Rows(Set("RequestTypeList"), user).FirstOrDefault(t => (string)t["RequestType"] == (string)row["RequestType"])?["RequestTypeDescription"],
                        ["Status"] = Status[Math.Clamp(status, 0, 4)], ["StatusID"] = status, ["Modified"] = Text(row["ModifiedDate"]),
                        ["Modifier"] = row["LastActorID"] ?? me["ResID"], ["ModifierName"] = row["PersonName"] ?? me["FullName"],
                        ["RequestAttachmentCount"] = attachments.Count, ["RequestSignatureCount"] = 0, ["UseInCalendar"] = true, ["UseLine"] = false,
                        ["UseTimestamp"] = false, ["RequestCommentsFreezed"] = false, ["WorkflowCommentsFreezed"] = false, ["UseInSalesBudget"] = (int?)row["RequestType"] == 7
                    };
                    form["ProjectNumber"] = row["ProjectNumber"];
                    form["Flow"] = Stages(row, status);
                    if (row["ID"] == null || status == 4) actions.AddRange(new[] { "Submit", "Draft" });
                    else if (status == 0 && actor == (int)me["ResID"]) actions.AddRange(new[] { "Approve", "Reject", "Save" });
                    else if (status == 1 && ((int?)row["PersonID"] == (int)me["ResID"] || actor == (int)me["ResID"])) actions.Add("Process");
                    else if (status == 0 && (int?)row["PersonID"] == (int)me["ResID"]) actions.AddRange(new[] { "Save", "Delete" });
                    break;
            }
            form["Actions"] = new JObject { ["results"] = new JArray(actions.Select(a => new JObject { ["Name"] = a, ["Caption"] = a })) };
            return form;
        }

        static string Text(JToken t) => t == null || t.Type == JTokenType.Null ? "" : t.Type == JTokenType.Date ? ((DateTime)t).ToString("s") : (string)t;

        /// <summary>A request's workflow: requested by its writer, approved by their manager, then processed; a rejected one stays at the approval.</summary>
        static JObject Stages(JObject row, int status)
        {
            var people = S.Rows(Set("Resource"), null);
            string Name(JToken id) => (string)people.FirstOrDefault(p => (string)p["ID"] == (string)id)?["FullName"];
            JObject Actor(JToken id, string date) => new JObject { ["PersonID"] = id, ["Name"] = Name(id), ["Caption"] = Name(id), ["ActionDate"] = date };
            JObject Stage(string name, params JObject[] actors) => new JObject
            {
                ["Name"] = name, ["Caption"] = name, ["Role"] = 0, ["RoleCaption"] = "", ["RoleLevel"] = 0, ["RoleLevelCaption"] = "",
                ["PersonActors"] = new JObject { ["results"] = new JArray(actors.Where(a => a["PersonID"].Type != JTokenType.Null)) },
                ["RoleActors"] = new JObject { ["results"] = new JArray() }, ["PersonRemarked"] = new JObject { ["results"] = new JArray() },
                ["RejectedBy"] = status == 3 && name == "Approve" ? Actor(row["LastActorID"], Text(row["ModifiedDate"])) : null, ["RejectedOn"] = ""
            };
            var manager = people.FirstOrDefault(p => (string)p["ID"] == (string)row["PersonID"])?["ManagerID"] ?? JValue.CreateNull();
            return new JObject
            {
                ["Current"] = status == 0 || status == 3 ? "Approve" : status == 1 ? "Process" : status == 4 ? "Request" : "Realized",
                ["Stages"] = new JObject { ["results"] = new JArray(
                    Stage("Request", Actor(row["PersonID"] ?? JValue.CreateNull(), Text(row["CreatedDate"]))),
                    Stage("Approve", Actor(manager, status == 1 || status == 2 ? Text(row["ModifiedDate"]) : "")),
                    Stage("Process", Actor(row["PersonID"] ?? JValue.CreateNull(), status == 2 ? Text(row["ModifiedDate"]) : ""))) }
            };
        }

        /// <summary>Saves the changed properties, or moves the entity along its flow (Delete, Archive, Approve, ...).</summary>
        static JToken Action(string service, Kind kind, string name, JArray properties, string user)
        {
            var me = Actions.Me(user);
            var set = Set(kind.Set);
            // A save again after a refusal sends the remarks and attachments once more: the last of a name counts.
            var values = properties.OfType<JObject>().GroupBy(p => (string)p["Name"], StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.Last(), StringComparer.OrdinalIgnoreCase);
            var id = values.TryGetValue("ID", out var idProperty) ? (string)idProperty["Value"] : "";
            var row = string.IsNullOrEmpty(id) ? null : S.Find(set, id, user);
            if (!string.IsNullOrEmpty(id) && row == null) throw new ServerError(404, "No " + kind.Set.ToLowerInvariant() + " " + id + ".");
            if (name == "Delete")
            {
                S.Delete(set, id);
                if (kind.Set == "Request") Hours.Deleted(id);
                return new JObject { [kind.Header] = new JObject { [kind.Id] = id }, ["Actions"] = new JObject { ["results"] = new JArray() } };
            }
            var changes = new JObject();
            var probe = row ?? new JObject { [kind.TypeField] = values.TryGetValue("Type", out var t) ? Typed(kind, (string)t["Value"]) : null };
            foreach (var def in Definitions(service, probe, kind))
                if (values.TryGetValue((string)def["Name"], out var p) && !((bool?)def["IsReadOnly"] ?? false))
                {
                    var value = Value((string)def["DataType"], (string)p["Value"]);
                    // The apps send dates as days: a day that the row holds keeps its time.
                    if (value.Type == JTokenType.Date && row?[(string)def["Name"]]?.Type == JTokenType.Date && ((DateTime)row[(string)def["Name"]]).Date == (DateTime)value) continue;
                    changes[(string)def["Name"]] = value;
                }
            // A request's save or submit can't leave a field that its flow marks mandatory empty, as the OData update refuses it.
            var emptied = kind.Set == "Request" && (name == "Save" || name == "Submit") ? Definitions(service, probe, kind)
                .Where(d => ((bool?)d["IsMandatory"] ?? false) && !((bool?)d["IsReadOnly"] ?? false)).Select(d => (string)d["Name"])
                .FirstOrDefault(f => string.IsNullOrWhiteSpace(Text(changes[f] ?? row?[f]))) : null;
            if (emptied != null)
                throw new ServerError(400, "The field '" + emptied + "' is mandatory.");
            changes["ModifiedDate"] = DateTime.Now;
            changes["Modifier"] = me["ResID"];
            changes["ModifierName"] = me["FullName"];
            changes["LastActorID"] = me["ResID"];
            if (kind.Set == "Request")
            {
                var manager = (int?)S.Rows(Set("Resource"), user).FirstOrDefault(r => (int)r["ID"] == (int)me["ResID"])?["ManagerID"];
                switch (name)
                {
                    case "Submit": changes["Status"] = 0; changes["CurrentActorID"] = manager ?? (int)me["ResID"]; break;
                    case "Draft": changes["Status"] = 4; changes["CurrentActorID"] = null; break;
                    case "Approve": changes["Status"] = 1; changes["CurrentActorID"] = row?["PersonID"]; break;
                    case "Reject": changes["Status"] = 3; changes["CurrentActorID"] = null; break;
                    case "Process": changes["Status"] = 2; changes["CurrentActorID"] = null; break;
                }
                // An hour planning goes to its writer, who realizes its hours next (Process), as the hour entries' repository takes it.
                if (name == "Submit" && Hours.IsHours(probe[kind.TypeField])) { changes["Status"] = 1; changes["CurrentActorID"] = me["ResID"]; }
                if (changes["Status"] != null)
                {
                    changes["StatusDescription"] = Status[(int)changes["Status"]];
                    // The lists show a pending action before the status: a request waiting for approval has one, once acted on none is pending.
                    changes["ActionDescription"] = (int)changes["Status"] == 0 ? "Approve" : "";
                    changes["CurrentActorId"] = changes["CurrentActorID"];
                }
                // Hours on a project are its account's: the card shows the project's account without picking it.
                if (Hours.IsHours(probe[kind.TypeField]) && Has(changes["ProjectNumber"]) && !Has(changes["AccountID"]))
                    changes["AccountID"] = S.Rows(Set("Project"), user).FirstOrDefault(p => (string)p["ProjectNumber"] == (string)changes["ProjectNumber"])?["CustomerID"];
                if (changes["AccountID"] != null)
                    changes["AccountName"] = Has(changes["AccountID"]) ? S.Rows(Set("Account"), user).FirstOrDefault(a => Query.Compare((string)a["ID"], (string)changes["AccountID"]) == 0)?["AccountName"] : null;
                // An absence's hours are the server's: its working days, taken off (negative).
                var start = changes["StartDate"] ?? row?["StartDate"];
                if (Definitions(service, probe, kind).Any(d => (string)d["Name"] == "DurationInHour" && (bool)d["IsReadOnly"]) && Has(start))
                {
                    var end = Has(changes["EndDate"] ?? row?["EndDate"]) ? changes["EndDate"] ?? row["EndDate"] : start;
                    // The times of day as the new-leave form sends them, so the form and the save agree.
                    string Time(JToken t) => t.Type == JTokenType.Date ? ((DateTime)t).ToString("HH:mm") : null;
                    var hours = (double)Actions.RequestDuration(new JObject { ["StartDate"] = start, ["EndDate"] = end, ["StartTime"] = Time(start), ["EndTime"] = Time(end) }, user)["Duration"];
                    changes["DurationInHour"] = -hours;
                    changes["DurationInDay"] = -hours / 8;
                }
                changes["IsRead"] = false;
            }
            // Documents: 10 draft, 20 approved, 30 active, 100 archived.
            if (kind.Set == "Document" && (name == "Archive" || name == "Restore"))
            {
                changes["Status"] = name == "Archive" ? 100 : 30;
                changes["StatusDescription"] = changes["StatusText"] = name == "Archive" ? "Archived" : "Active";
            }
            if (row == null)
            {
                changes[kind.TypeField] = probe[kind.TypeField];
                changes["CreatedDate"] = DateTime.Now;
                changes["Creator"] = me["ResID"];
                changes["CreatorName"] = me["FullName"];
                if (kind.Set == "Request")
                {
                    changes["PersonID"] = me["ResID"];
                    changes["PersonName"] = me["FullName"];
                    changes["RequestTypeDescription"] = S.Rows(Set("RequestTypeList"), user).FirstOrDefault(r => (string)r["RequestType"] == (string)changes["RequestType"])?["RequestTypeDescription"];
                    if (changes["Status"] == null) { changes["Status"] = 4; changes["StatusDescription"] = Status[4]; }
                    // An opportunity's Requests tab asks for the requests outside its sales cycle.
                    changes["IsSalesForecast"] = changes["SalesCycleProcessRelatedMode"] = false;
                }
                if (kind.Set == "Document")
                {
                    changes["AttachmentCount"] = 0;
                    changes["IsEmail"] = false;
                    changes["DocumentType"] = changes["Type"];
                }
                if (kind.Set == "Account")
                    changes["CustomerTypeDescription"] = AccountTypeName(changes["CustomerType"], user);
                if (kind.Set == "Document")
                    changes["TypeName"] = changes["DocumentTypeDescription"] = Program.DocumentTypeName(changes["Type"]);
                row = S.Insert(set, changes);
                id = Store.KeyOf(set, row);
            }
            else
                S.Merge(set, id, changes);
            if (kind.Set == "Request") Hours.Written(S.Find(set, id, user), name, user);
            return Form(service, kind, S.Find(set, id, user), user);
        }

        static JToken Value(string dataType, string text)
        {
            if (string.IsNullOrEmpty(text)) return JValue.CreateNull();
            switch (dataType)
            {
                case "Int32": return int.TryParse(text, out var i) ? i : (JToken)text;
                case "Double": return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : (JToken)text;
                case "Boolean": return bool.TryParse(text, out var b) ? b : (JToken)text;
                case "DateTime": return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : (JToken)text;
                default: return text;
            }
        }

        /// <summary>
        /// The rows a browsable property can take: its entity's rows holding the search text, as
        /// quoted values in the order of its result columns.
        /// </summary>
        static JToken Browse(string service, JObject body, string user)
        {
            var def = S.Rows(Set("Flow"), null).FirstOrDefault(d => string.Equals((string)d["Flow"], service, StringComparison.OrdinalIgnoreCase)
                && string.Equals((string)d["Name"], (string)body["PropertyName"], StringComparison.OrdinalIgnoreCase) && Has(d["Entity"]));
            if (def == null) return new JObject { ["SessionID"] = 0, ["ColumnInfo"] = new JObject { ["results"] = new JArray() }, ["Rows"] = new JObject { ["results"] = new JArray() } };
            var columns = ((string)def["ResultCol"]).Split(',');
            var search = (body["SearchColumns"] as JArray)?.Select(s => (string)s).FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? "";
            // The apps search one column as "column,text".
            var comma = search.IndexOf(',');
            var searched = columns;
            if (comma > 0 && columns.Contains(search.Substring(0, comma)))
            {
                searched = new[] { search.Substring(0, comma) };
                search = search.Substring(comma + 1);
            }
            // The entity's other fields follow as hidden columns (a project's account, which the hour card reads).
            var all = columns.Concat(Set((string)def["Entity"]).Fields.Where(f => !columns.Contains(f))).ToArray();
            int session = (int?)body["SessionID"] ?? 0, batch = (int?)body["BatchSize"] ?? 50;
            var rows = S.Rows(Set((string)def["Entity"]), user)
                .Where(r => searched.Any(c => Text(r[c]).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            // The session is the number of rows already handed out.
            var page = rows.Skip(session).Take(batch).ToList();
            return new JObject
            {
                ["SessionID"] = session + page.Count,
                ["ColumnInfo"] = new JObject { ["results"] = new JArray(all.Select(c => new JObject
                {
                    ["BaseName"] = c, ["Name"] = c, ["DataType"] = "String", ["SelectionValues"] = "", ["IsQuickSearch"] = columns.Contains(c), ["IsSearchable"] = columns.Contains(c), ["IsVisible"] = columns.Contains(c)
                })) },
                ["Rows"] = new JObject { ["results"] = new JArray(page.Select(r => new JObject
                {
                    // The apps cut the outer [" and "] and split on \",\" (escaped quotes within).
                    ["Values"] = "[\"" + string.Join("\\\",\\\"", all.Select(c => Text(r[c]))) + "\"]"
                })) }
            };
        }
    }
}
