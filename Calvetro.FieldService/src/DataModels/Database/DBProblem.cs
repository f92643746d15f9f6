/*
 * Stores one SQLite row per problem entry, keyed by a string ProblemId and filled from a service
 * problem by property copy. The empty constructor lets SQLite create rows when it reads them.
 */
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Services;
using SQLite;

namespace Calvetro.FieldService.DataModels.Database
{
	public class DBProblem : DBBase
	{
		public DBProblem()
		{ }

		public DBProblem(SVProblem data)
		{
			this.CopyFrom(data);
		}

		[PrimaryKey]
		public string ProblemId { get; set; }

		public string ProblemCode { get; set; }

		public string ProblemDescription { get; set; }

		public string ProblemNote { get; set; }
	}
}
