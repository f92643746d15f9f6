// Stand-in for the business server: the hour views (PSAHourWeekOverview, and the overdue and capacity
// views over it) and the day schedules (PSAScheduleHours) follow the hour requests that the request flow writes.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class Hours
    {
        static Store S => Program.Store;

        static JToken Setting(string name) => S.Rows(S.Get("Settings"), null).FirstOrDefault(r => (string)r["SettingName"] == name)?["SettingValue1"]?["results"];

        /// <summary>Project hours: requests of the hour planning type, which the hour views show.</summary>
        public static bool IsHours(JToken type) => (string)Setting("HourPlanningRequestType")?.FirstOrDefault() == (string)type;

        /// <summary>Leave and other non-project hours: the week overview shows them in Section 1, out of the capacity lists and sums.</summary>
        static bool IsNonProject(JToken type) => Setting("NonProjectHoursRequestTypes")?.Any(t => (string)t == (string)type) == true;

        /// <summary>
        /// The request's row in the week overview, written after each action on it: its planned and realized hours,
        /// and its status there (0 to realize, 1 realized, 2 rejected); a leave's row holds its hours taken off (negative) and no planning.
        /// Hours added to a capacity planning (GuidFreeField3) count on that planning's row instead of a row of their own.
        /// The day's schedule counts the request's realized hours: each write adds what they changed by.
        /// </summary>
        public static void Written(JObject request, string action, string user)
        {
            bool nonProject = request != null && IsNonProject(request["RequestType"]);
            if (request == null || !IsHours(request["RequestType"]) && !nonProject) return;
            var overview = S.Get("PSAHourWeekOverview");
            int status = (int?)request["Status"] ?? 0;
            double planned = (double?)request["DurationInHour"] ?? 0, realized = (double?)request["DurationInHourRealized"] ?? 0;
            var project = S.Rows(S.Get("Project"), user).FirstOrDefault(p => (string)p["ProjectNumber"] == (string)request["ProjectNumber"]);
            var account = S.Rows(S.Get("Account"), user).FirstOrDefault(a => Query.Compare((string)a["ID"], (string)request["AccountID"]) == 0);
            var planning = Store.IsKey(request["GuidFreeField3"]) ? S.Find(overview, (string)request["GuidFreeField3"], user) : null;
            double before = (double?)S.Find(overview, (string)request["ID"], user)?["Duration"] ?? 0;
            if (planning == null) S.Insert(overview, new JObject
            {
                ["RequestID"] = request["ID"], ["RequestNumber"] = request["RequestNumber"], ["RequestType"] = request["RequestType"],
                ["RequestTypeDesc"] = request["RequestTypeDescription"], ["Description"] = request["Description"],
                ["StartDate"] = request["StartDate"], ["EndDate"] = request["EndDate"] ?? request["StartDate"],
                ["Duration"] = nonProject ? planned : realized, ["Status"] = status == 2 ? 1 : status == 3 ? 2 : 0, ["Section"] = nonProject ? 1 : 0,
                ["ProjectID"] = request["ProjectNumber"], ["ProjectId"] = request["ProjectNumber"], ["ProjectName"] = project?["Description"] ?? request["ProjectDescription"],
                ["AccountID"] = request["AccountID"], ["AccountName"] = account?["AccountName"] ?? request["AccountName"],
                ["PlannedHours"] = nonProject ? null : planned, ["RealizedHours"] = nonProject ? null : realized, ["RemainingHours"] = nonProject ? null : Math.Max(planned - realized, 0),
                ["ResourceID"] = request["PersonID"]
            });
            else if (action == "Process")
            {
                double total = ((double?)planning["RealizedHours"] ?? 0) + realized;
                S.Merge(overview, (string)planning["RequestID"], new JObject { ["RealizedHours"] = total, ["RemainingHours"] = Math.Max(((double?)planning["PlannedHours"] ?? 0) - total, 0) });
            }
            if (nonProject) return;
            var day = ((DateTime?)request["StartDateRealized"] ?? (DateTime?)request["StartDate"])?.Date;
            var schedules = S.Get("PSAScheduleHours");
            var schedule = S.Rows(schedules, user).FirstOrDefault(r => (string)r["ResourceID"] == (string)request["PersonID"] && ((DateTime)r["StartDate"]).Date == day);
            if (schedule != null)
                S.Merge(schedules, Store.KeyOf(schedules, schedule), new JObject { ["TotalRealized"] = ((double?)schedule["TotalRealized"] ?? 0) + realized - before });
        }

        /// <summary>A deleted request leaves the week overview.</summary>
        public static void Deleted(string id) => S.Delete(S.Get("PSAHourWeekOverview"), id);
    }
}
