/*
 * One row of a time-off list, filled by TimeOffRepository from search results, with nullable dates
 * and the duration in both hours and days.
 */
using System;

namespace TorveDor.Absence.Models
{
	public class AbsenceItem
	{
		public Guid RequestId { get; set; }
		public string Description { get; set; }
		public DateTime? StartDate { get; set; }
		public DateTime? EndDate { get; set; }
		public double DurationInHours { get; set; }
		public double DurationInDays { get; set; }
		public int StatusId { get; set; }
		public string StatusDescription { get; set; }
	}
}
