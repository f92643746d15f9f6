/*
 * Receives the year-end balance response that TimeOffRepository copies into TimeOffBalance.
 */
namespace TorveDor.Absence.DataModels
{
	public class TimeOffBalanceData
	{
		public double Balance { get; set; }
		public string Unit { get; set; }
		public int Year { get; set; }
	}
}
