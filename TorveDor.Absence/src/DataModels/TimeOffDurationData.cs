/*
 * Receives the request-duration response that TimeOffRepository copies into TimeOffDuration.
 */
namespace TorveDor.Absence.DataModels
{
	public class TimeOffDurationData
	{
		public double Duration { get; set; }
		public string DaysHours { get; set; }
	}
}
