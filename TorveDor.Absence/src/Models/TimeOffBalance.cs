/*
 * Year-end balance handed to callers; every field keeps its default when the service returns
 * nothing.
 */
namespace TorveDor.Absence.Models
{
	public class TimeOffBalance
	{
		public double Balance { get; set; }
		public string Unit { get; set; }
		public int Year { get; set; }
	}
}
