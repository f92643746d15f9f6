/*
 * Problem record with a string identifier, code, description, note and division; ProblemId here is
 * a string, not a Guid.
 */
namespace Calvetro.FieldService.DataModels.Services
{
    public class SVProblem
    {
        public SVProblem()
        { }

		public string ProblemId { get; set; }
		public string ProblemCode { get; set; }
		public string ProblemDescription { get; set; }
		public string ProblemNote { get; set; }
		public string Division { get; set; }
    }
}
