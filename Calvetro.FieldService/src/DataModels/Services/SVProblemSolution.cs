/*
 * Pairs one problem with one solution. Each side has a nullable Guid ID, a code, a description and
 * a note, so either side may be absent.
 */
using System;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVProblemSolution
    {
        public SVProblemSolution()
        { }

		public Guid? ProblemID { get; set; }
		public string ProblemCode { get; set; }
		public string ProblemDescription { get; set; }
		public string ProblemNote { get; set; }

		public Guid? SolutionID { get; set; }
		public string SolutionCode { get; set; }
		public string SolutionDescription { get; set; }
		public string SolutionNote { get; set; }
	}
}
