/*
 * Hour totals for one request type, built from the PSA_GetHours_Process action result.
 */
namespace TorveDor.Request.HourEntry.Models
{
    public class CapacitySummaryItem
    {
        public int RequestType { get; set; }
        public float RemainingHours { get; set; }
        public float PlannedHours { get; set; }
        public float RealizedHours { get; set; }
    }
}
