/*
 * Holds string names; the first two match the setting keys the loader and repository read as
 * literals.
 */
namespace TorveDor.Absence.Constants
{
	public class AbsenceConstants
	{
		public const string VacationRequestType = "VacationRequestType";
		public const string SickRequestType = "SickRequestType";
		public const string ViewHourDay = "ViewHourDay";
	}
}
