/*
 * Plain holder of remaining, planned and realized hour totals for one request type, with no logic.
 */
using Xamarin.CommunityToolkit.ObjectModel;

namespace TorveDor.Request.HourEntry.DataModels
{
    public class CapacitySummaryData
    {
        public int RequestType { get; set; }
        public float RemainingHours { get; set; }
        public float PlannedHours { get; set; }
        public float RealizedHours { get; set; }
    }
}
