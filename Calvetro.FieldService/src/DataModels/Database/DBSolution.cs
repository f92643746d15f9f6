/*
 * Stores one SQLite row per solution, keyed by a string SolutionID and filled from a service
 * solution by property copy. ProblemID holds the problem it belongs to as a plain string.
 */
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Services;
using SQLite;

namespace Calvetro.FieldService.DataModels.Database
{
	public class DBSolution : DBBase
	{
		public DBSolution()
		{ }

		public DBSolution(SVSolution data)
		{
			this.CopyFrom(data);
		}

		[PrimaryKey]
		public string SolutionID { get; set; }

		public string ProblemID { get; set; }

		public string SolutionCode { get; set; }

		public string SolutionDescription { get; set; }

		public string SolutionNote { get; set; }
	}
}
