// Stand-in for the business server: the hour views (PSAHourWeekOverview, and the overdue and capacity
// views over it) and the day schedules (PSAScheduleHours, one for each day asked) follow the hour requests that the request flow writes.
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
        /// Hours added to a capacity planning (GuidFreeField3) count on that planning's row instead of a row of their own,
        /// also after the planning's own write. A row still to realize holds the hours that realizing it books (its realized
        /// hours, else its planned ones), and the day's schedule counts them once realized, as the app adds them on realizing.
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
            var row = S.Find(overview, (string)request["ID"], user);
            double before = (int?)row?["Status"] == 1 ? (double?)row["Duration"] ?? 0 : 0;
            double added = S.Rows(S.Get("Request"), user).Where(r => Store.IsKey(r["GuidFreeField3"]) && Query.Compare((string)r["GuidFreeField3"], (string)request["ID"]) == 0 && (int?)r["Status"] == 2).Sum(r => (double?)r["DurationInHourRealized"] ?? 0);
            if (planning == null) S.Insert(overview, new JObject
            {
                ["RequestID"] = request["ID"], ["RequestNumber"] = request["RequestNumber"], ["RequestType"] = request["RequestType"],
                ["RequestTypeDesc"] = request["RequestTypeDescription"], ["Description"] = request["Description"],
                ["StartDate"] = request["StartDate"], ["EndDate"] = request["EndDate"] ?? request["StartDate"],
                ["Duration"] = nonProject || realized == 0 ? planned : realized, ["Status"] = status == 2 ? 1 : status == 3 ? 2 : 0, ["Section"] = nonProject ? 1 : 0,
                ["ProjectID"] = request["ProjectNumber"], ["ProjectId"] = request["ProjectNumber"], ["ProjectName"] = project?["Description"] ?? request["ProjectDescription"],
                ["AccountID"] = request["AccountID"], ["AccountName"] = account?["AccountName"] ?? request["AccountName"],
                ["PlannedHours"] = nonProject ? null : planned, ["RealizedHours"] = nonProject ? null : realized + added, ["RemainingHours"] = nonProject ? null : Math.Max(planned - realized - added, 0),
                ["ResourceID"] = request["PersonID"]
            });
            else if (action == "Process")
            {
                double total = ((double?)planning["RealizedHours"] ?? 0) + realized;
                S.Merge(overview, (string)planning["RequestID"], new JObject { ["RealizedHours"] = total, ["RemainingHours"] = Math.Max(((double?)planning["PlannedHours"] ?? 0) - total, 0) });
            }
            if (nonProject || planning != null && action != "Process") return;
            var day = ((DateTime?)request["StartDateRealized"] ?? (DateTime?)request["StartDate"])?.Date;
            var schedules = S.Get("PSAScheduleHours");
            var schedule = day == null ? null : Schedule(request["PersonID"], day.Value);
            if (schedule != null)
                S.Merge(schedules, Store.KeyOf(schedules, schedule), new JObject { ["TotalRealized"] = ((double?)schedule["TotalRealized"] ?? 0) + (status == 2 ? realized : 0) - before });
        }

        /// <summary>The resource's schedule of the day, added when it has none as the seeded days are: 8 hours on weekdays, none at weekends or on a public holiday.</summary>
        static JObject Schedule(JToken resource, DateTime day)
        {
            var schedules = S.Get("PSAScheduleHours");
            double hours = day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday
                || S.Get("PublicHoliday").Rows.Any(h => ((DateTime)h["Date"]).Date == day) ? 0 : 8;
            lock (S.Lock)
                return schedules.Rows.FirstOrDefault(r => (string)r["ResourceID"] == (string)resource && ((DateTime)r["StartDate"]).Date == day)
                    ?? S.Insert(schedules, new JObject { ["ResourceID"] = resource, ["StartDate"] = day, ["EndDate"] = day, ["TotalSchedule"] = hours, ["TotalPlanned"] = hours, ["TotalRealized"] = 0 });
        }

        /// <summary>A schedule for each day of the period asked ("StartDate eq datetime'..' and EndDate eq datetime'..'"), for the signed-in user.</summary>
        public static void Schedules(string filter, string user)
        {
            var dates = System.Text.RegularExpressions.Regex.Matches(filter ?? "", @"datetime'([^']*)'").Select(m => DateTime.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture).Date).ToList();
            var me = S.Rows(S.Get("UserInfo"), user).FirstOrDefault()?["ResID"];
            for (var day = dates.FirstOrDefault(); me != null && dates.Count == 2 && day <= dates[1]; day = day.AddDays(1))
                Schedule(me, day);
        }

        /// <summary>A deleted request leaves the week overview.</summary>
        public static void Deleted(string id) => S.Delete(S.Get("PSAHourWeekOverview"), id);
    }
}
