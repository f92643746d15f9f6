/*
 * Duration of a time-off span with its DaysHours text, as computed by the service.
 */
namespace TorveDor.Absence.Models
{
	public class TimeOffDuration
	{
		public double Duration { get; set; }
		public string DaysHours { get; set; }
	}
}
